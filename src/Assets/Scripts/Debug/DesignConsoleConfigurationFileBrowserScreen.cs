/*
 * Builds a browser screen listing every item of the given database as a button, ordered by
 * SortOrder, and opens an item screen for the clicked item.
 */
using System.Linq;
using Rebar.Config;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleConfigurationFileBrowserScreen<T> : DesignConsoleScreen where T : Item
    {
        public DesignConsoleConfigurationFileBrowserScreen(ItemDatabase<T> database, string configurationFileName) : base(configurationFileName + " " + typeof(T).Name + " Browser")
        {
            System.Type prevType = null;
            foreach (var item in database.OrderBy(e => e.SortOrder))
            {
                // A bold header is added only for items whose runtime type is a subclass of T, and
                // again each time that type changes in sort order; items of exactly type T get no
                // header.
                if (item.GetType() != typeof(T) && prevType != item.GetType())
                {
                    prevType = item.GetType();
                    this.AddText("          <b><size=20>" + prevType.Name + "</size></b>");
                }
                this.AddButton(item.Name, this.OpenItem, item);
            }

        }

        private GameplayConfigurationConstants Consts { get { return GameplayConfigurationConstants.Instance; } }

        protected virtual void OpenItem(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            var context = (T)parameters.Context;
            parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileItemScreen(context.Name, context));
        }
    }
}
