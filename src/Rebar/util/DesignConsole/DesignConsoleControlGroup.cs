/*
 * Draws a set of controls only while a visibility check passes, asking it again on every GUI pass.
 */
namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleControlGroup : DesignConsoleControl
    {
        public delegate bool ShouldBeVisibleChecker();

        private ShouldBeVisibleChecker shouldBeVisible;
        private DesignConsoleControl[] controls;

        public DesignConsoleControlGroup(ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controls)
        {
            this.shouldBeVisible = shouldBeVisible;
            this.controls = controls;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
        {
            // A hidden group draws nothing and records no titles, so scripted Click, SetValue or
            // GetValue calls cannot reach its controls.
            if (!shouldBeVisible())
            {
                return;
            }
            for (int i = 0; i < controls.Length; ++i)
            {
                controls[i].OnGUI(displayer, screen);
            }
        }
    }
}
