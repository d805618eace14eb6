/*
 * A design console row or grid of options that reports a new selection through its OnChanged
 * callback. The selection is either held from construction or read from a getter on every pass.
 * The chosen index goes through DesignConsoleDisplayer.Drawn under the label, so a scripted
 * SetValue can pick an option by index.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleSelectionGridControl : DesignConsoleControl
    {
        public delegate void OnChanged(int selected);
        public delegate int GetValue();

        private string label;
        private int selected;
        private GetValue getValue;
        private string[] options;
        private OnChanged changed;
        private int width;

        public DesignConsoleSelectionGridControl(string labelOrNull, int selected, string[] options, OnChanged changed, int width = -1)
        {
            label = labelOrNull;
            this.selected = selected;
            this.options = options;
            this.changed = changed;
            this.width = width;
        }

        public DesignConsoleSelectionGridControl(string labelOrNull, GetValue selected, string[] options, OnChanged changed, int width = -1)
            : this(labelOrNull, -1, options, changed, width)
        {
            getValue = selected;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            // In getter mode the getter overwrites the selection each pass, so if OnChanged does
            // not update its source the grid reverts on the next pass.
            if (getValue != null)
            {
                selected = getValue();
            }
            if (label != null)
            {
                GUILayout.Label(label, GUI.skin.label);
            }
            // width is the column count; 0 or less puts all options in one row, for example 4
            // options in 4 columns.
            var result = GUILayout.SelectionGrid(selected, options, width > 0 ? width : options.Length);
            // Unlabeled grids are recorded under an empty title.
            result = DesignConsoleDisplayer.Drawn(label ?? string.Empty, result);
            // Out-of-range results, such as a scripted index 5 with 3 options, are ignored, though
            // Drawn still counts the input as taken.
            if (result != selected && result >= 0 && result < options.Length)
            {
                selected = result;
                changed(result);
            }
        }
    }
}
