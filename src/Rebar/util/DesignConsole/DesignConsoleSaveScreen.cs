/*
 * Shows whether the design console's configuration constants are being autosaved, and lets the
 * user turn autosave off, reset the constants, or open one of five slot screens. The active slot
 * is stored in a PlayerPrefs integer key that the slot screen also reads, and -1 means no slot.
 * The message is rebuilt from that key when the screen is built, after autosave is disabled, and
 * each time the screen appears. A slot chosen on a pushed slot screen therefore shows up when this
 * screen returns.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleSaveScreen : DesignConsoleScreen
    {
        private DesignConsoleTextControl message;

        public DesignConsoleSaveScreen() : base("Save Design Console")
        {
            // Created empty and filled by UpdateMessage before it is added, so the first draw
            // already shows the current state.
            message = new DesignConsoleTextControl(string.Empty, false);
            UpdateMessage();
            AddControl(message);

            AddButton("Disable Autosave", new DesignConsoleButtonControl.ClickWithNoParameters(DisableAutoSave));
            AddButton("Reset To Defaults", new DesignConsoleButtonControl.ClickWithNoParameters(ResetToDefaults));

            // Buttons cover slots 0 through 4. Each passes its index as the click context, and
            // GotoSaveSlotScreen casts that back to int.
            for (int i = 0; i < 5; i++)
            {
                AddButton("Slot " + i + "...", new DesignConsoleButtonControl.ClickWithParameters(GotoSaveSlotScreen), i);
            }
        }

        private void UpdateMessage()
        {
            // A missing key reads as -1, the same value DisableAutoSave writes, so a fresh install
            // reports no autosave.
            int currentOptionsSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
            if (currentOptionsSlot == -1)
            {
                message.Text = "Changes are <b>NOT</b> being autosaved. Console values will revert to their defaults on application launch.";
            }
            else
            {
                message.Text = "Changes are being automatically saved to slot " + currentOptionsSlot + ". On application launch, " + currentOptionsSlot + " will be automatically loaded.";
            }
        }

        private void DisableAutoSave()
        {
            PlayerPrefs.SetInt("GameplayConfigurationConstantsSaveSlot", -1);
            UpdateMessage();
        }

        private void ResetToDefaults()
        {
            GameplayConfigurationConstantsManager.ResetToDefaults();
        }

        private void GotoSaveSlotScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            parameters.Displayer.PushScreen(new DesignConsoleSaveSlotScreen((int)parameters.Context));
        }

        /// <summary>
        /// Rereads the stored slot so that a change made elsewhere, such as Use on a slot screen,
        /// is shown when this screen appears.
        /// </summary>
        public override void OnAppear()
        {
            UpdateMessage();
        }
    }
}
