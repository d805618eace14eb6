/*
 * Extension shortcut so any Transform can build a TransformAction from a duration and a target.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public static class TransformActionExtensions
	{
		public static TransformAction AnimateTo(this Transform transform, float duration, Transform target)
		{
			return new TransformAction(transform, duration, target);
		}
	}
}
