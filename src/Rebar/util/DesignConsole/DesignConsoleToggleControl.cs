/*
 * Draws a labelled checkbox in the design console and calls the OnChanged delegate when the user
 * flips it. Its state comes either from a stored bool or from a GetValue callback polled on each
 * GUI pass.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleToggleControl : DesignConsoleControl
    {
        public delegate void OnChanged(bool value);
        public delegate bool GetValue();

        private string label;
        private bool value;
        private GetValue getValue;
        private OnChanged changed;

        public DesignConsoleToggleControl(string label, bool value, OnChanged changed)
        {
            this.label = label;
            this.value = value;
            this.changed = changed;
        }

        public DesignConsoleToggleControl(string label, GetValue value, OnChanged changed)
        {
            this.label = label;
            getValue = value;
            this.changed = changed;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            if (getValue != null)
            {
                // Refreshing from the callback before drawing lets outside changes show, and makes
                // the comparison below use the live value.
                value = getValue();
            }
            var result = DisplayOnce(label, value);
            if (result != value)
            {
                value = result;
                // Called only when the drawn toggle differs from the value it had before drawing,
                // so one click gives one call.
                changed(result);
            }
        }

        public static bool DisplayOnce(string label, bool value)
        {
            return DesignConsoleDisplayer.Drawn(label, GUILayout.Toggle(value, label, GUI.skin.toggle));
        }
    }
}
