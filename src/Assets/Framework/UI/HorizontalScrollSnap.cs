using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;

/// <summary>
/// Horizontal scroll snapping
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class HorizontalScrollSnap : UIBehaviour , IEventSystemHandler , IBeginDragHandler , IEndDragHandler
{

    #region INTERFACE METHODS
    
	/// <summary>
	///   <para>Called by a BaseInputModule before a drag is started.</para>
	/// </summary>
	/// <param name="eventData"></param>
	public void OnBeginDrag(PointerEventData eventData)
    {
        // Stops a running snap so the animation does not fight the drag.
        if (this.snapper != null) StopCoroutine(this.snapper);
    }



	/// <summary>
	///   <para>Called by a BaseInputModule when a drag has been found to have been ended.</para>
	/// </summary>
	/// <param name="eventData"></param>
	public void OnEndDrag(PointerEventData eventData)
    {
        // Each drag end starts a fresh snap. The next drag start stops it.
        this.snapper = StartCoroutine(SnapRect());
    }


    #endregion

    #region PRIVATE VARIABLES

    /// <summary>
    /// Scroll rect object. Must be assigned, snapping fails without it.
    /// </summary>
    public ScrollRect scrollRect;

    /// <summary>
    /// Direction along which to perform scroll snapping.
    /// </summary>
    public SnapDirection direction;

    /// <summary>
    /// Animation curve for snapping. 
    /// </summary>
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// Speed of snapping.
    /// </summary>
    public float speed = 1;

    /// <summary>
    /// The minimum speed before a flick will move on to the next page.
    /// </summary>
    public float MinSwipeToNextPageSpeed = 200;

    /// <summary>
    /// Coroutine that's running the snap.
    /// </summary>
    private Coroutine snapper;

    #endregion


    #region PRIVATE METHODS

    /// <summary>
    /// Animates the scroll rect to the nearest page.
    /// </summary>
    private IEnumerator SnapRect()
    {
        if (this.scrollRect == null)
        {
            throw new Exception("Scroll Rect can not be null");
        }

        Rect contentRect = this.scrollRect.content.rect;

        // Determine the number of pages for step size.
        float stepSize = this.direction == SnapDirection.Horizontal
            ? Mathf.RoundToInt(contentRect.width / ((RectTransform)scrollRect.transform).rect.width)
            : Mathf.RoundToInt(contentRect.height / ((RectTransform)scrollRect.transform).rect.height);

        float startNormal, endNormal;
        if (this.direction == SnapDirection.Horizontal)
        {
            startNormal = this.scrollRect.horizontalNormalizedPosition;
        }
        else
        {
            startNormal = this.scrollRect.verticalNormalizedPosition;
        }

        // With one page or fewer there is nothing to snap to. This also keeps delta below from
        // dividing by zero.
        if (stepSize <= 1)
        {
            yield break;
        }

        // Page spacing in normalized position. 3 pages give delta 0.5, with pages at 0, 0.5 and 1.
        float delta = 1 / (stepSize - 1);
        int target = Mathf.RoundToInt(startNormal / delta);

        // Check for speed in fast flicks.
        float flick = this.direction == SnapDirection.Horizontal ? scrollRect.velocity.x : scrollRect.velocity.y;
        // A flick faster than the threshold moves one page past the nearest. Positive velocity
        // lowers the target and negative velocity raises it.
        if (flick > MinSwipeToNextPageSpeed)
        {
            target--;
        }
        else if (flick < -MinSwipeToNextPageSpeed)
        {
            target++;
        }

        // A target past either end cancels the snap and leaves the position as it is.
        if (target >= stepSize || target < 0)
        {
            yield break;
        }

        endNormal = delta * target;
        // Duration in seconds is normalized distance over speed. At speed 1, moving 0.5 takes 0.5
        // s.
        float duration = Mathf.Abs((endNormal - startNormal) / this.speed);

        float timer = 0f;
        // A zero duration makes the step infinite, which Min clamps to 1, so the snap finishes in
        // one frame.
        while (timer < 1)
        {
            // The acceleration curve for moving from current to target.
            timer = Mathf.Min(1, timer + Time.deltaTime / duration);
            // The curve maps progress 0..1 to the fraction of the distance covered. The default
            // curve is linear.
            float value = startNormal + (endNormal - startNormal) * curve.Evaluate(timer);

            if (this.direction == SnapDirection.Horizontal)
            {
                this.scrollRect.horizontalNormalizedPosition = value;
            }
            else
            {
                this.scrollRect.verticalNormalizedPosition = value;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    #endregion
}
