/*
 * Defines a ticker hint built from config text, an optional link action, and optional level bounds
 * and lake. CreateMessage wraps the basic or linked message in a level cap only when a bound is
 * set.
 */
using Rebar.Config;
using Rebar.Util;
using System.Collections.Generic;

public class Hint : Item {
    public readonly string Action;
    public readonly int MinLevel;
    public readonly int MaxLevel;
    public readonly string LakeID;

    public Hint(Dictionary<string,object> dict, int sortOrder) : base(dict, sortOrder) {
        Description = dict.Get("text", string.Empty);
        Action = dict.Get<string, string, object>("link", null);

        MinLevel = dict.GetValueType<int>("minLevel", 0);
        // int.MaxValue means there is no upper level bound, which CreateMessage checks to skip the
        // cap.
        MaxLevel = dict.GetValueType<int>("maxLevel", int.MaxValue);
        LakeID = dict.Get<string, string, object>("lake", null);
    }

    public ITickerMessage CreateMessage() {
        ITickerMessage message;
        if (string.IsNullOrEmpty(Action)) {
            message = new SimpleTickerMessage(Description);
        } else {
            message = new LinkedTickerMessage(Description, Action);
        }

        // For example, minLevel 5 with no maxLevel still wraps, with the range 5 to int.MaxValue.
        if (MinLevel > 0 || MaxLevel < int.MaxValue) {
            message = new LevelCappedTickerMessage(message, MinLevel, MaxLevel);
        }

        return message;
    }
}
