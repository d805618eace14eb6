/*
 * Wraps an ad JSON object as a list item with an integer ID and a display condition.
 * GenerateConcreteAd returns null with no error for null input, and null with an error when adID
 * is absent. ToJSON writes back the base fields, the condition and the ID.
 */
using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron {
public class ConcreteAdContent : ContentListItem {
    private Conditional conditional;

    private ConcreteAdContent(JSONObject ad) : base(ad) {
        ID = (int)ad.GetNumber("adID");
        conditional = new Conditional(ad);
    }

    public static ConcreteAdContent GenerateConcreteAd(JSONObject ad, out string error) {
        error = null;
        if(ad == null) {
            return null;
        }

        if(!ad.ContainsKey("adID")) {
            error = "No ad ID";
            return null;
        }

        return new ConcreteAdContent(ad);
    }

    public bool CanShow {
        get { return conditional.Evaluate(); }
    }

    public override JSONObject ToJSON(JSONObject obj = null) {
        obj = base.ToJSON(obj);
        obj = conditional.ToJSON(obj);
        obj["adID"] = new JSONValue((long)ID);
        return obj;
    }

    
}
}
