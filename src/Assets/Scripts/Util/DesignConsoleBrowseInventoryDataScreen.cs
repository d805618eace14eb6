/*
 * Browses the configured inventory, grouped by each item's runtime type, with one button per
 * group. A group opens InventorySetScreen, which lists each item with its current count from the
 * save game and offers "Own 1 of all". An item opens AdjustInventoryQuantityScreen, whose sliders
 * and toggle write earned, spent and owned values straight into the game data as they change. The
 * set screen rebuilds its buttons when shown or when it reappears, so counts edited deeper in the
 * stack are picked up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Config;
using Rebar.Saving;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleBrowseInventoryDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;

        public DesignConsoleBrowseInventoryDataScreen(ISaveGameBase saveGame) : base("Inventory Data")
        {
            this.SaveGame = saveGame;
            this.Reset();
        }

        private void Reset()
        {
            // Controls are cleared first so a rebuild does not duplicate buttons.
            this.RemoveAllControls();
            var configurationFile = ConfigurationFile.Instance;
            foreach (var group in configurationFile.Inventory.GroupBy(e => e.GetType()))
            {
                // The IGrouping itself is the button context; ShowInventorySet casts it back to
                // IEnumerable<InventoryItem>.
                this.AddButton(
                    group.Key.Name,
                    this.ShowInventorySet,
                    group
                );
            }
        }

        private void ShowInventorySet(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            parameters.Displayer.PushScreen(new InventorySetScreen(this.SaveGame, (IEnumerable<InventoryItem>)parameters.Context));
        }

        private class InventorySetScreen : DesignConsoleScreen
        {
            private ISaveGameBase SaveGame;
            private List<InventoryItem> items;

            public InventorySetScreen(ISaveGameBase saveGame, IEnumerable<InventoryItem> itemsEnum) : base("Inventory Set")
            {
                this.SaveGame = saveGame;
                // The group is copied into a list so every rebuild iterates a fixed set.
                this.items = itemsEnum.ToList();
                this.Reset();
            }

            private void Reset()
            {
                this.RemoveAllControls();
                var inv = this.SaveGame.Inventory;

                this.AddButton(
                    "Own 1 of all",
                    parameters => {
                        foreach (var item in this.items)
                        {
                            this.SaveGame.GameDataBase.Inventory.SetOwned(item.ID, true);
                            this.Reset();
                        }
                    }
                );

                foreach (var item in this.items)
                {
                    this.AddButton(
                        item.ID + ": " + item.Name + " = " + inv[item.ID],
                        this.GotoAdjustInventoryScreen,
                        item.ID
                    );
                }
            }

            /// <summary>
            /// Both visibility hooks rebuild so the labelled counts match the save game after an
            /// adjust screen is popped.
            /// </summary>
            public override void OnShow()
            {
                this.Reset();
            }

            public override void OnAppear()
            {
                this.Reset();
            }

            private void GotoAdjustInventoryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
            {
                // The context is the item's ID string given when the button was added.
                parameters.Displayer.PushScreen(new AdjustInventoryQuantityScreen(this.SaveGame, (string) parameters.Context));
            }
        }

        private class AdjustInventoryQuantityScreen : DesignConsoleScreen
        {
            public AdjustInventoryQuantityScreen(ISaveGameBase saveGame, string itemID) : base(GetTitle(itemID))
            {
                var data = saveGame.GameDataBase.Inventory;

                // Each slider spans 50 below and above the current value, clamped to a floor of 0
                // and a ceiling of at least 100; earned 30 gives 0 to 100, earned 200 gives 150 to
                // 250.
                this.AddIntSlider(
                    "Quantity Earned",
                    Mathf.Max(0, data.GetEarned(itemID) - 50),
                    Mathf.Max(data.GetEarned(itemID) + 50, 100),
                    data.GetEarned(itemID),
                    (f) =>
                    {
                        data.SetEarned(itemID, (int) f);
                    }
                );

                this.AddIntSlider(
                    "Quantity Spent",
                    Mathf.Max(0, data.GetSpent(itemID) - 50),
                    Mathf.Max(data.GetSpent(itemID) + 50, 100),
                    data.GetSpent(itemID),
                    (f) =>
                    {
                        data.SetSpent(itemID, (int) f);
                    }
                );

                this.AddToggle(
                    "Owned (Single)",
                    data.GetOwned(itemID),
                    value =>
                    {
                        data.SetOwned(itemID, value);
                    }
                );
            }

            /// <summary>
            /// Static so it can run inside the base constructor call; IDs missing from the
            /// configuration file are titled "Unknown item".
            /// </summary>
            private static string GetTitle(string itemID)
            {
                var configurationFile = ConfigurationFile.Instance;
                string name = "Unknown item";
                var o = configurationFile.Inventory.Get(itemID);
                if (o != null)
                    name = o.Name;
                return "Adjust Inventory: " + itemID + ": " + name;
            }
        }
    }
}
