/*
 * Shows a won lure's icon and name in the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class LureWonDialog : Dialog
{
	public Text LureName;

	public Image LureImage;

	public void Initialize(Lure lure)
	{
		lure.LoadIcon(LureImage);
		LureName.text = lure.Name;
	}
}
