/*
 * Declares the store enum with fixed numeric values and an immutable record of app ID, build type,
 * store and variation ID, all set once in the constructor.
 */
using UnityEngine;

namespace Rebar.Sauron {
public enum AppStore {
    Google = 10,
    Amazon = 11,
    Generic = 20,
    Fuhu = 30,
    Apple = 40
}

public class AppVariation {

    public AppVariation(string appID, string buildType, AppStore storeType, short appVariationID) {
        this.AppName = appID;
        this.Build = buildType;
        this.Store = storeType;
        this.AppVariationID = appVariationID;
    }

    public string AppName { get; private set; }
    public string Build { get; private set; }
    public AppStore Store { get; private set; }
    public short AppVariationID { get; private set; }
}
}
