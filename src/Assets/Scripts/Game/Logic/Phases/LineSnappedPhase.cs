/*
 * Handles a snapped line. For a Monster-level or larger fish with retries left, time stops and a
 * Yes/No message offers a rewarded video. A successful video restores time, counts the retry and
 * returns to FightingPhase. Any other outcome resolves the snap: a sound plays, the fish is told,
 * FishEscaped is scheduled a second later, and the line end moves to a sinking placeholder.
 * MulliganCount resets whenever a new lure is created.
 */
using UnityEngine;
using Rebar.Ui;

// A lap around the exiting phases.
public class LineSnappedPhase : GenericPhase
{
	private FishFightBehavior Fish;
	private GameObject SinkingLineEnd;
	private int MulliganCount = 0;
	
	public void SetFish(FishFightBehavior fish)
	{
		// Store info about the lost fish
		Fish = fish;
		
		int mulligansAvailable;

		if (CanMulliganBeforeSnap(out mulligansAvailable)) {
			StopTime();
			MessageQueue.GameMessages.QueueMessage(
				"That's a monster fish that got away! Watch a video for a second chance! (Number of retries left for this fish: " + mulligansAvailable + ")",
				"Line Snapped!", (MessageQueue.MessageResult result) => {
					switch (result.Result) {
						case DialogResult.Yes:
							// Watch an ad
							new IncentivizedVideoLoader("mulliganCatch", (bool success) => {
								if (success) {
									ResumeTime();
									
									MulliganCount += 1;
									
									SwitchToPhase<FightingPhase>();
								} else {
									ResolveLineSnapped();
								}
							});
							
							break;
						default:
							ResolveLineSnapped();
							break;
					}
				},
				"Yes", "No"
			);
		} else {
			ResolveLineSnapped();
		}
	}
	
	private bool CanMulliganBeforeSnap(out int mulligansAvailable)
	{
		bool mulliganLevel = Fish.FishEntry.Size.FishLevel >= FishSize.Level.Monster;
		
		if (mulliganLevel) {
			// Defaults to 3 allowed. With one retry used, the message shows 2 left, and after
			// three none are offered.
			int mulliganMax = TackleBox.Instance.GetIntValue("MulligansAllowed", null, 3);
			
			mulligansAvailable = mulliganMax - MulliganCount;
			
			return mulligansAvailable > 0;
		} else {
			mulligansAvailable = 0;
			return false;
		}
	}
	
	protected override void LureCreated(LureBehavior lure)
	{
		base.LureCreated(lure);

		MulliganCount = 0;
	}
	
	private void ResolveLineSnapped()
	{
		// The stopped scale is restored first, then forced to 1, so play always resumes at normal
		// speed.
		ResumeTime();
		
		Time.timeScale = 1;
		
		SoundManager.PlaySound(SoundEffect.LineSnap);
		
		// Cleanup
		Fish.LineSnapped();
		// Invoke counts scaled time, which was just set to 1.
		Invoke("CallFishEscaped", 1);
		
		// Go back to the boat
		if (SinkingLineEnd) {
			Destroy(SinkingLineEnd);
		}
		
		SinkingLineEnd = new GameObject("Sinking Line");
		SinkingLineEnd.transform.position = Lake.FishingLine.AttatchedTo.position;
		// The placeholder starts at the current line end and heads one unit down.
		SinkingLineEnd.AddAction(new MoveAction(SinkingLineEnd.transform, 1, SinkingLineEnd.transform.position + Vector3.down*1));
		
		// The line now hangs from the placeholder, so it appears to sink.
		Lake.FishingLine.AttatchedTo = SinkingLineEnd.transform;
	}
	
	private void CallFishEscaped()
	{
		Lake.FishEscaped(Fish.FishEntry);
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		Lake.FishingLine.TensionPercent = 0;
		Lake.Findicator.gameObject.SetActive(false);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		// The placeholder is removed whenever the phase is left.
		if (SinkingLineEnd) {
			Destroy(SinkingLineEnd);
		}
	}
	
	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}
}
