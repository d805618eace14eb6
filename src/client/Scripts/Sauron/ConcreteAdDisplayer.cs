/*
 * Component that holds a ConcreteAd and forwards custom actions: it reports the click to the ad
 * when one is set, then always passes the action to AdvertisingEvents with the ad as source.
 */
using UnityEngine;

using Rebar.Util;

namespace Rebar.Sauron {
public class ConcreteAdDisplayer : MonoBehaviour {
    public ConcreteAdDisplayer() {
    }

    public ConcreteAd Ad {
        get; private set;
    }

    public virtual void SetConcreteAd(ConcreteAd ad) {
        Ad = ad;
    }

    public virtual void PerformCustomAction(string action) {
        if (Ad != null) {
            Ad.OnAdClicked(action);
        }
        AdvertisingEvents.Instance.ActivateAdvertisingAction(Ad, action);
    }

    public virtual void Close() {
        Ad.CloseAd();
    }
}
}
