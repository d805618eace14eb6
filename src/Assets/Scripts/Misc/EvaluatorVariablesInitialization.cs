/*
 * Registers the variables and functions that evaluator expressions can name, each resolving its
 * value from the SaveGame found through the evaluation context. StaticInitialization first lets
 * FishBucket and GameAchievements add their functions, then binds the player level, reputation and
 * both currency balances as variables, and finally adds lookups for tournament points and fish
 * caught by ID.
 */
using Rebar;
using Rebar.Util;
using UnityEngine;

public class EvaluatorVariablesInitialization : MonoBehaviour
{
    private void DoInitialization()
    {
        StaticInitialization();
    }
    
    public static void StaticInitialization()
    {
        FishBucket.InitializeEvaluatorFunctions();
        GameAchievements.InitializeEvaluatorFunctions();
        
        EvaluatorVariables.Instance.SetVariable(
            "Player.Level",
            (ref EvaluatorVariables context) => SaveGame.SaveGameFromContext(context).GameData.Player.Level);
        
        ContextVariableGetter reputationGetter =
            (ref EvaluatorVariables context) => (int)SaveGame.SaveGameFromContext(context).GameData.Player.Raputation;
        
        // Four names share one getter, so Player.Rap, Player.Rep, Player.Exp and Player.XP all
        // return the same reputation cast to int.
        EvaluatorVariables.Instance.SetVariable("Player.Rap", reputationGetter);
        EvaluatorVariables.Instance.SetVariable("Player.Rep", reputationGetter);
        EvaluatorVariables.Instance.SetVariable("Player.Exp", reputationGetter);
        EvaluatorVariables.Instance.SetVariable("Player.XP", reputationGetter);
        
        EvaluatorVariables.Instance.SetVariable(
            "Currency.Basic",
            (ref EvaluatorVariables context) => SaveGame.SaveGameFromContext(context).Currency.Basic.Balance);
        EvaluatorVariables.Instance.SetVariable(
            "Currency.Premium",
            (ref EvaluatorVariables context) => SaveGame.SaveGameFromContext(context).Currency.Premium.Balance);
            
        // One name check guards both functions so repeated initialization does not add them again,
        // while the variables above are set anew on each call.
        if (!EvaluatorFunctions.HasFunction("@Player.TournamentPoints"))
        {
            EvaluatorFunctions.AddFunction(
                "@Player.TournamentPoints",
                (EvaluatorVariables context, string id) =>
                    SaveGame.SaveGameFromContext(context).GameData.Player.GetLakeTournamentPoints(id));
            
            EvaluatorFunctions.AddFunction(
                "@Fish.CaughtAtLake",
                (EvaluatorVariables context, string id) =>
                    SaveGame.SaveGameFromContext(context).GameData.Fish.GetFishCountAtLake(id));
        }
    }
}
