using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// BezierAction specifically designed to change a Unity Transform over time
	/// </summary>
	public class TransformAction : BezierAction
	{
		private Transform transform;
		/// <summary>
		/// When true, the first control point of every row becomes the transform's values at the
		/// first update rather than at construction. The t1-based constructors leave it false so
		/// the curve starts at t1.
		/// </summary>
		private bool updateInitialValuesOnFirstUpdate;

		/// <summary>
		/// Base Transform action when the user already knows the ControlPoints for the new position, scale, and rotation
		/// </summary>
		public TransformAction(Transform transformToChange, float duration, float[][] controlPoints, bool updateFirstPoint)
			: base(duration, controlPoints)
		{
			// controlPoints must follow the ten-row layout used by PrepareForFirstUpdate and
			// Update.
			transform = transformToChange;
			updateInitialValuesOnFirstUpdate = updateFirstPoint;
		}

		/// <summary>
		/// Creates a linear transform that will transition the current transform to the new position, scale, and rotation over the specified duration
		/// </summary>
		public TransformAction(
			Transform transformToChange,
			float duration,
			Vector3 position,
			Vector3 scale,
			Quaternion rotation
		)
			: base(duration, new float[][]{
				new float[]{transformToChange.position.x, position.x},
				new float[]{transformToChange.position.y, position.y},
				new float[]{transformToChange.position.z, position.z},

				new float[]{transformToChange.localScale.x, scale.x},
				new float[]{transformToChange.localScale.y, scale.y},
				new float[]{transformToChange.localScale.z, scale.z},

				new float[]{transformToChange.rotation.x, rotation.x},
				new float[]{transformToChange.rotation.y, rotation.y},
				new float[]{transformToChange.rotation.z, rotation.z},
				new float[]{transformToChange.rotation.w, rotation.w},
			})
		{
			transform = transformToChange;
			updateInitialValuesOnFirstUpdate = true;
		}

		/// <summary>
		/// Creates a linear transform that will transition the current transform to match the given transform's position, scale, and rotation over the specified duration
		/// </summary>
		public TransformAction(
			Transform transformToChange,
			float duration,
			Transform to
		)
			: base(duration, new float[][]{
				new float[]{transformToChange.position.x, to.position.x},
				new float[]{transformToChange.position.y, to.position.y},
				new float[]{transformToChange.position.z, to.position.z},

				new float[]{transformToChange.localScale.x, to.localScale.x},
				new float[]{transformToChange.localScale.y, to.localScale.y},
				new float[]{transformToChange.localScale.z, to.localScale.z},

				new float[]{transformToChange.rotation.x, to.rotation.x},
				new float[]{transformToChange.rotation.y, to.rotation.y},
				new float[]{transformToChange.rotation.z, to.rotation.z},
				new float[]{transformToChange.rotation.w, to.rotation.w},
			})
		{
			transform = transformToChange;
			updateInitialValuesOnFirstUpdate = true;
		}

		/// <summary>
		/// Creates a linear transform that will transition the current transfrom from t1's to t2's position, scale, and rotation over the specified duration
		/// </summary>
		/// <param name="transformToChange">The transform to modify</param>
		/// <param name="duration">The duration in seconds</param>
		/// <param name="t1">The transform representing the starting position, scale, and rotation</param>
		/// <param name="t2">The transorm representing the ending position, scale, and rotation</param>
		public TransformAction(
			Transform transformToChange,
			float duration,
			Transform t1,
			Transform t2
		)
		: base(duration, new float[][]{
				new float[]{t1.position.x, t2.position.x},
				new float[]{t1.position.y, t2.position.y},
				new float[]{t1.position.z, t2.position.z},

				new float[]{t1.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, t2.localScale.z},

				new float[]{t1.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, t2.rotation.w},
		})
		{
			transform = transformToChange;
		}

		/// <summary>
		/// Transitions the given transform from the position, scale, and rotation of t1 through the controls described by c1 to match t2's position, scale, and rotation over the specified duration
		/// </summary>
		/// <param name="transformToChange">The transform to modify</param>
		/// <param name="duration">The duration in seconds</param>
		/// <param name="t1">The transforma representing the starting position, scale, and rotation</param>
		/// <param name="c1">The transform representing the control position, scale, and rotation</param>
		/// <param name="t2">The transorm representing the ending position, scale, and rotation</param>
		public TransformAction(
			Transform transformToChange,
			float duration,
			Transform t1,
			Transform c1,
			Transform t2
		)
			: base(duration, new float[][]{
				new float[]{t1.position.x, c1.position.x, t2.position.x},
				new float[]{t1.position.y, c1.position.y, t2.position.y},
				new float[]{t1.position.z, c1.position.z, t2.position.z},

				new float[]{t1.localScale.x, c1.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, c1.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, c1.localScale.z, t2.localScale.z},

				new float[]{t1.rotation.x, c1.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, c1.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, c1.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, c1.rotation.w, t2.rotation.w},
		})
		{
			transform = transformToChange;
		}
		

		/// <summary>
		/// Transitions the given transform from the position, scale, and rotation of t1 through the controls described by c1 and c2 to match t2's position, scale, and rotation over the specified duration
		/// </summary>
		/// <param name="transformToChange">The transform to modify</param>
		/// <param name="duration">The duration in seconds</param>
		/// <param name="t1">The transforma representing the starting position, scale, and rotation</param>
		/// <param name="c1">The transform representing the first control position, scale, and rotation</param>
		/// <param name="c2">The transform representing the second control position, scale, and rotation</param>
		/// <param name="t2">The transorm representing the ending position, scale, and rotation</param>
		public TransformAction(
			Transform transformToChange,
			float duration,
			Transform t1,
			Transform c1,
			Transform c2,
			Transform t2
		)
			: base(duration, new float[][]{
				new float[]{t1.position.x, c1.position.x, c2.position.x, t2.position.x},
				new float[]{t1.position.y, c1.position.y, c2.position.y, t2.position.y},
				new float[]{t1.position.z, c1.position.z, c2.position.z, t2.position.z},

				new float[]{t1.localScale.x, c1.localScale.x, c2.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, c1.localScale.y, c2.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, c1.localScale.z, c2.localScale.z, t2.localScale.z},

				new float[]{t1.rotation.x, c1.rotation.x, c2.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, c1.rotation.y, c2.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, c1.rotation.z, c2.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, c1.rotation.w, c2.rotation.w, t2.rotation.w},
		})
		{
			transform = transformToChange;
		}

		protected override void PrepareForFirstUpdate()
		{
			// The constructors that start from the current transform read it when the action is
			// built. Reading it again here picks up any movement made before the action starts.
			if (updateInitialValuesOnFirstUpdate)
			{
				// Row order is fixed: 0 to 2 are world position, 3 to 5 are local scale, and 6 to
				// 9 are world rotation x, y, z, w. Update reads values in the same order.
				ControlPoints[0][0] = transform.position.x;
				ControlPoints[1][0] = transform.position.y;
				ControlPoints[2][0] = transform.position.z;

				ControlPoints[3][0] = transform.localScale.x;
				ControlPoints[4][0] = transform.localScale.y;
				ControlPoints[5][0] = transform.localScale.z;

				ControlPoints[6][0] = transform.rotation.x;
				ControlPoints[7][0] = transform.rotation.y;
				ControlPoints[8][0] = transform.rotation.z;
				ControlPoints[9][0] = transform.rotation.w;
			}

			// Runs after the start point is replaced so the new start values are sign-aligned as
			// well.
			AlignRotationSigns();
		}

		/// <summary>
		/// q and -q describe the same rotation, but blending one into the other component by
		/// component swings the long way round. Each point is flipped to have a non-negative dot
		/// product with its predecessor. The predecessor has already been aligned, so the whole
		/// chain stays on the shorter arcs.
		/// </summary>
		private void AlignRotationSigns()
		{
			// Rows 6 to 9 must each hold at least as many points as row 6. A single point leaves
			// nothing to align.
			for (int i = 1; i < ControlPoints[6].Length; i++)
			{
				float dot = 0f;
				for (int c = 6; c < 10; c++)
					dot += ControlPoints[c][i - 1] * ControlPoints[c][i];
				if (dot < 0f)
				{
					for (int c = 6; c < 10; c++)
						ControlPoints[c][i] = -ControlPoints[c][i];
				}
			}
		}

		protected override void Update(float[] values)
		{
			// Position is set in world space but scale is local, so a parent's scale still applies
			// on top.
			transform.position = new Vector3(values[0], values[1], values[2]);
			transform.localScale = new Vector3(values[3], values[4], values[5]);

			var qx = values[6];
			var qy = values[7];
			var qz = values[8];
			var qw = values[9];
			// Blending quaternion components does not keep unit length. Halfway between (0,0,0,1)
			// and (0,0,1,0) gives (0,0,0.5,0.5), length about 0.707, which this rescales to
			// (0,0,0.707,0.707).
			var normal = 1f / Mathf.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);

			transform.rotation = new Quaternion(qx * normal, qy * normal, qz * normal, qw * normal);
		}
	}
}
