/*
 * Draws a labelled one-line text field in the design console and reports edits. Each GUI pass
 * reads the current text (from a callback if one was given), draws it, and when the returned text
 * differs it stores the new text and calls the changed callback.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleTextFieldControl : DesignConsoleControl
    {
        private string label;
        private string text;
        private Func<string> getText;
        private Action<string> changed;

        /// <summary>
        /// Starts with empty text and no change callback.
        /// </summary>
        public DesignConsoleTextFieldControl(string label) : this(label, string.Empty) { }

        public DesignConsoleTextFieldControl(string label, string text, Action<string> changed = null)
        {
            this.label = label;
            this.text = text;
            this.changed = changed;
        }

        public DesignConsoleTextFieldControl(string label, Func<string> text, Action<string> changed)
        {
            this.label = label;
            getText = text;
            this.changed = changed;
        }

        public string Text
        {
            get { return getText != null ? getText() : text; }
            set { text = value; }
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            var oldText = Text;
            var newText = DisplayOnce(label, oldText);
            if (newText != oldText)
            {
                // The edit is stored in text, but while a getText callback is set, Text keeps
                // returning that callback's value. The callback's owner must therefore apply the
                // change for it to persist.
                text = newText;
                if (changed != null)
                {
                    changed(newText);
                }
            }
        }

        public static string DisplayOnce(string label, string value)
        {
            GUILayout.BeginHorizontal();
            if (label != null)
            {
                GUILayout.Label(label, GUI.skin.label);
            }
            // A null value is drawn as an empty field. The method returns whatever Drawn gives
            // back for the edited text.
            var result = GUILayout.TextField(value ?? string.Empty);
            GUILayout.EndHorizontal();
            return DesignConsoleDisplayer.Drawn(label ?? string.Empty, result);
        }
    }
}
