/*
 * Keeps the last caught fish for sharing. SetFish tags the Everyplay recording with catch, gear
 * and location metadata when recording is supported. The two buttons either share a Facebook link
 * describing the fish or replay the last recording.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Facebook.MiniJSON;

public class ShareController: MonoBehaviour
{
	private FishEntry caughtFish;
	
	public Button FacebookButton;
	public Button EveryplayButton;
	
	void Start()
	{
		// The Everyplay button is enabled only while RecordingController's flag allows it.
		EveryplayButton.interactable = !RecordingController.EveryplayDisabled;
	}
	
	public void SetFish(Game game, FishEntry fish, string legendaryName)
	{	
		caughtFish = fish;

		if(Everyplay.IsRecordingSupported()) 
        {
            Everyplay.SetMetadata("Fish", fish.Size.FishLevel.ToString() + " " + fish.ReferenceFish.Name);
			
			// Legendary fish report size 5; all others report FishLevel + 1, so level 0 becomes 1.
			if(fish.IsLegendary)
				Everyplay.SetMetadata("Size", 5);
			else
				Everyplay.SetMetadata("Size", (int)fish.Size.FishLevel + 1);
			
			Everyplay.SetMetadata("Weight", fish.ReferenceFish.Weight[fish]);
			Everyplay.SetMetadata("Length", fish.ReferenceFish.Length[fish]);
			Everyplay.SetMetadata("Lure", game.Player.FinalLure.Name);
			Everyplay.SetMetadata("Rod", game.Player.SelectedRod.Name);
			Everyplay.SetMetadata("Reel", game.Player.SelectedReel.Name);
			Everyplay.SetMetadata("Line", game.Player.SelectedLine.Name);
			
			Everyplay.SetMetadata("Lake", game.Lake.Name);
			Everyplay.SetMetadata("Duration", (int)game.CastTimeElapsed);
			Everyplay.SetMetadata("Location", game.Location.Name);
			Everyplay.SetMetadata("Legendary", fish.IsLegendary);
		}
	}

	public void PressedShareFacebook()
	{
		Uri linkUri = new Uri( "http://www.studio.example/redir/sharefb.html");
		string linkName = "Aldedex Daily Catch";
		// Needs SetFish to have run first to set caughtFish.
		string linkDescription = "I just caught " + caughtFish.ToString();
		Uri pictureUri = new Uri("http://www.studio.example/images/banner.jpg");
        FB.ShareLink(linkUri, linkName, linkDescription, pictureUri, null);
	}
	
	public void PressedShareEveryplay()
	{
		if(Everyplay.IsRecordingSupported())
			Everyplay.PlayLastRecording();
		else
			MessageQueue.GameMessages.QueueAlert("Unfortunately, Everyplay is not supported on this device.");
	}
}
