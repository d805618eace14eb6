namespace Rebar.Saving {
    using Rebar.Util;

    public static class SaveGameExtensions {
        /// <summary>
        /// Gets the currently-active save game. If the EvaluatorVariables are not null, this will check it first for the SaveGame key.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ISaveGameBase GetSaveGame(this EvaluatorVariables context) {
            if (context == null) {
                return AbstractSaveManager.AbstractInstance.CurrentSaveGameBase;
            }
            else {
                return context.GetContextValue<ISaveGameBase>("SaveGame", 
                                                                  AbstractSaveManager.AbstractInstance != null ? AbstractSaveManager.AbstractInstance.CurrentSaveGameBase : null);
            }
        }
    }
}
