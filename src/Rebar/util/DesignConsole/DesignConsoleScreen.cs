/*
 * Base type for design console pages. It keeps an ordered list of controls and, on each OnGUI
 * pass, draws them in insertion order, handing every control the displayer and this screen.
 * Subclasses build their page in the constructor through the Add helpers, which wrap values,
 * getters or callbacks into slider, toggle, text, text field, selection grid, button or group
 * controls. The virtual hooks at the end are override points for screen-stack events, and the base
 * class does nothing in any of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleScreen
    {
        /// <summary>
        /// A screen built without a title gets a default one by chaining to the titled constructor.
        /// </summary>
        public DesignConsoleScreen() : this("Design Console") { }

        public string WindowTitle { get; set; }

        public DesignConsoleScreen(string windowTitle)
        {
            WindowTitle = windowTitle;
        }

        /// <summary>
        /// Insertion order is draw order. The list is only appended to or cleared, never reordered.
        /// </summary>
        List<DesignConsoleControl> controls = new List<DesignConsoleControl>();

        /// <summary>
        /// After clearing, later Add calls rebuild the page from empty, which lets a screen
        /// regenerate its contents.
        /// </summary>
        public void RemoveAllControls()
        {
            controls.Clear();
        }

        public void AddControl(DesignConsoleControl control)
        {
            controls.Add(control);
        }

        /// <summary>
        /// The context is stored on the button and handed back to the click callback. The save
        /// screen uses it to pass a slot number.
        /// </summary>
        public void AddButton(string title, DesignConsoleButtonControl.ClickWithParameters click, object context = null)
        {
            controls.Add(new DesignConsoleButtonControl(title, click, context));
        }

        public void AddButton(string title, DesignConsoleButtonControl.ClickWithNoParameters click)
        {
            controls.Add(new DesignConsoleButtonControl(title, click));
        }

        public void AddSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed)
        {
            controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed));
        }

        public void AddSlider(string label, float min, float max, DesignConsoleSliderControl.GetValue value, DesignConsoleSliderControl.OnChanged changed)
        {
            controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed));
        }

        /// <summary>
        /// Adapts a callback that exposes a float by ref into a getter and setter pair. The getter
        /// calls getReference with a lambda that copies the value out, and the setter calls it with
        /// one that writes the new value in. The slider therefore reads and writes the live field
        /// rather than a snapshot.
        /// </summary>
        public void AddSlider(string label, float min, float max, DesignConsoleSliderControl.FloatReferenceGetter getReference)
        {
            controls.Add(new DesignConsoleSliderControl(label, min, max, () => { float ret = 0f; getReference((ref float val) => { ret = val; }); return ret; }, (float newValue) => { getReference((ref float val) => { val = newValue; }); }));
        }

        public void AddIntSlider(string label, int min, int max, int value, DesignConsoleSliderControl.OnChanged changed)
        {
            // Same slider as AddSlider, but the shown value goes through the IntDisplayer
            // formatter.
            var c = new DesignConsoleSliderControl(label, min, max, value, changed, DesignConsoleSliderControl.IntDisplayer);
            controls.Add(c);
        }

        public void AddOtherSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed, System.Func<float, string> displayFormatter)
        {
            var c = new DesignConsoleSliderControl(label, min, max, value, changed, displayFormatter);
            controls.Add(c);
        }

        /// <summary>
        /// The range runs from 0 to ten times the starting value, so 2.5 gives 0 to 25. A start of
        /// 0 would give an empty range, so max falls back to 0.1.
        /// </summary>
        public void AddDynamicRangeSlider(string label, float value, DesignConsoleSliderControl.OnChanged changed)
        {
            float min = 0f;
            float max = value * 10f;
            if (max == 0f)
            {
                max = 0.1f;
            }
            AddSlider(label, min, max, value, changed);
        }

        public void AddIntTextField(string label, System.Func<int> getValue, Action<int> setValue, int min = Int32.MinValue, int max = Int32.MaxValue)
        {
            // Shows the current value as text and parses each edit. Text that is not an integer,
            // or lies outside min to max, is ignored rather than clamped, so the setter is not
            // called. With min 0 and max 10, "12" and "abc" change nothing, while "7" calls
            // setValue(7).
            var c = new DesignConsoleTextFieldControl(label, () => getValue().ToString(), (string text) =>
            {
                int val;
                if (int.TryParse(text, out val) && val >= min && val <= max)
                {
                    setValue(val);
                }
            });
            controls.Add(c);
        }

        public void AddToggle(string label, bool value, DesignConsoleToggleControl.OnChanged changed)
        {
            controls.Add(new DesignConsoleToggleControl(label, value, changed));
        }

        public void AddToggle(string label, DesignConsoleToggleControl.GetValue value, DesignConsoleToggleControl.OnChanged changed)
        {
            controls.Add(new DesignConsoleToggleControl(label, value, changed));
        }

        public void AddText(string text, bool selectable = false)
        {
            controls.Add(new DesignConsoleTextControl(text, selectable));
        }

        public void AddText(System.Func<string> text, bool selectable = false)
        {
            controls.Add(new DesignConsoleTextControl(text, selectable));
        }

        public void AddTextField(string labelOrNull, string text, System.Action<string> changed)
        {
            controls.Add(new DesignConsoleTextFieldControl(labelOrNull, text, changed));
        }

        public void AddTextField(string labelOrNull, System.Func<string> value, System.Action<string> changed)
        {
            controls.Add(new DesignConsoleTextFieldControl(labelOrNull, value, changed));
        }

        public void AddSelectionGrid(string labelOrNull, int selected, string[] options, DesignConsoleSelectionGridControl.OnChanged changed, int width = -1)
        {
            controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, selected, options, changed, width));
        }

        public void AddEnumSelectionGrid<T>(string labelOrNull, T selected, System.Action<T> changed, int width = -1)
        {
            // Maps between an enum value and its position in Enum.GetValues, whose order matches
            // Enum.GetNames. The selected index comes from IndexOf, and a grid click at index i
            // becomes the value at that position. A selected value not in the array gives index
            // -1.
            controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, Array.IndexOf(Enum.GetValues(typeof(T)), selected), Enum.GetNames(typeof(T)), (int i) => changed((T)Enum.GetValues(typeof(T)).GetValue(i)), width));
        }

        /// <summary>
        /// Nullable variant that puts an "[Unset]" entry at index 0 and moves every enum name up by
        /// one.
        /// </summary>
        public void AddEnumSelectionGrid<T>(string labelOrNull, System.Nullable<T> selected, System.Action<T> changed, System.Action changedToNull, int width = -1) where T : struct
        {
            var names = Enum.GetNames(typeof(T));
            // Grows the array by one, then shifts the names right one place to free index 0.
            // Array.Copy handles the overlapping ranges correctly.
            Array.Resize(ref names, names.Length + 1);
            Array.Copy(names, 0, names, 1, names.Length - 1);
            names[0] = "[Unset]";

            // Null selects index 0. A value is looked up and offset by 1, so the enum's second
            // value (position 1) shows as index 2.
            int selectedIndex = selected.HasValue ? Array.IndexOf(Enum.GetValues(typeof(T)), selected.Value) + 1 : 0;

            DesignConsoleSelectionGridControl.OnChanged onChanged = (int i) =>
            {
                // Index 0 calls changedToNull. Any other index is shifted back by one before it
                // indexes the values array.
                if (i == 0)
                {
                    changedToNull();
                }
                else
                {
                    changed((T)Enum.GetValues(typeof(T)).GetValue(i - 1));
                }
            };
            controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, selectedIndex, names, onChanged, width));
        }

        /// <summary>
        /// Wraps the given controls in one group gated by shouldBeVisible. The slot screen uses
        /// this to pair each button with its help text.
        /// </summary>
        public void AddGroup(DesignConsoleControlGroup.ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controlsInGroup)
        {
            controls.Add(new DesignConsoleControlGroup(shouldBeVisible, controlsInGroup));
        }

        public virtual void OnGUI(DesignConsoleDisplayer displayer)
        {
            // Count is cached in m before the loop, so controls added during a draw are not
            // reached in this pass.
            for (int i = 0, m = controls.Count; i < m; ++i)
            {
                controls[i].OnGUI(displayer, this);
            }
        }

        public virtual void OnPush() { }
        public virtual void OnPop() { }
        public virtual void OnDisappear() { }
        public virtual void OnAppear() { }
        public virtual void OnHide() { }
        public virtual void OnShow() { }
    }
}
