/*
 * Places one named ad in the scene. On Start it hides the static fallback, shows the loading
 * indicator, creates a ConcreteAd, subscribes to its load events and requests it. Success hides
 * the indicator and shows the ad under this transform; failure hides the indicator and shows the
 * static fallback instead.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rebar.Sauron {
public class ConcreteAdPoint : MonoBehaviour {
    public string AdPointName;
    public GameObject LoadingIndicator;
    public GameObject StaticAd;
    public GameObject AdLayerBase;

    public bool OnlyLoadOnce;
    /// <summary>
    /// Shared by every ad point in the process: with OnlyLoadOnce, only the first point to start
    /// with a given name gets reload true, since Add returns false for names already present.
    /// </summary>
    private static HashSet<string> AdsToNotRefresh = new HashSet<string>();

    private ConcreteAd ad;

    public float RequestTimeout = Mathf.Infinity;

    void Awake() {
        if(AdLayerBase == null) {
            AdLayerBase = gameObject;
        }
    }

	// Use this for initialization
	void Start () {
        if(StaticAd != null) {
            StaticAd.SetActive(false);
        }
        if(LoadingIndicator != null) {
            LoadingIndicator.SetActive(true);
        }

        var shouldReload = !OnlyLoadOnce || AdsToNotRefresh.Add(AdPointName);
        ad = new ConcreteAd(AdPointName, shouldReload);
        ad.AdLoadFailed += HandleAdLoadFailed;
        ad.AdLoadSucceeded += HandleAdLoadSucceeded;
        
        RequestAd();
    }

    public ConcreteAd Ad {
        get { return ad; }
    }

    public void RefreshAds() {
        ad.RefreshContentTokens();
        ad.RefreshContentList();
    }

    public void RequestAd() {
        ad.RequestAd();
    }

    private void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e) {
        if(LoadingIndicator != null) {
            LoadingIndicator.SetActive(false);
        }

        string sortingLayerName;
        int sortingIndex;
        // Copies the sorting layer and order from a Renderer on AdLayerBase so the ad draws at the
        // same depth; without one it passes null and 0.
        var renderer = AdLayerBase.GetComponent<Renderer>();
        if(renderer != null) {
            sortingLayerName = renderer.sortingLayerName;
            sortingIndex = renderer.sortingOrder;
        }
        else {
            sortingLayerName = null;
            sortingIndex = 0;
        }
        ad.Show((Vector2)AdLayerBase.transform.position, sortingIndex, sortingLayerName, AdLayerBase.layer, transform);
    }

    private void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e) {
        if(LoadingIndicator != null) {
            LoadingIndicator.SetActive(false);
        }
        if(!e.LoadSuccessful) {
            Debug.LogError("Failed to load ad for "+AdPointName+": "+e.Error);
        }
        if(StaticAd != null) {
            StaticAd.SetActive(true);
        }
    }

}
}
