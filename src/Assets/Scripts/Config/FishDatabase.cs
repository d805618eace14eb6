/*
 * Builds the fish item database, creating one Fish from each config dictionary with its list index
 * as sort order.
 */
using Rebar.Config;
using System.Collections.Generic;

public class FishDatabase : ItemDatabase<Fish> {
    public FishDatabase(List<object> list, TackleBox config) : base(list, config) {
    }

    protected override Fish MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
        return new Fish(dict, index);
    }
}
