/*
 * Shows a line of text in the design console, either a fixed string or one fetched from a callback
 * on every GUI pass, drawn as a plain label or as a selectable text area. The static DisplayOnce
 * overloads draw text the user cannot change with Unity's immediate-mode GUILayout and report each
 * drawn label and value to DesignConsoleDisplayer.Drawn.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleTextControl : DesignConsoleControl
    {
        private string text;
        /// <summary>
        /// When set, this callback takes priority over text and is called on each read of Text, so
        /// the shown string can change every frame.
        /// </summary>
        private Func<string> getText;
        private bool selectable;
        private bool centerText;

        public DesignConsoleTextControl(string text, bool selectable = false, bool centerText = false)
        {
            this.text = text;
            this.selectable = selectable;
            this.centerText = centerText;
        }

        public DesignConsoleTextControl(Func<string> text, bool selectable = false, bool centerText = false)
        {
            getText = text;
            this.selectable = selectable;
            this.centerText = centerText;
        }

        public string Text
        {
            get { return getText != null ? getText() : text; }
            set
            {
                // Assigning a string drops the callback, so the control shows fixed text from then
                // on.
                getText = null;
                text = value;
            }
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            if (centerText)
            {
                GUILayout.BeginHorizontal();
                DisplayOnce(Text, selectable);
                GUILayout.EndHorizontal();
            }
            else
            {
                DisplayOnce(Text, selectable);
            }
        }

        public static void DisplayOnce(string text, bool selectable = false)
        {
            if (selectable)
            {
                // A TextArea lets the text be selected and copied, but its return value is
                // ignored, so anything typed into it is discarded on the next pass.
                GUILayout.TextArea(text);
            }
            else
            {
                GUILayout.Label(text, GUI.skin.label);
            }
            // The same string is passed as both the label and the value of the Drawn record.
            DesignConsoleDisplayer.Drawn(text, text);
        }

        public static void DisplayOnce(string label, string value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUI.skin.label);
            GUILayout.Label(value, GUI.skin.label);
            GUILayout.EndHorizontal();
            DesignConsoleDisplayer.Drawn(label, value);
        }
    }
}
