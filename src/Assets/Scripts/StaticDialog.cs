/*
 * A Dialog that records its GameObject in a static property on Start. It can close only once
 * DialogFinished is set or no queue has a current message.
 */
using UnityEngine;

public class StaticDialog : Dialog
{
    public static GameObject ActiveStaticDialog { get; set; }
    protected bool DialogFinished { get; set; }

	protected override void Start ()
	{
		base.Start ();
		ActiveStaticDialog = gameObject;
	}
	
	protected override bool CanClose {
		get { return DialogFinished || MessageQueue.ActiveQueue == null;	}
	}
}
