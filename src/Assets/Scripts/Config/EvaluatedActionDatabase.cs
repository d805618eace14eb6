/*
 * Holds the configured quest events, achievements and leaderboards keyed by ID, building each from
 * its config dictionary according to its type and dropping disabled or unknown entries. Each
 * achievement must claim a unique index no higher than 63 that no other achievement uses; a 64-bit
 * mask records the claimed indices while items are built. Typed lookups cache one array per
 * requested type, sorted by the index each item was created with. A second constructor merges
 * several databases, and later IDs overwrite earlier ones.
 */
using DateTime = System.DateTime;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;
using System.Linq;

public class EvaluatedActionDatabase : ItemDatabase<EvaluatedAction> {
    private Dictionary<string,EvaluatedAchievement> Achievements;
    /// <summary>
    /// This is a bitset. Each bit in this indicates whether a unique index in an achievement has been taken,
    /// so that two achievements don't accidentally share an index
    /// </summary>
    private ulong usedUniqueIndices;
    /// <summary>
    /// Filled on the first GetItems call for each type and reused after that.
    /// </summary>
    private Dictionary<System.Type,EvaluatedAction[]> typeToItemList = new Dictionary<System.Type,EvaluatedAction[]>();
    public EvaluatedActionDatabase(List<object> list, TackleBox config)
        : base(list, config) {
    }
    /// <summary>
    /// This is used for combining databasees, so if there are two quest events with the same id,
    /// the second is used.
    /// </summary>
    public EvaluatedActionDatabase(params EvaluatedActionDatabase[] childDatabases) : base(new List<object>(), null) {
        // Children are copied in argument order, so for a duplicate ID a warning is logged and the
        // later child's entry replaces the earlier one.
        foreach (var childDatabase in childDatabases) {
            foreach(var kvp in childDatabase.items) {
                if (items.ContainsKey(kvp.Key)) {
                    UnityEngine.Debug.LogWarning("Two evaluated action databases include the same ID: " + kvp.Key);
                }
                items[kvp.Key] = kvp.Value;
            }
        }
    }

    public AwardData GetAwardForAchievement(string id) {
        EvaluatedAchievement achievement = Get<EvaluatedAchievement>(id);
        if (achievement != null) {
            return achievement.Award;
        }
        return null;
    }

    public T[] GetItems<T>() where T : EvaluatedAction {
        T[] items = typeToItemList.Get<T[], System.Type, EvaluatedAction[]>(typeof(T), null);
        if (items == null) {
            // OfType also matches subclasses of T, so a request for a base type returns items of
            // every derived type too.
            items = this.items.Values.OfType<T>().OrderBy(i => i.SortOrder).ToArray();
            typeToItemList.Put(typeof(T), items);
        }
        return items;
    }

    /// <summary>
    /// This skips the cache and the sorting, so the order follows the dictionary's enumeration.
    /// </summary>
    public IEnumerable<T> GetUnorderedItems<T>() where T : EvaluatedAction {
        return items.Values.OfType<T>();
    }

    protected override EvaluatedAction MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
        EvaluatedAction item = null;
        if (type == "quest") {
            item = new EvaluatedQuestEvent(dict, index);
        } else if (type == "achievement") {
            EvaluatedAchievement achievement = new EvaluatedAchievement(dict, index);
            item = achievement;
            // The bit is claimed even when the achievement turns out disabled below, so a disabled
            // achievement still blocks its index from reuse.
            if (BitSetUtil.IsBitSet(usedUniqueIndices, achievement.UniqueIndex)) {
                throw new System.Exception("Reused unique index " + achievement.UniqueIndex + 
                    " in achievement " + achievement.Name);
            } else if (achievement.UniqueIndex > 63) {
                throw new System.Exception("Invalid unique index " + achievement.UniqueIndex + 
                    " in achievement " + achievement.Name);
            }
            usedUniqueIndices = BitSetUtil.SetBit(usedUniqueIndices, achievement.UniqueIndex);
        } else if (type == "leaderboard") {
            item = new EvaluatedLeaderboard(dict, index);
        } else {
            UnityEngine.Debug.LogWarning("Evaluated action \"" + dict.Get("name", "<No Name>") + "\" (ID " + dict.Get("id", "<No ID>") +
                ") has unknown type \"" + type + "\"; skipping");
        }

        // Returning null tells the base database to leave the entry out, which covers unknown
        // types and items whose expression is constant zero or failed to parse.
        if (item != null && !item.Enabled) {
            item = null; // skip adding to database
        }
        return item;
    }

    public List<EvaluatedLeaderboard> GetLeaderboards(GameLeaderboards.LeaderboardType type, Lake lake, List<EvaluatedLeaderboard> list = null) {
        if (list == null) {
            list = new List<EvaluatedLeaderboard>();
        }

        // Because && binds tighter than ||, a board matches when it is global and no lake is
        // given, or when its Location equals the lake's ID; in both cases its Type must also
        // match. Global boards are left out when a lake is given. Results are appended, so one
        // list can gather several calls.
        list.AddRange(GetItems<EvaluatedLeaderboard>().Where(e =>
            (e.Global && lake == null || (lake != null && lake.ID == e.Location)) && e.Type == type));
        return list;
    }
}
