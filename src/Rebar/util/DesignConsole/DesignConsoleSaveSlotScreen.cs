/*
 * Manages one numbered save slot for the configuration constants: make it the autosave slot, save
 * to it, load from it, or clear it. Each action sits in a control group whose visibility predicate
 * checks the PlayerPrefs slot key and whether the slot's save file exists. The active slot
 * therefore shows no actions, and an empty inactive slot offers only Use and Save. Every action
 * ends by rebuilding the status message, prefixed with a short result such as "Saved." or "Error
 * saving.".
 */
using System.Linq;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleSaveSlotScreen : DesignConsoleScreen
    {
        private DesignConsoleTextControl message;
        private int slot;

        public DesignConsoleSaveSlotScreen(int slot) : base("Save Slot " + slot)
        {
            this.slot = slot;
            message = new DesignConsoleTextControl(string.Empty, false);
            UpdateMessage();
            AddControl(message);

            // Each group pairs a button with its explanatory text under one visibility check.
            AddGroup(CanUseSlot, new DesignConsoleButtonControl("Use slot", Use), new DesignConsoleTextControl("Using a slot saves the current configuration to it immediately (overwriting existing values, if any.) Changes are automatically saved to this slot and this slot is used automatically on the next launch", false));
            AddGroup(CanSaveSlot, new DesignConsoleButtonControl("Save current configuration to slot", Save), new DesignConsoleTextControl("Saving the current configuration writes the current configuration to another slot you are not using", false));
            AddGroup(CanLoadSlot, new DesignConsoleButtonControl("Load configuration from slot", Load), new DesignConsoleTextControl("Loads the configuration in this slot, but does not automatically save to this slot or load it on a future launch. If you are already using a different save slot, pressing this button will copy the data from this slot to that slot.", false));
            AddGroup(CanDeleteSlot, new DesignConsoleButtonControl("Clear this slot", Delete), new DesignConsoleTextControl("Deletes all saved data for this slot.", false));
        }

        private bool CanUseSlot()
        {
            int currentOptionsSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
            // True whenever another slot, or none (-1), is active. It gates all four groups,
            // either directly or through the other predicates.
            return currentOptionsSlot != slot;
        }

        private bool CanLoadSlot()
        {
            // Load is offered only for an inactive slot that has a save file.
            return CanUseSlot() && GameplayConfigurationConstantsManager.GetSaveFileExists(slot);
        }

        private bool CanDeleteSlot()
        {
            return CanLoadSlot();
        }

        private bool CanSaveSlot()
        {
            return CanUseSlot();
        }

        /// <summary>
        /// The key is written before Save so that UpdateMessage, called inside Save and again here,
        /// reports this slot as active. The last call replaces Save's text, so the "Saved." prefix
        /// is not left on screen.
        /// </summary>
        private void Use()
        {
            PlayerPrefs.SetInt("GameplayConfigurationConstantsSaveSlot", slot);
            Save();
            UpdateMessage();
        }

        private void Save()
        {
            string messageExtra = GameplayConfigurationConstantsManager.SaveFile(slot) ? "Saved." : "Error saving.";
            UpdateMessage(messageExtra);
        }

        private void Load()
        {
            // LoadFile's return value is used only as a null check, and null counts as failure.
            string messageExtra = GameplayConfigurationConstantsManager.LoadFile(slot) == null ? "Error loading." : "Loaded.";
            UpdateMessage(messageExtra);
        }

        private void Delete()
        {
            string messageExtra = GameplayConfigurationConstantsManager.DeleteFile(slot) ? "Deleted." : "Error deleting.";
            UpdateMessage(messageExtra);
        }

        /// <summary>
        /// Builds the status from three exclusive cases, checked in order: active slot, existing
        /// file with its modification time, or no file. It then prepends extraText with a space
        /// when one is given. For example, a successful Delete on inactive slot 2 that leaves no
        /// file gives "Deleted. No data exists in this file."
        /// </summary>
        private void UpdateMessage(string extraText = null)
        {
            int currentOptionsSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
            if (currentOptionsSlot == slot)
            {
                message.Text = "Changes are being saved automatically to this slot and it will be reloaded on application launch";
            }
            else if (GameplayConfigurationConstantsManager.GetSaveFileExists(slot))
            {
                message.Text = "Data last saved in this slot on " + GameplayConfigurationConstantsManager.GetSaveFileModificationTime(slot);
            }
            else
            {
                message.Text = "No data exists in this file.";
            }

            if (extraText != null)
            {
                message.Text = extraText + " " + message.Text;
            }
        }
    }
}
