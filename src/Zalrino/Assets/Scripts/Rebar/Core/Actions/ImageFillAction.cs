/*
 * Animates an Image's fillAmount along one curve of control points, the same way FadeAction
 * handles opacity. Constructors set the curve's ends from arguments or as placeholders.
 * PrepareForFirstUpdate fills a flagged placeholder with the fill the image has when the action
 * starts, and Update writes each evaluated value to fillAmount.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
	/// <summary>
	/// Will animate the fill of an image
	/// </summary>
	public class ImageFillAction : BezierAction
	{
		private bool resetFirstPoint;
		private bool resetLastPoint;
		
		private Image image;
		
		public ImageFillAction(Image theImage, float duration, float startFill, float endFill) : base(duration, new float[][] {new float[] {startFill, endFill}})
		{
			image = theImage;
			resetFirstPoint = false;
		}

		//Resets the first fill to just the current fill.
		public ImageFillAction(Image theImage, float duration, float endFill) : base(duration, new float[][] {new float[] {0, endFill}})
		{
			image = theImage;
			resetFirstPoint = true;
		}

		//Decides which fill to reset to the current fill based on the boolean passed in.
		public ImageFillAction(Image theImage, float duration, float fill, bool startFillGiven) : base(duration, new float[][] {new float[2]})
		{
			image = theImage;
			// The given fill goes to the start when startFillGiven is true and to the end
			// otherwise; the other end is read from the image at the first update.
			ControlPoints[0][startFillGiven ? 0 : 1] = fill;
			resetFirstPoint = !startFillGiven;
			resetLastPoint = startFillGiven;
		}

		public ImageFillAction(Image theImage) : this(theImage, 0)
		{
			image = theImage;
			// Captures the fill now, at construction, so this zero-duration action later sets that
			// same value back.
			ControlPoints[0][0] = image.fillAmount;
		}

		public ImageFillAction(Image theImage, float fill) : base(0, new float[][] {new float[] {fill}})
		{
			image = theImage;
			resetFirstPoint = false;
		}

		public ImageFillAction(Image theImage, float duration, float[] controlPoints, bool shouldResetFirstPoint) : base(duration, new float[][] {controlPoints})
		{
			// Only negative values at the two ends are rejected.
			if (controlPoints[0] < 0 || controlPoints[controlPoints.Length - 1] < 0)
			{
				throw new ArgumentException("Fill Actions must always start and end at a fill above 0.");
			}
			image = theImage;
			resetFirstPoint = shouldResetFirstPoint;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (resetFirstPoint)
			{
				ControlPoints[0][0] = image.fillAmount;
			}
			if (resetLastPoint)
			{
				ControlPoints[0][ControlPoints[0].Length - 1] = image.fillAmount;
			}
		}

		protected override void Update(float[] values)
		{
			image.fillAmount = values[0];
		}
	}
}
