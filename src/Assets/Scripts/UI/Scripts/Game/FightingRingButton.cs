using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FightingRingButton: Selectable
{
	bool Touched;
	public bool Touching
	{
		get { return isActiveAndEnabled && Touched; }
	}
	
	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Touched = false;
	}
	
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Touched = true;
	}
	
	// Included so clicking outside the control stops us from touching things we shouldn't
	void Update()
	{
		if(Touched && !Input.GetMouseButton(0))
			Touched = false;
	}
}
