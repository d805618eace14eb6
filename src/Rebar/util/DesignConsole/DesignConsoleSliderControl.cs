/*
 * A labeled design console slider that reports changes through OnChanged. Its value is either held
 * from construction or read from a getter on each pass. The static DisplayOnce methods draw the
 * label and slider, route the result through DesignConsoleDisplayer.Drawn under the label and
 * clamp it, so a scripted SetValue lands inside the range.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleSliderControl : DesignConsoleControl
    {
        public delegate void OnChanged(float value);
        public delegate float GetValue();
        public delegate void FloatReferenceCallback(ref float value);
        public delegate void FloatReferenceGetter(FloatReferenceCallback callback);

        /// <summary>
        /// IntDisplayer truncates toward zero, so 2.9 shows as "2"; FloatDisplayer keeps up to
        /// three decimals in the current culture.
        /// </summary>
        public static readonly Func<float, string> IntDisplayer = value => ((int)value).ToString();
        public static readonly Func<float, string> FloatDisplayer = value => value.ToString("0.###");

        private string label;
        private float min;
        private float max;
        private float value;
        private GetValue getValue;
        private OnChanged changed;
        private Func<float, string> displayFormatter;

        public DesignConsoleSliderControl(string label, float min, float max, float value, OnChanged changed, Func<float, string> displayFormatter = null)
        {
            this.label = label;
            this.min = min;
            this.max = max;
            this.value = value;
            this.changed = changed;
            this.displayFormatter = displayFormatter ?? FloatDisplayer;
        }

        /// <summary>
        /// Getter mode always shows values with FloatDisplayer.
        /// </summary>
        public DesignConsoleSliderControl(string label, float min, float max, GetValue value, OnChanged changed)
        {
            this.label = label;
            this.min = min;
            this.max = max;
            getValue = value;
            this.changed = changed;
            displayFormatter = FloatDisplayer;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            if (getValue != null)
            {
                // The getter overwrites the value each pass, so a change that OnChanged does not
                // store is lost on the next pass.
                value = getValue();
            }
            if (DisplayOnce(label, min, max, ref value, displayFormatter) && changed != null)
            {
                changed(value);
            }
        }

        public static float DisplayOnce(string label, float min, float max, float value, Func<float, string> displayFormatter)
        {
            GUILayout.Label(label + ": " + displayFormatter(value), GUI.skin.label);
            var result = GUILayout.HorizontalSlider(value, min, max);
            // Clamping applies to scripted input too: with min 0 and max 10, a SetValue of 15
            // yields 10.
            return Mathf.Clamp(DesignConsoleDisplayer.Drawn(label, result), min, max);
        }

        public static bool DisplayOnce(string label, float min, float max, ref float value, Func<float, string> displayFormatter)
        {
            var result = DisplayOnce(label, min, max, value, displayFormatter);
            // Returns true only for a value that differs from the one passed in, writing it back
            // through value; an unchanged slider triggers no callback.
            if (result == value)
            {
                return false;
            }
            value = result;
            return true;
        }
    }
}
