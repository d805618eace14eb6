/*
 * Shows a lure's swipe pattern as a row of arrow images under Arrows. Existing children are
 * reused, the first is cloned for any extra steps, and leftovers are hidden. Steps beyond the
 * number discovered in the save show the unknown sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class LurePatternDisplayer: MonoBehaviour
{
	public GameObject Arrows;
	public Sprite ArrowSprite;
	public Sprite UnknownSprite;
	
	public void SetLure(SaveGame saveGame, Lure lure)
	{
		// Inactive images are included so hidden ones are reused; cloning needs at least one
		// image.
		Image[] images = Arrows.GetComponentsInChildren<Image>(true);
		
		int imageCount = lure.Pattern.Length;
		int patternSteps = saveGame.GameData.Equipment.GetLureStepsDiscovered(lure.ID);
		
		int i;
		for(i = 0; i < imageCount; i++)
		{
			Image subImage;
			if(i < images.Length)
				subImage = images[i];
			else
			{
				subImage = Object.Instantiate(images[0]);
				subImage.transform.SetParent(Arrows.transform, false);
			}
			subImage.gameObject.SetActive(true);
			
			if(i < patternSteps)
			{
				subImage.sprite = ArrowSprite;
				int angle = 0;
				// Angles turn counter-clockwise from the sprite's unrotated direction, which the
				// Left case treats as pointing left.
				switch(lure.Pattern[i])
				{
				case LureSwipeDirection.Left:
					angle = 0;
					break;
				case LureSwipeDirection.Down:
					angle = 90;
					break;
				case LureSwipeDirection.Right:
					angle = 180;
					break;
				case LureSwipeDirection.Up:
					angle = 270;
					break;
				}
				
				subImage.transform.rotation = Quaternion.Euler(0f, 0f, angle);
			}
			else
			{
				subImage.sprite = UnknownSprite;
				subImage.transform.rotation = Quaternion.identity;
			}
		}
		
		// Continues from imageCount and hides every image the pattern doesn't use.
		for(; i < images.Length; i++)
			images[i].gameObject.SetActive(false);
	}
}
