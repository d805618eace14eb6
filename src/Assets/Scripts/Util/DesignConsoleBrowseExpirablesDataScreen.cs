/*
 * Draws a debug console page that lists every expirable from the configuration file with its
 * expiration date or an inactive label, plus buttons that purchase, refresh or reset its expiry
 * through the save game.
 */
using Rebar.Config;
using Rebar.Saving;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleBrowseExpirablesDataScreen : DesignConsoleScreen
    {
        /// <summary>
        /// Source of both the expirables manager used for reads and purchases and the game database
        /// used to overwrite dates.
        /// </summary>
        private ISaveGameBase SaveGame;

        public DesignConsoleBrowseExpirablesDataScreen(ISaveGameBase saveGame) : base("Expirables Data")
        {
            this.SaveGame = saveGame;
        }

        /// <summary>
        /// Controls are rebuilt on each GUI pass, and a button's click is read from its return
        /// value within the same pass.
        /// </summary>
        public override void OnGUI (DesignConsoleDisplayer displayer)
        {
            var manager = this.SaveGame.Expirables;
            var configurationFile = ConfigurationFile.Instance;

            foreach (var item in configurationFile.Expirables)
            {
                var expirable = item;
                var expirationDate = manager.GetExpirationDate(expirable);
                var now = GameTime.Now;
                // The check is strict, so a date equal to now counts as inactive; after Expire
                // Now, the next pass shows the item inactive.
                if (expirationDate > now)
                {
                    DesignConsoleTextControl.DisplayOnce("<b>" + expirable.Name + "</b>: " + expirationDate);
                    if (DesignConsoleButtonControl.DisplayOnce("Refresh"))
                        manager.PurchaseInGame(expirable);
                    if (DesignConsoleButtonControl.DisplayOnce("Expire Now"))
                        this.SaveGame.GameDataBase.Expirables.SetExpirationDate(expirable.ID, now, this.SaveGame);
                    if (DesignConsoleButtonControl.DisplayOnce("Expire In 15 Seconds"))
                        this.SaveGame.GameDataBase.Expirables.SetExpirationDate(expirable.ID, now.AddSeconds(15), this.SaveGame);
                }
                else
                {
                    DesignConsoleTextControl.DisplayOnce("<b>" + expirable.Name + "</b>: inactive");
                    if (DesignConsoleButtonControl.DisplayOnce("Purchase"))
                        manager.PurchaseInGame(expirable);
                }
            }
        }
    }
}
