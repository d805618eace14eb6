using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Rebar.Saving;

/// <summary>
/// This script is a component on the GameTypeSelector Map panel.
/// 
/// If the lake has not been permitted, the lake license purchase button is displayed in the center of 
/// the left overlay. If the lake lacks a permit but is within the unlock level range, the purchase
/// button will be displayed.
/// </summary>
public class MapPanelController : MonoBehaviour {
	
	public GameTypeSelector Owner;
	public GameObject PurchasePermit;
    public Text Price;
    public GameObject PermitExpiring;
    public CountdownTimer ExpirationTimer;
	public GameObject LakeLocked;
	public Text UnlockLevel;
	public Text[] FishLabels;
	public Text[] FishBullets;
	public Text WeatherCondition;
	public Text WaterCondition;
	public GlobeMapController MapController;
	public Image MapIcon;
	private Lake lake;


	/// <summary>
	/// Initialize this instance with the Lake the player has tapped on on the globe map.
	/// </summary>
	public void Initialize(Lake selectedLake)
	{
		this.lake = selectedLake;
		// The icon stays hidden until the sprite load callback delivers its sprite and shows it
		// again.
		MapIcon.gameObject.SetActive(false);
		selectedLake.LoadLakeMapIcon(sprite => {
			MapIcon.gameObject.SetActive(true);
			MapIcon.sprite = sprite;
		});

		bool lakeIsLocked = this.MapController.SaveGame.Lakes.GetLakeStatus(lake) == LakeData.LocationStatus.Locked;
        // A locked lake never counts as licensed, so exactly one of the three panels below is
        // active: locked, licensed with countdown, or purchasable.
        var hasLicense = !lakeIsLocked && MapController.SaveGame.Lakes.HasLicenseForLake(lake);
		PurchasePermit.SetActive(false == lakeIsLocked && false == hasLicense);
        PermitExpiring.SetActive(hasLicense);
        LakeLocked.SetActive(lakeIsLocked);
		
		if (lakeIsLocked) {
			// The displayed unlock level comes from the lake's first location only.
			UnlockLevel.text = "LVL " + lake.GetLocations()[0].UnlockLevel;
        } else if (hasLicense) {
            ExpirationTimer.ToDate = MapController.SaveGame.Expirables.GetExpirationDate(lake.License);
		} else {
			var storeItem = lake.License.GetStoreItem();
			Price.text = storeItem.VirtualCurrency.Value.ToString(storeItem.Price);
		}

		var weather = selectedLake.GetWeather(Owner.Owner.SceneLoadTime);
		WeatherCondition.text = weather.Description();

		var water = selectedLake.GetWaterCondition(Owner.Owner.SceneLoadTime);
		WaterCondition.text = water.Description();

		var fishIDs = from loc in selectedLake.GetLocations()
			from fish in loc.GetFishInLocation()
			select fish;
		// Fish shared by several locations appear once, ordered by their SortOrder.
		var lakeFish = from id in fishIDs.Distinct()
				select TackleBox.Instance.Fish.Get(id) into entry
				orderby entry.SortOrder
				select entry;
		var enumerator = lakeFish.GetEnumerator();
		int i;
		// Fills label slots in order and stops early when the fish run out; fish beyond
		// FishLabels.Length are not shown. FishBullets must be at least as long as FishLabels.
		for (i = 0; i < FishLabels.Length; i++) {
			if (!enumerator.MoveNext()) {
				break;
			}
			FishLabels[i].text = enumerator.Current.Name;
			FishLabels[i].gameObject.SetActive(true);
			FishBullets[i].gameObject.SetActive(true);
		}
		// Continues from where the first loop stopped and hides every unused slot.
		for (; i < FishLabels.Length; i++) {
			FishLabels[i].gameObject.SetActive(false);
			FishBullets[i].gameObject.SetActive(false);
		}


	}

    void Start()
    {
        // When the license countdown ends, the panel is rebuilt for the same lake so it reflects
        // the new license status.
        ExpirationTimer.OnCountdownFinished += Reinitialize;
    }

    void Reinitialize()
    {
        Initialize(lake);
    }

	/// <summary>
	/// Call this method when the player taps on the license purchase button. This will transition directly to the LakeMap.
	/// </summary>
	public void PurchaseLicenseButtonClicked () 
	{
		this.MapController.GotoLakeMapForSoloPlay(this.lake);
	}
}
