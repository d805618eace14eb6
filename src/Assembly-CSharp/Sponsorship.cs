/*
 * An inventory item built entirely by its base class that reports no award string.
 */
using System.Collections.Generic;
using Rebar.Config;
using UnityEngine.Serialization;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class Sponsorship : InventoryItem {

    public Sponsorship(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
    {
    }

    public override string AwardString
    {
        get
        {
            return null;
        }
    }
}
