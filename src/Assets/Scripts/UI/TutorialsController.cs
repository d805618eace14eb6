/*
 * Fans lake tutorial events out to every active AbstractTutorialsDisplayer below this object,
 * looking them up afresh each time. On a phase change each displayer hides its hints, records the
 * phase, then reacts; fighting positions pass through the displayers in turn, each receiving the
 * previous one's result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialsController : MonoBehaviour
{
	public abstract class AbstractTutorialsDisplayer : MonoBehaviour
	{
		private List<GameObject> Showing = new List<GameObject>();

		public GenericPhase CurrentPhase { get; set; }

		public virtual void SwitchedToPhase(GenericPhase phase)
		{
		}

		public virtual Vector3 SetFightingPosition(Vector3 deltaPos)
		{
			return deltaPos;
		}

		public virtual void Jigged()
		{
		}

		public void HideAll()
		{
			// Iterates a copy because Hide removes entries from Showing.
			foreach (GameObject shown in Showing.ToArray())
			{
				Hide(shown, 0f);
			}
		}

		protected void Display(GameObject tutorial, float fadeTime, float hideAfter)
		{
			// Null or destroyed objects, and ones already showing, are ignored.
			if (!tutorial || Showing.Contains(tutorial))
			{
				return;
			}
			Showing.Add(tutorial);
			tutorial.SetActive(true);
			if (hideAfter > 0f)
			{
				// With fadeTime 0.25 and hideAfter 2 the hint is hidden 2.25 seconds later; if
				// this displayer's GameObject is deactivated or destroyed first, the coroutine
				// stops and the hide never runs.
				StartCoroutine(HideLater(tutorial, fadeTime + hideAfter, fadeTime));
			}
		}

		protected void Hide(GameObject tutorial, float fadeTime)
		{
			// Only tracked objects are deactivated, so hiding something this displayer never
			// showed does nothing.
			if (tutorial && Showing.Remove(tutorial))
			{
				tutorial.SetActive(false);
			}
		}

		protected bool AnyShowing()
		{
			return Showing.Count > 0;
		}

		private IEnumerator HideLater(GameObject tutorial, float delay, float fadeTime)
		{
			yield return new WaitForSeconds(delay);
			Hide(tutorial, fadeTime);
		}
	}

	public LakeController Lake;
	public bool CanCast = true;
	public bool CanDart = true;

	private AbstractTutorialsDisplayer[] Displayers
	{
		// GetComponentsInChildren skips inactive objects by default, so inactive displayers
		// receive no events.
		get { return GetComponentsInChildren<AbstractTutorialsDisplayer>(); }
	}

	public void SwitchedToPhase(GenericPhase phase)
	{
		foreach (AbstractTutorialsDisplayer displayer in Displayers)
		{
			displayer.HideAll();
			displayer.CurrentPhase = phase;
			displayer.SwitchedToPhase(phase);
		}
	}

	public Vector3 SetFightingPosition(Vector3 deltaPos)
	{
		foreach (AbstractTutorialsDisplayer displayer in Displayers)
		{
			deltaPos = displayer.SetFightingPosition(deltaPos);
		}
		return deltaPos;
	}

	public void Jigged()
	{
		foreach (AbstractTutorialsDisplayer displayer in Displayers)
		{
			displayer.Jigged();
		}
	}
}
