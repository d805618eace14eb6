/*
 * Defines the ordered user funnel and maps game moments onto its steps. Initialize must run first.
 * It registers, in order, the loading screen, each fishing tutorial step, the claim-dialog
 * tutorial, character creation and tutorial completion with UserFunnelLogger, and subscribes to
 * TutorialEnded notifications. The other methods then activate those named steps.
 */
using System.Collections.Generic;
using Rebar.Analytics;
using Rebar.Util;

public static class UserFunnel
{
	private const string LoadingScreenShownEvent = "Loading Screen Shown";
	private const string CreateCharacterEvent = "CreateYourCharacter";
	
	public enum FishingTutorialStep
	{
		Challenge = -1,
		DragAimingSpot,
		FlickUpToCast,
		SwipeDownToRetrieve,
		SwipeUpToHook,
		HoldToReel,
		PullDownToReelFaster,
		MoveToCirclesForReelingBoosts,
		NiceCatch,
	}
	
	private static EventParameters TutorialFinishedParameters;
	
	private static List<Tutorial> LoggedTutorials = new List<Tutorial> {
		Tutorial.ClaimDialog,
	};
	
	public static void Initialize()
	{
		var order = new UserFunnelLogger.UserFunnelOrder();
		order.Add(LoadingScreenShownEvent);
		// Step names come from the enum itself, so the names ActivateFishingTutorial sends via
		// ToString match the registered ones.
		foreach (var name in EnumUtil.GetNames(typeof(FishingTutorialStep), true))
		{
			order.AddTutorial(name);
		}
		
		order.AddTutorial(Tutorial.ClaimDialog.ToString());
		
		order.AddTutorial(CreateCharacterEvent);
		
		// Kept in a field so TutorialFinished can set usedFacebook on it before activating the
		// step.
		TutorialFinishedParameters = new EventParameters(AnalyticsTarget.UnityFacebook, "fb_mobile_tutorial_completion");
		order.Add("fb_mobile_tutorial_completion", TutorialFinishedParameters);
		
		UserFunnelLogger.SetUserFunnelOrder(order);

		NotificationCenter.DefaultCenter.AddObserver(TutorialEnded, "TutorialEnded", null, false);
	}

	private static void TutorialEnded(Notification note)
	{
		var tutorial = (Tutorial)note.UserInfo["tutorial"];
		// Only tutorials listed in LoggedTutorials advance the funnel (here only ClaimDialog), and
		// other ended tutorials are ignored.
		if (LoggedTutorials.Contains(tutorial))
		{
			UserFunnelLogger.ActivateFunnelEvent(tutorial.ToString());
		}
	}

	public static void LoadingScreenShown()
	{
		UserFunnelLogger.ActivateFunnelEvent(LoadingScreenShownEvent);
	}
	
	public static void ActivateFishingTutorial(FishingTutorialStep step)
	{
		UserFunnelLogger.ActivateFunnelEvent(step.ToString());
	}

	public static void CreateCharacter()
	{
		UserFunnelLogger.ActivateFunnelEvent(CreateCharacterEvent);
	}
	
	public static void TutorialFinished(bool loggedInToFacebook)
	{
		// Relies on Initialize having set TutorialFinishedParameters, and records the flag as 1 or
		// 0.
		TutorialFinishedParameters["usedFacebook"] = loggedInToFacebook ? 1 : 0;
		UserFunnelLogger.ActivateFunnelEvent("fb_mobile_tutorial_completion");
	}

	public static void ExitFunnel()
	{
		UserFunnelLogger.ExitFunnel();
	}
}
