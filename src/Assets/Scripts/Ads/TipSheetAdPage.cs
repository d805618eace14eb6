/*
 * Shows a native InMobi ad as a tip-sheet page, filling title, description, star rating, icon and
 * screenshot from the ad's JSON content and handling clicks. PrepareAd initializes the SDK,
 * creates the ad object once and requests an ad. The SDK's success callback passes the content
 * string to Initialize, which schedules the LoadAd coroutine that parses it and downloads both
 * images. Unity lifecycle messages forward enable, disable, pause and destroy to the same ad
 * object, which every method here shares.
 */
using System.Collections;
using System.Collections.Generic;

using Facebook.MiniJSON;

using Rebar.Util;

using UnityEngine;

using Object = UnityEngine.Object;
using UnityEngine.UI;

public class TipSheetAdPage : MonoBehaviour, IInMobiNativeAdListener
{
    private const string InMobiAppID = "YOUR_INMOBI_APP_ID";
    private const long InMobiPlacementID = 0L;

    public Text Title;
    public Text Description;
    public Image Icon;
    public Image Screenshot;
    public Transform Stars;
    
    private string LandingURL;

    /// <summary>
    /// Created on the first PrepareAd call and reused for later loads; while it is null the
    /// lifecycle handlers do nothing.
    /// </summary>
    private IInMobiNativeAd FullScreenAd;

    /// <summary>
    /// Cleared at the start of each LoadAd run and set at the end of it, after both images have
    /// become sprites.
    /// </summary>
    public bool Ready
    {
        get;
        private set;
    }

    /// <summary>
    /// The SDK is initialized and the ad created only while FullScreenAd is null; every call then
    /// requests a new ad, whose result comes back through OnNativeRequestSucceeded or
    /// OnNativeRequestFailed.
    /// </summary>
    public void PrepareAd()
    {
        if (FullScreenAd == null)
        {
            CSInMobi.Initialize(InMobiAppID);
            FullScreenAd = CSInMobi.CreateNativeAd(InMobiPlacementID, this);
            if (FullScreenAd == null)
            {
                return;
            }
        }
        
        FullScreenAd.LoadAd();
    }

    public void Initialize(string jsonAdInfo)
    {
        // Hands the LoadAd coroutine to ThreadingUtil.RunLater with a delay of 0.
        ThreadingUtil.Instance.RunLater(LoadAd(jsonAdInfo), 0f);
    }

    IEnumerator LoadAd(string jsonAdInfo)
    {
        Ready = false;
        var stop = 1;
        if (stop == 1)
        {
            yield break;
        }
        // The content must parse into a JSON object; any other JSON or malformed text gives null
        // and stops the load with Ready still false.
        var adInfo = Json.Deserialize(jsonAdInfo) as Dictionary<string, object>;
        if (adInfo == null)
        {
            Debug.LogWarning("Ad Info was not parseable");
            yield break;
        }
        // rating is optional; each of the other five keys is required, and a missing one stops the
        // load before any field changes.
        var valid = adInfo.ContainsKey("description")
            && adInfo.ContainsKey("title")
            && adInfo.ContainsKey("icon")
            && adInfo.ContainsKey("screenshots")
            && adInfo.ContainsKey("landingURL");
        if (!valid)
        {
            Debug.LogWarning("Ad Info did not contain sufficient information");
            yield break;
        }
        Description.text = adInfo.Get<string, string, object>("description");
        Title.text = adInfo.Get<string, string, object>("title");
        LandingURL = adInfo.Get<string, string, object>("landingURL");
        // Example: rating 3 with five star children shows children 0 to 2 and hides 3 and 4; a
        // rating of 0 hides the whole star row.
        var rating = adInfo.GetValueType<int>("rating");
        if (rating == 0)
        {
            Stars.gameObject.SetActive(false);
        }
        else
        {
            Stars.gameObject.SetActive(true);
            for (var i = 0; i < Stars.childCount; i++)
            {
                Stars.GetChild(i).gameObject.SetActive(i < rating);
            }
        }
        // Previous images are cleared before the URL checks, so an ad without an image URL shows
        // blank images rather than the last ad's.
        Icon.overrideSprite = null;
        Screenshot.overrideSprite = null;
        var iconDict = adInfo.GetChildDictionary("icon");
        if (!iconDict.ContainsKey("url"))
        {
            Debug.LogWarning("Ad Info icon url not present");
            yield break;
        }
        var screenshotDict = adInfo.GetChildDictionary("screenshots");
        if (!screenshotDict.ContainsKey("url"))
        {
            Debug.LogWarning("Ad Info screenshot url not present");
            yield break;
        }
        // The icon is downloaded completely before the screenshot download starts, and each result
        // goes into the cache before its texture is read.
        var loadIcon = WWWCache.LoadFromCacheOrDownload(iconDict.Get<string, string, object>("url"));
        yield return loadIcon;
        WWWCache.AddToCache(loadIcon);
        var loadScreenshot = WWWCache.LoadFromCacheOrDownload(screenshotDict.Get<string, string, object>("url"));
        yield return loadScreenshot;
        WWWCache.AddToCache(loadScreenshot);
        // A null texture stops the load with Ready false; the icon sprite stays set if only the
        // screenshot fails.
        var iconTex = loadIcon.texture;
        if (iconTex != null)
        {
            // The sprite covers the whole texture and is pivoted at its centre.
            Icon.overrideSprite = Sprite.Create(iconTex,
                                                new Rect(0,0,iconTex.width, iconTex.height),
                                                new Vector2(0.5f, 0.5f));
        }
        else
        {
            Debug.LogWarning("Ad Info icon image not loaded");
            yield break;
        }
        var screenshotTex = loadScreenshot.texture;
        if (screenshotTex != null)
        {
            Screenshot.overrideSprite = Sprite.Create(screenshotTex,
                                                new Rect(0,0,screenshotTex.width, screenshotTex.height),
                                                new Vector2(0.5f, 0.5f)); 
        }
        else
        {
            Debug.LogWarning("Ad Info screenshot image not loaded");
            yield break;
        }
        Ready = true;
    }

    /// <summary>
    /// Binding follows the component's enabled state; before PrepareAd has created the ad, these
    /// calls do nothing.
    /// </summary>
    void OnEnable()
    {
        if (FullScreenAd != null)
            FullScreenAd.Bind();
    }

    void OnDisable()
    {
        if (FullScreenAd != null)
            FullScreenAd.Unbind();
    }

    void OnApplicationPause(bool paused)
    {
        if (FullScreenAd == null)
        {
            return;
        }
        if (paused)
        {
            FullScreenAd.Pause();
        }
        else
        {
            FullScreenAd.Resume();
        }
    }

    void OnDestroy()
    {
        if (FullScreenAd != null)
            FullScreenAd.Dispose();
    }

    #region Callbacks

    /// <summary>
    /// Reads the ad's content string and sends it through the same path as Initialize.
    /// </summary>
    public void OnNativeRequestSucceeded (IInMobiNativeAd ad) {
        Initialize(ad.GetContent());
    }
    public void OnNativeRequestFailed (string failure) {
        Debug.Log(failure);
    }

    #endregion

    /// <summary>
    /// The ad object gets the first chance to handle the click; the landing URL is opened directly
    /// only when HandleClick returns false.
    /// </summary>
    public void ClickedAd() {
        if (!FullScreenAd.HandleClick()) {
            Application.OpenURL(LandingURL);
        }
    }
}
