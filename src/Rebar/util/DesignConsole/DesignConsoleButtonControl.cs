/*
 * A design console button that runs one of two callbacks when clicked: one with no arguments, or
 * one that gets the drawing displayer and the context given at construction. DisplayOnce draws the
 * button and routes its pressed state through DesignConsoleDisplayer.Drawn, so a scripted Click on
 * the displayer reaches the button as a press.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleButtonControl : DesignConsoleControl
    {
        public class ButtonClickParameters
        {
            public ButtonClickParameters(DesignConsoleDisplayer displayer, object context)
            {
                Displayer = displayer;
                Context = context;
            }

            public DesignConsoleDisplayer Displayer { get; private set; }
            /// <summary>
            /// Each click builds a fresh parameters object from the control's context, so setting
            /// Context here does not change what the next click receives.
            /// </summary>
            public object Context { get; set; }
        }

        public delegate void ClickWithParameters(ButtonClickParameters parameters);
        public delegate void ClickWithNoParameters();

        private ClickWithParameters clickWithParameters;
        private ClickWithNoParameters clickWithNoParameters;
        private object context;

        public string Title { get; set; }

        public DesignConsoleButtonControl(string title, ClickWithParameters click, object context = null)
        {
            Title = title;
            clickWithParameters = click;
            this.context = context;
        }

        public DesignConsoleButtonControl(string title, ClickWithNoParameters click)
        {
            Title = title;
            clickWithNoParameters = click;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            if (DisplayOnce(Title))
            {
                // Each constructor sets only one delegate; the parameter form is checked first.
                if (clickWithParameters != null)
                {
                    clickWithParameters(new ButtonClickParameters(displayer, context));
                }
                else if (clickWithNoParameters != null)
                {
                    clickWithNoParameters();
                }
            }
        }

        public static bool DisplayOnce(string title)
        {
            // Outside a displayer pass Drawn returns the GUI result unchanged; inside one the
            // button is recorded under its title, and a pending Click for that title returns true.
            return DesignConsoleDisplayer.Drawn(title, GUILayout.Button(title, GUI.skin.button));
        }
    }
}
