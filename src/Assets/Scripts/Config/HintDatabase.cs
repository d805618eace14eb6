/*
 * Builds the hint database, creating each Hint from its config dictionary.
 */
using Rebar.Config;
using System.Collections.Generic;

public class HintDatabase : ItemDatabase<Hint> {
    public HintDatabase(List<object> list, TackleBox config) : base(list, config) {
    }
    
    protected override Hint MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
        // The dictionary's "id" entry is overwritten with the list index before the Hint is built
        // from it.
        dict["id"] = index;
        return new Hint(dict, index);
    }
}
