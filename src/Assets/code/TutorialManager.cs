/*
 * Records in saved preferences which tutorials the player has seen and turns gameplay events
 * passed to Step into tutorial actions. There are two kinds of tutorial. Prefab tutorials are
 * loaded by name, moved along with animator triggers and closed by FinishTutorial. Dialog
 * sequences are built from IDialogTutorialStep objects shown one after another, where each step's
 * completion callback decides how far to jump ahead. ActiveTutorial holds whatever tutorial object
 * is on screen, and while it is set no other tutorial can start. Begin and end notifications go
 * out through NotificationCenter, and StartGame must have supplied the current game before steps
 * that read the player's selected gear.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Rebar.Util;

using UnityEngine;
using UnityEngine.Analytics;
using Rebar.Saving;
using Rebar.Config;
using UnityEngine.EventSystems;

/// <summary>
/// One instance holds the tutorial state for one save, so every flag it reads or writes goes
/// through the SaveGame it was built with.
/// </summary>
public class TutorialManager
{
    /// <summary>
    /// Supplies the seen-tutorial bit set (PreferencesData.ShownTutorials), the Schedule flags that
    /// trigger the rescue prompts, and the Inventory counts used by CanStartTutorial.
    /// </summary>
    private SaveGame SaveGame;

    public const string TutorialBeganNotification = "TutorialBegan";
    public const string TutorialEndedNotification = "TutorialEnded";
    /// <summary>
    /// Key in the notification userInfo dictionary whose value is the Tutorial enum member that
    /// began or ended.
    /// </summary>
    public const string TutorialKey = "tutorial";

    public TutorialManager(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }

    /// <summary>
    /// Stays null until StartGame is called. The LoadoutDisplayed and StartCastPhase steps and the
    /// NeedLure/NeedLine check dereference CurrentGame.Player, so those paths expect a game to be
    /// running.
    /// </summary>
    private Game CurrentGame;
    public void StartGame(Game currentGame)
    {
        CurrentGame = currentGame;
    }
    /// <summary>
    /// Clears the game only when it is the one currently held, so ending an older game after a
    /// newer one has started leaves the newer game in place.
    /// </summary>
    public void EndGame(Game game)
    {
        if (CurrentGame == game)
        {
            CurrentGame = null;
        }
    }

    public bool HasSeenTutorial(Tutorial tutorial)
    {
        // The enum value is used directly as the bit index, so reordering Tutorial members would
        // shift which saved bits they read.
        return SaveGame.PreferencesData.ShownTutorials.IsBitSet((int)tutorial);
    }

    /// <returns>If the tutorial's state was actually updated</returns>
    public bool SetHasSeenTutorial(Tutorial tutorial, bool seen = true)
    {
        // Returns false without writing when the flag already matches. For example, marking an
        // already seen tutorial as seen changes nothing. Passing seen = false clears the bit,
        // which is how HideForeverDialogTutorialStep keeps a repeatable prompt eligible.
        if (HasSeenTutorial(tutorial) == seen)
        {
            return false;
        }

        SaveGame.PreferencesData.ShownTutorials.SetBit((int)tutorial, seen);
        return true;
    }

    /// <summary>
    /// The lake tutorial counts as finished once the Fishing flag is set, and only the
    /// ChallengeCompleted step sets it.
    /// </summary>
    public bool TutorialLakeFinished()
    {
        return HasSeenTutorial(Tutorial.Fishing);
    }

    /// <summary>
    /// Maps one UI or gameplay event to tutorial work. The context argument is read only by
    /// LoadoutDisplayed, which expects a LakeController, and by ShopDisplayed, which expects the
    /// purchased StoreItem or null.
    /// </summary>
    public void Step(TutorialStep step, object context = null)
    {
        switch (step)
        {
			case TutorialStep.ChallengeCompleted : {
				// first challenge complete lets you know fishing matters
				SetHasSeenTutorial(Tutorial.Fishing);
			}
			break;
            // The claim-dialog flow has four stages. RewardReadyToClaim loads the prefab. The next
            // three steps fire animator triggers only while that prefab is the active tutorial.
            // EndClaimTutorial destroys it and marks it seen.
            case TutorialStep.RewardReadyToClaim:
                {
					BeginTutorial(Tutorial.ClaimDialog, "tutorial_claimdialog");
                }
                break;
            case TutorialStep.ClaimDialogDisplayed:
                {
                    AdvanceTutorial("tutorial_claimdialog", "Step1Complete");
                }
                break;
            case TutorialStep.RewardClaimed:
                {
                    AdvanceTutorial("tutorial_claimdialog", "Step2Complete");
                }
                break;
            case TutorialStep.ClaimDialogDismissed:
                {
                    AdvanceTutorial("tutorial_claimdialog", "Step3Complete");
                }
                break;
            case TutorialStep.EndClaimTutorial:
                {
                    FinishTutorial(Tutorial.ClaimDialog, "tutorial_claimdialog");
                    break;
                }
            case TutorialStep.TournamentListDisplayed:
                {
                    // A one-shot message. Because it is not repeatable, it is marked seen after
                    // the player presses OK, and the check in CanStartTutorial stops it from
                    // appearing again.
                    ShowTutorialMessage(Tutorial.TournamentList, "tutorial_tournamentlist", "Win big in live tournaments! Big reputation and currency awards can be won in tournaments.", "Tournaments");
                    break;
                }
            case TutorialStep.TournamentPosterDisplayed:
                {
                    ShowTutorialMessage(Tutorial.TournamentPoster, "tutorial_tournamentposter", "Tournaments have different costs, prizes, lengths, reputation minimums, and winning conditions. There will almost always be a tournament to join.", "Tournaments");
                    break;
                }
            case TutorialStep.LoadoutDisplayed:
                {
                    // Each of these begins only if its tutorial is unseen, no tutorial is active
                    // and the player holds none of the selected lure or line.
                    BeginTutorial(Tutorial.NeedLure, "tutorial_needlure");
                    BeginTutorial(Tutorial.NeedLine, "tutorial_needline");

					// this seems weird... but basically if someone has a short rod and their hotspot is not in range
					// we want to tell them they are using a rod that might be difficult for them to use
					if (ActiveTutorial == null && !HasSeenTutorial(Tutorial.ShortRod) || (CurrentGame as SoloGame) != null && !HasSeenTutorial(Tutorial.RescueHotspot))
					{
						LakeController lake = context as LakeController;
						if (lake == null)
						{
							// Without a lake in the context, no distance can be measured, so
							// neither prompt is considered.
							break;
						}
						
						var activeHotspot = lake.LakeCastArea.ActiveHotspot;
						// Measures the distance to the near edge of the hotspot: centre distance
						// minus radius. For example, a hotspot at 40 with radius 5 gives 35, which
						// a rod with MaxDistance 30 cannot reach.
						var hotspotDistance = lake.LakeCastArea.CastAreas[activeHotspot].Distance - lake.LakeCastArea.GetHotSpotRadius(activeHotspot);
						var rodCastDistance = CurrentGame.Player.SelectedRod.MaxDistance;
						var canCastNearest = rodCastDistance >= hotspotDistance;

						if (!canCastNearest && SaveGame.Schedule.UserProbablyForgotTheyHaveAShortRod)
						{
							// The steps are passed as a generator so the array is built only once
							// CanStartTutorial passes. If the player picks OK, the invisible step
							// opens the shop on the default rod. Its advance of int.MaxValue then
							// makes the next index wrap negative, which ends the sequence.
							ShowTutorialMessageSequence(Tutorial.ShortRod, "tutorial_rescue_short_rod", true, () => new IDialogTutorialStep[] {
							new HideForeverDialogTutorialStep(
								new ConditionalDialogTutorialStep("The hotspot on this lake is currently beyond your casting range. Upgrade your rod to cast farther.", string.Empty, "OK", "Later"),
								Tutorial.ShortRod,
								this
							),
							new InvisibleActionTutorialStep(() => DisplayShop(AldedexInventoryItems.GetDefaultRod(TackleBox.Instance.Inventory).GetStoreItem(SaveGame)), int.MaxValue)
							});
						}
						else if (canCastNearest && CurrentGame as SoloGame != null && SaveGame.Schedule.HotspotNotHitRecently)
						{
							// Offered only in solo games, and only when the rod can reach the
							// hotspot, so a player is never offered hotspot help for a hotspot
							// they cannot cast to.
							ShowTutorialMessageSequence(Tutorial.RescueHotspot, "tutorial_rescue_hotspot", true, () => new IDialogTutorialStep[] {
							new HideForeverDialogTutorialStep(
								new ConditionalDialogTutorialStep("You aren't hitting hotspots. Do you want help with casting?", string.Empty, "Yes", "No"),
								Tutorial.RescueHotspot,
								this
							),
							new InvisibleActionTutorialStep(() => lake.StartHotspotTutorial())
							});
						}
					}
                }
                break;
            case TutorialStep.LuresDisplayed:
                {
                    FinishTutorial(Tutorial.NeedLure, "tutorial_needlure");
                    BeginTutorial(Tutorial.ShopLures, "tutorial_shoplures");
                    break;
                }
            case TutorialStep.LinesDisplayed:
                {
                    FinishTutorial(Tutorial.NeedLine, "tutorial_needline");
                    ShowTutorialMessage(Tutorial.ShopLine, "tutorial_shopline", "Line strength represents the size of fish that you can catch. You don't want a huge fish to escape with your lure and some line!", string.Empty);
                    break;
                }
            case TutorialStep.OpenLureFilter:
                {
                    AdvanceTutorial("tutorial_shoplures", "Step2Complete");
                    break;
                }
            case TutorialStep.ChooseLureFilter:
                {
                    AdvanceTutorial("tutorial_shoplures", "Step3Complete");
                    break;
                }
            case TutorialStep.FinishLureTutorial:
                {
                    FinishTutorial(Tutorial.ShopLures, "tutorial_shoplures");
                    break;
                }
			case TutorialStep.ReeledIn:
				{
					ShowTutorialMessage(Tutorial.ReeledIn, "tutorial_reeledin", "You reeled in your lure without catching a fish.", "Reeled In");
					break;
				}
            case TutorialStep.LiveWellViewed:
                {
                    ShowTutorialMessage(Tutorial.LiveWell, "tutorial_livewell", "See your top fish.", "Fish Records");
                    break;
                }
            case TutorialStep.ShopDisplayed:
                {
                    // When the shop was just opened by a tutorial's own action, its ShopDisplayed
                    // event is ignored so a second tutorial does not stack on top.
                    if (JustDisplayedShopThroughTutorial)
                    {
                        break;
                    }

                    // A null context means the shop was opened rather than a purchase made, so
                    // only then is the general shop introduction offered.
                    StoreItem itemPurchased = context as StoreItem;
                    if (itemPurchased == null)
                    {
						ShowTutorialMessage(Tutorial.ProShop, "tutorial_proshop", "The shop is where you get all the latest gear (lures, lines, rods and reels, and funds) needed to become a Pro Angler!", string.Empty);
                    }
                    
                    // don't show these messages if you also just bought some money
                    if (itemPurchased == null || !itemPurchased.HasTag("currency"))
                    {
                        // Both rescue checks below can pass, but the second sequence cannot start
                        // while the first one's dialog is still the active tutorial.
                        if (SaveGame.Schedule.ShouldHavePurchasedLureByNowButHasNot)
                        {
                            ShowTutorialMessageSequence(Tutorial.RescueBuyLure, "tutorial_rescue_buy_lure", true, () => new IDialogTutorialStep[] {
							new HideForeverDialogTutorialStep(
								new ConditionalDialogTutorialStep("As you level up, new lures become available for you to use. Different lures attract different fish. Try a new one today!", string.Empty, "OK", "Later"),
								Tutorial.RescueBuyLure,
								this
							),
							new InvisibleActionTutorialStep(() => DisplayShop(AldedexInventoryItems.GetDefaultLure(TackleBox.Instance.Inventory).GetStoreItem(SaveGame)))
                            });
                        }

                        if (SaveGame.Schedule.ShouldHavePurchasedUpgradeByNowButHasNot)
                        {
                            ShowTutorialMessageSequence(Tutorial.RescueUpgradeRodReel, "tutorial_rescue_upgrade", true, () => new IDialogTutorialStep[] {
							new HideForeverDialogTutorialStep(
								new ConditionalDialogTutorialStep("Upgrading rods and reels will improve your angling skills!", string.Empty, "OK", "Later"),
								Tutorial.RescueUpgradeRodReel,
								this
							  ),
							new SimpleDialogTutorialStep("Upgraded rods = Longer cast and better accuracy!", "Rods"),
							new SimpleDialogTutorialStep("Upgraded reels = Enhanced reeling power and line handling!", "Reels"),
							new InvisibleActionTutorialStep(() => DisplayShop(AldedexInventoryItems.GetDefaultRod(TackleBox.Instance.Inventory).GetStoreItem(SaveGame)))
                            });
                        }
                    }
                    
                    break;
                }
            case TutorialStep.FundsDisplayed:
                {
                    ShowTutorialMessage(Tutorial.ExplainFunds, "tutorial_funds", "Get " + CurrencyType.Premium.GetConfiguration().FormatSymbol + " and " + CurrencyType.Basic.GetConfiguration().FormatSymbol + " here. You can get some free, buy some in bulk, or go slow and steady with the Money Tree.", "Funds");
                    break;
                }
            case TutorialStep.RodsDisplayed:
                {
                    // Not repeatable, so the three alerts play in order and the tutorial is marked
                    // seen only after the last OK.
                    ShowTutorialMessageSequence(Tutorial.ExplainRods, "tutorial_rods", false, () => new SimpleDialogTutorialStep[] {
				    new SimpleDialogTutorialStep("Rods and Reels can be upgraded to improve your skills.", string.Empty),
				    new SimpleDialogTutorialStep("Reels are your muscle during the fight for a fish. They impact the speed and strength of your retrieval. Make sure your line is strong enough to take the weight!", "Reels"),
				    new SimpleDialogTutorialStep("Rods impact the distance and accuracy of your cast and help you make perfect casts!", "Rods")});
                    break;
                }
            case TutorialStep.StartCastPhase:
                {
					// The generator reads the selected lure's pattern when the sequence starts, so
					// the listed pattern belongs to the lure chosen at that moment. Yes walks
					// through all eight steps, while No or hide forever ends the sequence after
					// the first dialog.
					if (CurrentGame as SoloGame != null && SaveGame.Schedule.JigNotCompletedRecently)
					{
						ShowTutorialMessageSequence(Tutorial.RescueJigPattern, "tutorial_rescue_jigging", true, () =>
						{
							var pattern = CurrentGame.Player.SelectedLure.Pattern;
                            var patternStrings = new string[pattern.Length];
							for(int i = 0; i < pattern.Length; ++i)
							{
								patternStrings[i] = pattern[i].ToString();
							}
							return new IDialogTutorialStep[]
                            {
						    new HideForeverDialogTutorialStep(
							    new ConditionalDialogTutorialStep(
								    "Need help with lure retrieval strategies?", string.Empty, "Yes", "No"),
							    Tutorial.RescueJigPattern,
							    this
						    ),
						    new SimpleDialogTutorialStep(
							    "First off, make sure that the lure you have will attract fish in this lake location.", "1/8"),
						    new SimpleDialogTutorialStep(
							    "Swipe in patterns of down, left, and right to retrieve. This lure's pattern is:\n" + string.Join(", ", patternStrings), "2/8"),
						    new SimpleDialogTutorialStep(
							    "Each successful move results in a very quick burst of the lure's effectiveness.", "3/8"),
						    new SimpleDialogTutorialStep(
							    "Completing a lure's full pattern will boost the lure's performance significantly for a few seconds.", "4/8"),
						    new SimpleDialogTutorialStep(
							    "Discover each lure's pattern.", "5/8"),
						    new SimpleDialogTutorialStep(
							    "As you discover retrieval patterns they will be permanently displayed next to the lure in the tackle box and on the pause screen.", "6/8"),
						    new SimpleDialogTutorialStep(
							    "To catch a fish, swipe up to set the hook when a fish bites.", "7/8"),
						    new SimpleDialogTutorialStep(
							    "Go get 'em!", "8/8"),
						    };
						});
					}
					break;
                }
            case TutorialStep.GlobeMapDisplayed:
                {
					// Shown as a repeatable message, so it is wrapped for hide forever and can
					// return whenever the schedule flag holds again.
					if (SaveGame.Schedule.HasNotEnteredTournamentRecently)
					{
						ShowTutorialMessage(Tutorial.RescueEnterTournament, "tutorial_rescue_tournaments",
						                    "Win big payouts of " + CurrencyType.Basic.GetConfiguration().FormatSymbol
						                        + ", " + CurrencyType.Premium.GetConfiguration().FormatSymbol
						                        + ", and <color=white>~</color> by doing well in live tournaments.", "Level up faster!", true);
					}
                    break;
                }
        }
        // Reset after every event, so the suppression set by DisplayShop lasts for exactly one
        // following Step call.
        JustDisplayedShopThroughTutorial = false;
    }

    //
    // data driven tutorials (each step is a dialog box)
    //
    private interface IDialogTutorialStep
    {
        /// <summary>
        /// Shows one step and returns the Component of its dialog, or null when nothing is visible.
        /// The step must later call onComplete with a result, which is handed to the next step, and
        /// a count of extra steps to skip.
        /// </summary>
        Component Show(object previousResult, TutorialStepCompletion onComplete);
    }

    /// <summary>
    /// An advance of 0 moves to the next step and n skips n steps. A value that takes the index
    /// past the end, or makes it wrap negative, ends the sequence.
    /// </summary>
    private delegate void TutorialStepCompletion(object result, int advance);

    private class SimpleDialogTutorialStep : IDialogTutorialStep
    {
        private readonly string Message;
        private readonly string Title;

        public SimpleDialogTutorialStep(string message, string title)
        {
            Message = message;
            Title = title;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete)
        {
            // A single-button alert that always completes with advance 0, so the sequence simply
            // continues.
            return Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, "OK", null, null, (_, args) =>
            {
                onComplete(null, 0);
            });
        }
    }
    /// <summary>
    /// Wraps another step, enables its dialog's hide-forever option, and on completion records the
    /// player's choice as the seen flag. Choosing hide forever also ends the sequence.
    /// </summary>
    private class HideForeverDialogTutorialStep : IDialogTutorialStep
    {
        private IDialogTutorialStep WrappedStep;
        private Tutorial ToMarkAsViewed;
        private TutorialManager Owner;

        public HideForeverDialogTutorialStep(IDialogTutorialStep wrappedStep, Tutorial toMarkAsViewed, TutorialManager owner)
        {
            WrappedStep = wrappedStep;
            ToMarkAsViewed = toMarkAsViewed;
            Owner = owner;
        }

        Dialog WrappedDialog;
        public Component Show(object previousResult, TutorialStepCompletion onComplete)
        {
            var shownDialog = WrappedStep.Show(previousResult, (result, advanceBy) =>
            {
                // WrappedDialog is assigned only after the wrapped Show returns, so this callback
                // reads it once the dialog closes. If no Dialog component was found, hide forever
                // counts as false.
                var shouldHideForever = WrappedDialog != null && WrappedDialog.HideForever;
                // Writing false as well as true matters because repeatable sequences never mark
                // themselves seen. This line alone decides whether the prompt can come back.
                Owner.SetHasSeenTutorial(ToMarkAsViewed, shouldHideForever);
                // int.MaxValue makes index + 1 + advance wrap negative in unchecked arithmetic,
                // and the index < 0 test then treats that as the end.
                onComplete(result, shouldHideForever ? int.MaxValue : advanceBy);
            });
            WrappedDialog = shownDialog.gameObject.GetComponent<Dialog>();
            if (WrappedDialog == null)
            {
                Debug.LogWarning("Invalid wrapped tutorial step for hiding " + ToMarkAsViewed + " forever");
            }
            else
            {
                // Only dialogs shown through this wrapper offer the hide-forever option.
                WrappedDialog.HideForeverAvailable = true;
            }
            return shownDialog;
        }
    }
    /// <summary>
    /// Runs code without showing anything and calls onComplete from inside Show. The next step
    /// therefore starts before Show returns, and the null return leaves ActiveTutorial untouched.
    /// </summary>
    private class InvisibleActionTutorialStep : IDialogTutorialStep
    {
        private Action Action;
        private int Advance;

        public InvisibleActionTutorialStep(Action action, int advance = 0)
        {
            Action = action;
            Advance = advance;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete)
        {
            Action();
            onComplete(null, Advance);
            return null;
        }
    }

    private class ConditionalDialogTutorialStep : IDialogTutorialStep
    {
        private readonly string Message;
        private readonly string Title;
        private readonly string OptionA;
        private readonly string OptionB;
        private readonly int AdvanceA;
        private readonly int AdvanceB;

        /// <summary>
        /// Takes how many positions each button moves forward. The default of 1 for A continues to
        /// the next step, and int.MaxValue for B jumps past the end.
        /// </summary>
        public ConditionalDialogTutorialStep(string message, string title, string optionA, string optionB, int advanceA = 1, int advanceB = int.MaxValue)
        {
            Message = message;
            Title = title;
            OptionA = optionA;
            OptionB = optionB;
            // Converts a move count into the callback's extra-skip count. For example, the default
            // advanceB gives int.MaxValue - 1, so from index 0 the next index is int.MaxValue,
            // which is beyond any array and ends the sequence.
            AdvanceA = advanceA - 1;
            AdvanceB = advanceB - 1;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete)
        {
            return Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, OptionA, OptionB, null, (ignored, result) =>
            {
                // Any result other than Yes takes the B path.
                if (result == DialogResult.Yes)
                {
                    onComplete(null, AdvanceA);
                }
                else
                {
                    onComplete(null, AdvanceB);
                }
            });
        }
    }

    /// <summary>
    /// Adapts a queueable message into a sequence step by installing itself as the message's queue,
    /// so the message's dismissal reports back as step completion with userInfo as the result.
    /// </summary>
    private class MessageTutorialStep : IDialogTutorialStep, IQueueableMessageDisplayer
    {
        private readonly IQueueableMessage Message;

        private TutorialStepCompletion OnComplete;

        public MessageTutorialStep(IQueueableMessage message)
        {
            Message = message;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete)
        {
            OnComplete = onComplete;
            Message.Queue = this;
            Message.Show();
            // get the dialog that we just created
            var dialogRoot = MessageQueue.DialogRoot.transform;
            // Assumes Message.Show added its dialog as the last child of the dialog root.
            return dialogRoot.GetChild(dialogRoot.childCount - 1);
        }

        public void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null)
        {
            OnComplete(userInfo, 0);
        }
    }

    //
    // writing our own tutorials
    //

    public GameObject ActiveTutorial
    {
        get;
        private set;
    }

    /// <summary>
    /// Matches on name because each started tutorial object is renamed to the tutorial's name,
    /// which is also what AdvanceTutorial and FinishTutorial receive.
    /// </summary>
    private bool IsActiveTutorial(string name)
    {
        return ActiveTutorial != null && ActiveTutorial.name == name;
    }

    /// <summary>
    /// Animator of the loaded prefab tutorial. AdvanceTutorial sets triggers on it and
    /// FinishTutorial clears it, while dialog sequences never touch it.
    /// </summary>
    private Animator ActiveTutorialAnim;
    private bool JustDisplayedShopThroughTutorial = false;

    /// <summary>
    /// -1 means scrolling is not disabled. Checking it stops a second DisableScrolling from
    /// overwriting the saved threshold with 10000.
    /// </summary>
    private int OldDragThreshold = -1;

    private void DisableScrolling()
    {
        if (OldDragThreshold == -1 && EventSystem.current != null)
        {
            OldDragThreshold = EventSystem.current.pixelDragThreshold;
            // A 10000-pixel drag threshold means drags effectively never begin, so scroll views
            // stay put under a prefab tutorial.
            EventSystem.current.pixelDragThreshold = 10000;
        }
    }

    private void EnableScrolling()
    {
        if (OldDragThreshold > -1 && EventSystem.current != null)
        {
            EventSystem.current.pixelDragThreshold = OldDragThreshold;
            OldDragThreshold = -1;
        }
    }

    /// <summary>
    /// The checks run in order: already seen, then another tutorial active, then any per-tutorial
    /// condition.
    /// </summary>
    private bool CanStartTutorial(Tutorial tutorial)
    {

        if (HasSeenTutorial(tutorial))
        {
            return false;
        }

        if (ActiveTutorial != null)
        {
            return false;
        }

        switch (tutorial)
        {
            case Tutorial.NeedLure:
            case Tutorial.NeedLine:
                {
                    string id = tutorial == Tutorial.NeedLure ?
                        CurrentGame.Player.SelectedLure.ID :
                        CurrentGame.Player.SelectedLine.ID;
                    // The lure and line tutorials start only when the inventory holds zero of the
                    // currently selected item.
                    return SaveGame.Inventory[id] == 0;
                }
            default:
                {
                    return true;
                }
        }
    }

    private void NotifyTutorialBegan(Tutorial tutorial)
    {
        NotificationCenter.DefaultCenter.PostNotification(TutorialBeganNotification, this,
            new Dictionary<string, object>() { { TutorialKey, tutorial } });
    }

    private void NotifyTutorialEnded(Tutorial tutorial)
    {
        NotificationCenter.DefaultCenter.PostNotification(TutorialEndedNotification, this,
            new Dictionary<string, object>() { { TutorialKey, tutorial } });
    }

    private void ShowTutorialMessage(Tutorial tutorial, string name, string message, string title, bool repeatable = false)
    {
        if (!CanStartTutorial(tutorial))
        {
            return;
        }

        IDialogTutorialStep step = new SimpleDialogTutorialStep(message, title);
        if (repeatable)
        {
            step = new HideForeverDialogTutorialStep(step, tutorial, this);
        }
        // A single-step sequence starting at index 0 with no prior result.
        ShowTutorialMessageSequence(tutorial, name, new IDialogTutorialStep[] { step }, 0, null, repeatable);
    }
    private void ShowTutorialMessageSequence(Tutorial tutorial, string name, bool repeatable, Func<IDialogTutorialStep[]> messageGenerator)
    {
        if (!CanStartTutorial(tutorial))
        {
            return;
        }
        // The generator runs only after the start check passes.
        ShowTutorialMessageSequence(tutorial, name, messageGenerator(), 0, null, repeatable);
    }

    /// <summary>
    /// Each step's completion calls this again with index + 1 + advanceBy. For example, three
    /// alerts with advance 0 go 0, 1, 2, 3, and 3 ends the sequence. On ending, only non-repeatable
    /// tutorials are marked seen, and the ended notification is posted either way.
    /// </summary>
    private void ShowTutorialMessageSequence(Tutorial tutorial, string name, IDialogTutorialStep[] messages, int index, object previousResult, bool repeatable)
    {
        if (index < 0 || index >= messages.Length)
        {
            if (!repeatable)
            {
                SetHasSeenTutorial(tutorial);
            }
            NotifyTutorialEnded(tutorial);
            return;
        }

        // The began notification is posted once per sequence. This overload does not itself check
        // CanStartTutorial, so its callers do.
        if (index == 0)
        {
            NotifyTutorialBegan(tutorial);
        }

        var shownDialog = messages[index].Show(previousResult, (result, advanceBy) =>
        {
            // Clears ActiveTutorial only if it still belongs to this sequence, before the next
            // step possibly sets it again.
            if (ActiveTutorial != null && ActiveTutorial.name == name)
            {
                ActiveTutorial = null;
            }
            ShowTutorialMessageSequence(tutorial, name, messages, index + 1 + advanceBy, result, repeatable);
        });
        // Unity's bool conversion is false for null or destroyed objects, so invisible steps leave
        // ActiveTutorial as it was.
        if (shownDialog)
        {
            ActiveTutorial = shownDialog.gameObject;
            ActiveTutorial.name = name;
        }
    }

    /// <summary>
    /// Scrolling is disabled and the began notification posted before the prefab arrives, but
    /// ActiveTutorial is assigned only inside the load callback.
    /// </summary>
    private void BeginTutorial(Tutorial tutorial, string name)
    {
        if (!CanStartTutorial(tutorial))
        {
            return;
        }

        DisableScrolling();

        NotifyTutorialBegan(tutorial);

        PrefabLoader.Load(name, (loadedObject) =>
        {
            var instance = GameObject.Instantiate(loadedObject);

            Overlay.ActiveOverlay.SetupForOverlayCamera(instance.GetComponent<Canvas>());
            instance.name = name;
            ActiveTutorial = instance;
            ActiveTutorialAnim = instance.GetComponent<Animator>();

            if (ActiveTutorialAnim)
            {
                // set up with the tutorial manager
                foreach (var behaviour in ActiveTutorialAnim.GetBehaviours<CustomTutorialInterface>())
                {
                    behaviour.Initialize(this);
                }
            }
        });
    }

    private void AdvanceTutorial(string name, string trigger)
    {
        if (IsActiveTutorial(name))
        {
            // Trigger names must match parameters on the prefab's animator. Calls made while a
            // different tutorial or none is active are ignored.
            ActiveTutorialAnim.SetTrigger(trigger);
        }
    }

    /// <summary>
    /// Does nothing unless the named prefab is active, so finishing a tutorial that never started
    /// neither marks it seen nor restores scrolling.
    /// </summary>
    private void FinishTutorial(Tutorial tutorial, string name)
    {
        if (IsActiveTutorial(name))
        {
            EnableScrolling();

            SetHasSeenTutorial(tutorial);

            if (ActiveTutorial)
            {
                GameObject.Destroy(ActiveTutorial);
                ActiveTutorial = null;
            }

            ActiveTutorialAnim = null;

            // check specific cases for post-processing
            switch (tutorial)
            {
                case Tutorial.ClaimDialog:
                    {
                        // Once the claim tutorial closes, the level-up and sign-in dialogs that
                        // may have been held back are given their chance to appear.
                        LevelUpDialog.DisplayIfNecessary(SaveGame);
                        FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.OnStart, MessageQueue.GameMessages);
                        break;
                    }
                default:
                    {
                        // do nothing
                        break;
                    }
            }
            NotifyTutorialEnded(tutorial);
        }
    }
    
    private void DisplayShop(StoreItem itemToDisplay)
    {
        // Consumed by the next Step call, which skips its ShopDisplayed handling.
        JustDisplayedShopThroughTutorial = true;
        Overlay.ActiveOverlay.DisplayShop("remindertutorial", itemToDisplay);
    }
}
