/*
 * Drives an overlay scene that lists every fish in the tackle box as a row and shows one chosen
 * fish as a 3D model next to its catch details. Start builds the rows, blanks the labels and, when
 * a last catch exists, shows the largest recorded catch of that species. ShowRecord and ShowFish
 * share the CanShowNextFish flag: while a new fish is still swimming in, a request is parked in
 * NextRecordToShow and replayed when the arrival finishes, and only the latest parked request
 * survives. Update keeps the camera viewport at a fixed aspect and alternates the shown fish
 * between thrashing and mouth movement.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Rebar;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using Rebar.Ui;

public class LiveWellController : OverlaySceneController
{
	public const string LoadedNotification = "LiveWellSceneLoaded";
    /// <summary>
    /// Seconds between toggles of the thrash behaviour; Update counts ThrashTimer down from this
    /// value.
    /// </summary>
    public float ThrashToggleTime = 4.61f;
    /// <summary>
    /// Width-to-height ratio forced on the main camera; Update also derives the viewport height
    /// from it.
    /// </summary>
    public float AspectRatio3DArea = 1.4824903f;

    /// <summary>
    /// Row template: the first fish uses this object itself and every other fish gets a clone.
    /// </summary>
    public LiveWellRecordDisplayer FirstRow;
    public Transform ScrollContainer;

    public Transform FishSpawnLocation;
    private Quaternion FishSpawnInitialRotation;

    public Text FishNameText;
    public Text LureNameText;
    public Text FishWeightText;
    public Text FishLengthText;
    public Text DateCaughtText;
    public Text LocationCaught;
    public GameObject Content3D;
    public Image LureIconImage;

    public Canvas Canvas;

    /// <summary>
    /// Current mouth blend-shape weight, eased toward a target each frame instead of being set
    /// directly.
    /// </summary>
    float MouthWeight = 0;

    protected override string NotificationName { get { return LoadedNotification; } }

    void Start()
    {
        Overlay.ActiveOverlay.SetupForOverlayCamera(Canvas);
        Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);

        CreateDisplays();

        ClearTextLabels();

        // Captured before any fish is shown so ShowFish can restore the spawn point after sending
        // a fish away.
        FishSpawnInitialRotation = FishSpawnLocation.transform.rotation;

        // The timer starts full, so the first thrash toggle comes ThrashToggleTime seconds after
        // the scene starts.
        ThrashTimer = ThrashToggleTime;

        var lastFishCaught = SaveGame.GameData.Fish.LastFishCaught;
        CanShowNextFish = true;

        if (lastFishCaught != null) {
            // Prefers the largest recorded catch of the same species across all lakes; if there is
            // none, the last catch itself is shown.
            lastFishCaught = SaveGame.GameData.Fish.GetLargestFishAcrossAllLakes(lastFishCaught.Fish.FishID) ?? lastFishCaught;
            ShowFish(TackleBox.Instance.Fish.Get(lastFishCaught.Fish.FishID), lastFishCaught);
        }

		SaveGame.Tutorials.Step(TutorialStep.LiveWellViewed);
    }

    private void CreateDisplays()
    {
        var first = true;
        // Rows follow alphabetical order of fish name.
        foreach (var fish in TackleBox.Instance.Fish.OrderBy(x => x.Name))
        {
            var display = first ? FirstRow : Instantiate(FirstRow);
            first = false;
            // Passing false keeps the row's local layout values instead of preserving its world
            // position.
            display.transform.SetParent(ScrollContainer, false);
            display.Initialize(SaveGame, fish);
        }
    }

    private 

    LiveWellRecordDisplayer NextRecordToShow;


    /// <summary>
    /// While a fish is still arriving, only this row is remembered, and a later call replaces an
    /// earlier waiting one.
    /// </summary>
    public void ShowRecord(LiveWellRecordDisplayer source)
    {
        if (CanShowNextFish) {
            ShowFish(source.Fish, source.Record);
        } else {
            NextRecordToShow = source;
        }
    }

    /// <summary>
    /// For about 1.5 seconds the fish turns toward the target at up to 180 degrees per second and
    /// moves forward 1.5 units per second, while the camera field of view eases to 45 at 30 degrees
    /// per second (from 60 it reaches 45 after 0.5 s). The fish is destroyed afterwards.
    /// </summary>
    IEnumerator SwimAway(GameObject fish, Quaternion target)
    {
        var time = 1.5f;
        while (time >= 0)
        {
            fish.transform.rotation = Quaternion.RotateTowards(fish.transform.rotation, target, Time.deltaTime * 180);
            fish.transform.Translate(0, 0, Time.deltaTime * 1.5f);

            Camera.main.fieldOfView = Mathf.MoveTowards(Camera.main.fieldOfView, 45, Time.deltaTime * 30);

            yield return null;
            time -= Time.deltaTime;
        }

        GameObject.Destroy(fish);
    }

    GameObject DisplayedFish;
    SkinnedMeshRenderer DisplayedFishMouth;
    FishThrashBehavior Thrasher;
    float ThrashTimer = 0.0f;

    bool CanShowNextFish = true;
    
    private void ShowFish(Fish referenceFish, FishCaughtData.FishCaughtEntry data)
    {
        var comeFromLeft = true;

        // Set back to true only by the arrival action below, so ShowRecord queues requests until
        // then.
        CanShowNextFish = false;

        if (DisplayedFish)
        {
            // Drops any move still running on the old fish, including its completion action.
            DisplayedFish.GetActionRunner().RemoveAllActions();

            // Detaching first means resetting the spawn point's rotation below no longer turns the
            // departing fish.
            DisplayedFish.transform.parent = FishSpawnLocation.parent;

            var toLeft = Quaternion.Euler(0, 90, 0);
            var toRight = Quaternion.Euler(0, -90, 0);

            var leftDistance = Quaternion.Angle(DisplayedFish.transform.rotation, toRight);
            var rightDistance = Quaternion.Angle(DisplayedFish.transform.rotation, toLeft);

            // Example: a fish heading at +90 degrees gives leftDistance 180 and rightDistance 0,
            // so comeFromLeft is true, it turns toward -90, and the new fish starts at local z -1
            // with no rotation.
            comeFromLeft = leftDistance > rightDistance;

            var endRotation = comeFromLeft ? toRight : toLeft;

            StartCoroutine(SwimAway(DisplayedFish, endRotation));

            FishSpawnLocation.rotation = FishSpawnInitialRotation;
            DisplayedFish = null;
        }

        referenceFish.LoadPrefab(loadedFish => {
            // The prefab may finish loading after this controller is destroyed; Unity's
            // destroyed-object check then skips all setup.
            if (!this) {
                return;
            }

            DisplayedFish = Instantiate(loadedFish);
            DisplayedFishMouth = DisplayedFish.GetComponent<FishSwimBehavior>().Mouth;

            Thrasher = DisplayedFish.GetComponent<FishThrashBehavior>();
            DisplayedFish.GetComponent<FishSwimBehavior>().enabled = false;

            DisplayedFish.transform.SetParent(FishSpawnLocation);
            // The scale always comes from the species' medium-size entry (level Medium, 1),
            // whatever size was caught.
            DisplayedFish.transform.localScale = Vector3.one * referenceFish.ScaleFactor[new FishEntry(referenceFish, new FishSize(FishSize.Level.Medium, 1))];
            DisplayedFish.transform.localPosition = new Vector3(0, 0, comeFromLeft ? -1 : 1);
            DisplayedFish.transform.localRotation = comeFromLeft ? Quaternion.identity : Quaternion.Euler(0, 180, 0);

            // Eases to the spawn point over one second, then reparents the fish, allows the next
            // fish and replays any parked row before clearing it.
            DisplayedFish.AddAction(new MoveAction(DisplayedFish.transform, 1f, FishSpawnLocation.position).EaseOut() + new RunnableAction(() => {
                DisplayedFish.transform.parent = FishSpawnLocation;
                CanShowNextFish = true;
                if (NextRecordToShow != null) {
                    ShowRecord(NextRecordToShow);
                    NextRecordToShow = null;
                }
            }, 0));

            // Local pose was set relative to the spawn point; assigning parent keeps that world
            // pose while the fish travels under the spawn point's parent.
            DisplayedFish.transform.parent = FishSpawnLocation.parent;
        });

        FishNameText.text = referenceFish.Name;

        // With no catch record, only the name is shown and every detail label is blanked.
        if (data != null)
        {
            var lure = TackleBox.Instance.Inventory.Get<Lure>(data.Lure);
            lure.LoadOverrideIcon(LureIconImage);
            LureNameText.text = lure.Name;

            var fishKey = (FishEntry)data.Fish;

            FishWeightText.text = Units.GetWeightString(referenceFish.Weight[fishKey]);
            FishLengthText.text = Units.GetLengthString(referenceFish.Length[fishKey], 1, 0);
            DateCaughtText.text = data.DateCaught.ToLongDateString();
            LocationCaught.text = TackleBox.Instance.LakeLocations.Get(data.Location).Lake.Name;
        }
        else
        {
            LureIconImage.overrideSprite = null;
            LureNameText.text = string.Empty;
            FishWeightText.text = string.Empty;
            FishLengthText.text = string.Empty;
            DateCaughtText.text = string.Empty;
            LocationCaught.text = string.Empty;
        }
    }

    protected override void Update()
    {
        base.Update();

        // The viewport keeps full width and is anchored to the top edge. At 1920x1080 the height
        // is 1.778 / 1.482 ≈ 1.2, so top ≈ -0.2. At 4:3 the height is ≈ 0.9 and top ≈ 0.1.
        Camera.main.aspect = AspectRatio3DArea;

        var screenAspectRatio = (float)Screen.width / (float)Screen.height;
        var height = screenAspectRatio / AspectRatio3DArea;
        var top = 1.0f - height;

        Camera.main.rect = new Rect(0, top, 1, height);

        if (DisplayedFish)
        {
            ThrashTimer -= Time.deltaTime;
            // On the frame the timer runs out, thrashing flips and the mouth weight is left
            // unchanged.
            if (ThrashTimer < 0)
            {
                Thrasher.enabled = !Thrasher.enabled;
                ThrashTimer = ThrashToggleTime;
            }
            else
            {
                if (!Thrasher.enabled)
                {
                    // When not thrashing, the weight chases a target that swings between 25 and
                    // 100 at 100 per second. While thrashing, it opens fully to 100 at 250 per
                    // second.
                    MouthWeight = Mathf.MoveTowards(MouthWeight, 100 * (.25f + Mathf.PingPong(Time.time, 0.75f)), Time.deltaTime * 100);
                }
                else
                {
                    MouthWeight = Mathf.MoveTowards(MouthWeight, 100, Time.deltaTime * 250);
                }

                DisplayedFishMouth.SetBlendShapeWeight(0, MouthWeight);
            }
        }
    }
    
    /// <summary>
    /// The 3D content is hidden or shown together with this object.
    /// </summary>
    public override void SetSceneContentVisible(bool visible)
    {
        Content3D.SetActive(visible);
        gameObject.SetActive(visible);
    }

    public override bool OverlayShouldClearContext
    {
        get { return false; }
    }

    private void ClearTextLabels()
    {
        FishNameText.text = string.Empty;
        LureNameText.text = string.Empty;
        FishWeightText.text = string.Empty;
        FishLengthText.text = string.Empty;
        DateCaughtText.text = string.Empty;
        LocationCaught.text = string.Empty;
        LureIconImage.overrideSprite = null;
    }

    public override MusicSituation MusicSituation
    {
        get
        {
            return MusicSituation.Previous;
        }
    }
}
