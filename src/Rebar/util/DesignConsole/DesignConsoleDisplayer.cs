/*
 * A Unity component that shows a stack of design console screens full-screen and lets code drive
 * them as if clicked. Screens are pushed and popped with lifecycle calls, and closing keeps the
 * stack, so the next ShowConsole resumes it. Each GUI pass sets a static pointer to the active
 * displayer, so controls, through Drawn, record their titles and values and can take one scripted
 * input. Click, SetValue, GetValue and ControlTitles run such a pass directly and require the
 * console to be showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleDisplayer : MonoBehaviour
    {
        /// <summary>
        /// The displayer currently inside OnGUI; Drawn reads it, and it is null outside any pass.
        /// </summary>
        private static DesignConsoleDisplayer drawing;

        private List<DesignConsoleScreen> screens = new List<DesignConsoleScreen>();
        private Vector2 scrollPosition;
        /// <summary>
        /// Title and value of every control recorded during the latest pass, in draw order, cleared
        /// at the start of each pass.
        /// </summary>
        private List<KeyValuePair<string, object>> drawn = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// Scripted input for the current pass: the target title, the value to inject, and whether
        /// a control has already taken it.
        /// </summary>
        private string inputTitle;
        private object inputValue;
        private bool inputTaken;

        public Rect WindowRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public DesignConsoleScreen TopScreen
        {
            get { return screens.Count > 0 ? screens[screens.Count - 1] : null; }
        }

        public bool Showing
        {
            get { return enabled && TopScreen != null; }
        }

        public void PushScreen(DesignConsoleScreen screen)
        {
            // The covered screen is told first, then the new one is pushed; scrolling returns to
            // the top for each new screen.
            var covered = TopScreen;
            if (covered != null)
            {
                covered.OnDisappear();
            }
            screens.Add(screen);
            scrollPosition = Vector2.zero;
            screen.OnPush();
        }

        public void PopScreen()
        {
            var popped = TopScreen;
            if (popped == null)
            {
                return;
            }
            // The stack shrinks before OnPop runs, so the popped screen is no longer TopScreen
            // during its own callback; popping the last screen closes the console.
            screens.RemoveAt(screens.Count - 1);
            scrollPosition = Vector2.zero;
            popped.OnPop();
            if (TopScreen != null)
            {
                TopScreen.OnAppear();
            }
            else
            {
                CloseConsole();
            }
        }

        public void CloseConsole()
        {
            // Repeated calls do nothing once disabled, so OnHide and the save run once per close.
            if (!enabled)
            {
                return;
            }
            enabled = false;
            DesignConsoleToggler.DesignConsoleDisplaying = false;
            // Iterates over a copy so OnHide handlers may push or pop without breaking the loop;
            // the screens stay on the stack.
            foreach (var screen in screens.ToArray())
            {
                screen.OnHide();
            }
            GameplayConfigurationConstantsManager.SaveFile();
        }

        internal void ShowConsole(Func<DesignConsoleScreen> createFirstScreen)
        {
            if (Showing)
            {
                return;
            }
            enabled = true;
            DesignConsoleToggler.DesignConsoleDisplaying = true;
            // With an empty stack only the new screen's OnPush runs; with a kept stack every
            // screen gets OnShow, bottom first.
            if (TopScreen == null)
            {
                PushScreen(createFirstScreen());
                return;
            }
            foreach (var screen in screens.ToArray())
            {
                screen.OnShow();
            }
        }

        private void OnDestroy()
        {
            // Clears the shared displaying flag when destroyed while open, since CloseConsole will
            // not run.
            if (enabled)
            {
                DesignConsoleToggler.DesignConsoleDisplaying = false;
            }
        }

        private void OnGUI()
        {
            var screen = TopScreen;
            if (screen == null)
            {
                return;
            }
            // The previous pointer is restored in finally, so a nested pass or an exception leaves
            // Drawn pointing where it was.
            var previous = drawing;
            drawing = this;
            drawn.Clear();
            try
            {
                GUILayout.BeginArea(WindowRect);
                GUILayout.BeginHorizontal();
                // Back appears only with more than one screen, so the first screen can be left
                // only through Close.
                if (screens.Count > 1 && DesignConsoleButtonControl.DisplayOnce("Back"))
                {
                    PopScreen();
                }
                GUILayout.Label(screen.WindowTitle, GUI.skin.label);
                if (DesignConsoleButtonControl.DisplayOnce("Close"))
                {
                    CloseConsole();
                }
                GUILayout.EndHorizontal();
                // Back or Close in the header may have popped this screen or disabled the console;
                // the body is then skipped for this pass.
                if (screen == TopScreen && enabled)
                {
                    scrollPosition = GUILayout.BeginScrollView(scrollPosition);
                    screen.OnGUI(this);
                    GUILayout.EndScrollView();
                }
                GUILayout.EndArea();
            }
            finally
            {
                drawing = previous;
            }
        }

        internal static T Drawn<T>(string title, T value)
        {
            var displayer = drawing;
            if (displayer == null)
            {
                return value;
            }
            // The recorded value is the control's own, taken before any scripted input replaces
            // it.
            displayer.drawn.Add(new KeyValuePair<string, object>(title, value));
            // Only the first control drawn with the matching title takes the input; later controls
            // with the same title keep their own values.
            if (!displayer.inputTaken && displayer.inputTitle != null && displayer.inputTitle == title)
            {
                displayer.inputTaken = true;
                // Convert.ChangeType adapts the scripted value to the control's type, for example
                // a double 0.5 to a slider's float; values it cannot convert throw.
                return (T)Convert.ChangeType(displayer.inputValue, typeof(T));
            }
            return value;
        }

        public List<string> ControlTitles()
        {
            // Runs a pass with no scripted input, only to refresh the recorded titles and values.
            Draw(null, null);
            return drawn.ConvertAll(entry => entry.Key);
        }

        public object GetValue(string title)
        {
            Draw(null, null);
            foreach (var entry in drawn)
            {
                if (entry.Key == title)
                {
                    return entry.Value;
                }
            }
            // With duplicate titles the first recorded entry wins.
            throw new InvalidOperationException("No control titled \"" + title + "\" on " + TopScreen.WindowTitle);
        }

        public void Click(string title)
        {
            // Passes true, the value a pressed button reports.
            Draw(title, true);
        }

        public void SetValue(string title, object value)
        {
            Draw(title, value);
        }

        private void Draw(string title, object value)
        {
            if (!Showing)
            {
                throw new InvalidOperationException("The design console is closed");
            }
            // Read before drawing, since a scripted click may pop the screen and the error should
            // name the screen that was targeted.
            var screenTitle = TopScreen.WindowTitle;
            inputTitle = title;
            inputValue = value;
            inputTaken = false;
            try
            {
                OnGUI();
            }
            finally
            {
                inputTitle = null;
                inputValue = null;
            }
            // A non-null title that no control took means nothing with that title was drawn on the
            // current screen.
            if (title != null && !inputTaken)
            {
                throw new InvalidOperationException("No control titled \"" + title + "\" on " + screenTitle);
            }
        }
    }
}
