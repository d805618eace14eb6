/*
 * Base for design console controls, each drawn through OnGUI, with a Scale factor of screen dpi
 * over 160 and never below 1, so 320 dpi gives 2.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public abstract class DesignConsoleControl
    {
        public static float Scale
        {
            get { return Mathf.Max(1f, Screen.dpi / 160f); }
        }

        public abstract void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen);
    }
}
