/*
 * A Unity component that opens and closes the design console when a key is released or a
 * multi-finger touch begins. It creates a DesignConsoleDisplayer on the same GameObject the first
 * time the console is shown, and closes the console when this component is destroyed.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleToggler : MonoBehaviour
    {
        public static bool DesignConsoleDisplaying { get; internal set; }

        /// <summary>
        /// Resolved with Type.GetType each time the root screen is built. The type must cast to
        /// DesignConsoleScreen and have a parameterless constructor, or creating the screen throws.
        /// </summary>
        public string rootScreen = "DesignConsoleAldedexScreen";
        public KeyCode toggleKey = KeyCode.BackQuote;
        public int toggleTouchCount = 3;

        private DesignConsoleDisplayer displayer;

        private void Update()
        {
            if (Input.GetKeyUp(toggleKey) || ToggleGestureBegan())
            {
                Toggle();
            }
        }

        private bool ToggleGestureBegan()
        {
            // True in the frame when exactly toggleTouchCount fingers are down and the touch at
            // the last index has just begun; with the default of 3, that is index 2.
            return Input.touchCount == toggleTouchCount && Input.GetTouch(toggleTouchCount - 1).phase == TouchPhase.Began;
        }

        public void Toggle()
        {
            if (displayer != null && displayer.Showing)
            {
                displayer.CloseConsole();
            }
            else
            {
                ShowConsole();
            }
        }

        public void ShowConsole()
        {
            if (displayer == null)
            {
                displayer = gameObject.AddComponent<DesignConsoleDisplayer>();
            }
            // A factory is passed rather than a screen, so the root screen type is looked up only
            // when the displayer calls it.
            displayer.ShowConsole(() => (DesignConsoleScreen)Activator.CreateInstance(Type.GetType(rootScreen, true)));
        }

        private void OnDestroy()
        {
            if (displayer != null)
            {
                displayer.CloseConsole();
            }
        }
    }
}
