/*
 * Drives the lake's persistent HUD: a crossfade into the scene, a welcome bar with lake name and
 * weather, the timer, the pause, cut-line and recast buttons, and a current-fish indicator. Awake
 * hides every optional piece, and other code turns them on through the visibility properties and
 * the SetResetButton methods. Recast and Pause forward to the input object and its paused phase.
 */
using System;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;

public class PersistentStatusController : MonoBehaviour
{
	public LakeController Lake;

	public Graphic Crossfade;

	public GameTimeDisplayer Timer;

	public GameObject CutLineButton;

	public Button RecastButton;
	public Text RecastText;

	public GameObject PauseButton;

	public Text FishWeight;
	public Text FishName;
	public Image FishImage;
	public GameObject CurrentFishIndicator;

	public GameObject WelcomeBar;
	public Text LakeName;
	public Text Weather;
	public Image LakeIcon;

	public Text RecastTimeSubtraction;

	void Awake()
	{
		WelcomeBar.SetActive(false);

		Timer.gameObject.SetActive(false);

		RecastButton.gameObject.SetActive(false);

		PauseButton.SetActive(false);

		CutLineButton.SetActive(false);

		RecastTimeSubtraction.gameObject.SetActive(false);
	}

	public void CrossfadeToScene()
	{
		// The fade runs over 0.25 s in scaled time, and the Invoke with the same delay deactivates
		// the overlay once it is transparent.
		Crossfade.CrossFadeAlpha(0, 0.25f, false);
		Invoke("DisableCrossfade", 0.25f);
	}

	void DisableCrossfade()
	{
		Crossfade.gameObject.SetActive(false);
	}

	public void ShowWelcome()
	{
		WelcomeBar.SetActive(true);
		// Evaluating the animator at zero time applies its starting pose right after activation,
		// before a frame renders.
		WelcomeBar.GetComponent<Animator>().Update(0f);

		LakeIcon.gameObject.SetActive(false);
		Lake.Game.Lake.LoadIcon(LakeIcon, true);

		Lake.HUD.gameObject.SetActive(false);

		LakeName.text = Lake.Game.Location.Name;

		Weather.text = WeatherTypeAdditions.Description(Lake.Game.Weather, UnityEngine.Random.Range(0, int.MaxValue), true);
	}

	public void HideWelcome()
	{
		WelcomeBar.GetComponent<Animator>().SetTrigger("HideWelcome");
		// Deactivation is queued as an action rather than done now, so the hide animation has time
		// to play.
		WelcomeBar.AddAction(new RunnableAction(() => WelcomeBar.SetActive(false), 1f));
	}

	public void SetResetButtonToRecast()
	{
		// SetResetButtonTitle hides the time label, so the label must be turned back on after that
		// call.
		SetResetButtonTitle("Recast");
		if(Lake.Game is TournamentGame)
		{
			var t = (TournamentGame)Lake.Game;
			// For example, 75 s gives min 1 and sec 15, which formats as "(-1:15)". The D formats
			// need integers.
			var seconds = t.RecastDuration();
			var min = seconds / 60;
			var sec = seconds % 60;
			RecastTimeSubtraction.text = string.Format("(-{0:D1}:{1:D2})",min,sec);
			RecastTimeSubtraction.gameObject.SetActive(true);
		}
	}
	public void SetResetButtonToGear()
	{
		SetResetButtonTitle("Gear");
	}

	public void SetResetButtonToNothing()
	{
		SetResetButtonTitle(null);
	}

	public void SetResetButtonTitle(string title)
	{
		RecastTimeSubtraction.gameObject.SetActive(false);
		// A null or empty title hides the button, and so does any title until the tutorial lake is
		// finished.
		if (string.IsNullOrEmpty(title) || !Lake.SaveGame.Tutorials.TutorialLakeFinished())
		{
			RecastButton.gameObject.SetActive(false);
		}
		else
		{
			RecastButton.gameObject.SetActive(true);
			RecastText.text = title;
		}
	}

	public bool CutLineVisible
	{
		get
		{
			return CutLineButton.activeSelf;
		}
		set
		{
			CutLineButton.SetActive(value);
		}
	}

    FishSwimBehavior currentFish;
	public FishSwimBehavior CurrentFish {
		get { return currentFish; }
		set
		{
			currentFish = value;
			if (currentFish == null)
			{
				CurrentFishIndicator.SetActive(false);
			}
			else
			{
				CurrentFishIndicator.SetActive(true);

				FishName.text = currentFish.FishEntry.ReferenceFish.Name;

				// The weight is looked up by this fish's entry on its reference fish.
				FishWeight.text = Units.GetWeightString(currentFish.FishEntry.ReferenceFish.Weight[currentFish.FishEntry]);
				// The weight shows only on test devices, and only when the configuration does not
				// hide fish weights.
				FishWeight.gameObject.SetActive(!GameplayConfigurationConstants.Instance.HideFishWeight && Rebar.Sauron.TestDevice.IsTestDevice());

				currentFish.FishEntry.ReferenceFish.LoadIcon(FishImage);
			}
		}
	}

	public bool TimerVisible
	{
		get
		{
			return Timer.gameObject.activeSelf;
		}
		set
		{
			Timer.gameObject.SetActive(value);
		}
	}

	public bool PauseButtonVisible
	{
		get
		{
			return PauseButton.activeSelf;
		}
		set
		{
			PauseButton.SetActive(value);
		}
	}

	public void Recast()
	{
		Lake.Input.SendMessage("Reset");
	}

	public void Pause()
	{
		Lake.Input.GetComponent<PausedPhase>().Pause();
	}
}
