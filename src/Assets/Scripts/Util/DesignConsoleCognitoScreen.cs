/*
 * Shows whether the save manager's backing can sync and offers buttons to sync, save, force a
 * save, delete the remote dataset or wipe data and sign out. The type parameters only select which
 * SaveManager singleton is used. Cognito-specific parts run only when the backing is a
 * CognitoUnitySaveBacking. Deletion goes through a pushed confirmation screen whose buttons pop it
 * again.
 */
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen where TMainData : MainDataBase<TGameData, TMergedTransactionData> where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> where TGameData : GameDataBase where TMergedTransactionData : MergedTransactionDataBase where TPromoCodeRedeemer : PromoCodeRedeemer, new()
    {
        public DesignConsoleCognitoScreen() : base("Cognito")
        {
            var saveManager = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance;

            // SupportsSyncing is tested before Supported, so a backing without sync support
            // reports that and nothing else.
            if (!saveManager.Backing.SupportsSyncing)
            {
                AddText("SaveManager backing (" + saveManager.Backing.GetType() + ") DOES NOT SUPPORT syncing.");
            }
            else if (!saveManager.Backing.Supported)
            {
                AddText("Cognito is NOT SUPPORTED on this platform (or is DISABLED due to an error or because app version is outdated.)");
            }
            else
            {
                AddText("Cognito is enabled.");
            }

            var cognito = saveManager.Backing as CognitoUnitySaveBacking;
            if (cognito != null)
            {
                // The identity ID is cached only when the backing can sync; the text is given as a
                // delegate so it is read again rather than fixed now.
                if (cognito.CanSync)
                    cognito.CacheCognitoIdentityID();
                AddText(() => "Identity ID:" + cognito.CognitoIdentityID, true);
            }

            this.AddButton(
                "Sync",
                () => saveManager.Synchronize(false, false, null)
            );

            // These two calls differ only in the second argument to SaveData, true for the forced
            // save.
            this.AddButton(
                "Save If Necessary",
                () => saveManager.SaveData(true, false, false, null)
            );

            this.AddButton(
                "Force Save Now",
                () => saveManager.SaveData(true, true, false, null)
            );

            this.AddButton(
                "Delete Dataset",
                this.DeleteDataset
            );

            this.AddButton(
                "Wipe Data & Sign Out",
                saveManager.SignOutAndResetGame
            );
        }

        private void DeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            // A plain screen is built here as a confirmation step; its Cancel button pops it
            // without deleting.
            var confirm = new DesignConsoleScreen("Confirm delete dataset");
            confirm.AddText("Are you sure?");
            confirm.AddButton(
                "Delete Dataset",
                this.ReallyDeleteDataset
            );
            confirm.AddButton(
                "Cancel",
                parameters.Displayer.PopScreen
            );
            parameters.Displayer.PushScreen(confirm);
        }

        private void ReallyDeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            // The manager and backing are fetched again at click time; a non-Cognito backing skips
            // deletion but still pops the confirmation screen.
            var saveManager = SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance;
            var cognito = saveManager.Backing as CognitoUnitySaveBacking;
            if (cognito != null)
                cognito.DeleteMainDataset();
            parameters.Displayer.PopScreen();
        }
    }
}
