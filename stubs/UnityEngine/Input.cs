// Stand-in for Unity's input (Input, Touch, KeyCode): nothing is pressed or touched unless a test or the host sets it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		BackQuote = 96
	}

	public struct Touch
	{
		public Vector2 position { get; }
		public Vector2 deltaPosition { get; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static readonly HashSet<int> HeldMouseButtons = new HashSet<int>();
		public static readonly HashSet<int> PressedMouseButtons = new HashSet<int>();
		public static readonly HashSet<int> ReleasedMouseButtons = new HashSet<int>();
		public static readonly HashSet<KeyCode> ReleasedKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		/// <summary>
		/// Always false, since nothing sets it, unlike Unity, which reports whether the device
		/// supports touch.
		/// </summary>
		public static bool touchSupported { get; }

		public static int touchCount
		{
			get { return touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetMouseButton(int button)
		{
			return HeldMouseButtons.Contains(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return PressedMouseButtons.Contains(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return ReleasedMouseButtons.Contains(button);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return ReleasedKeys.Contains(key);
		}
	}
}
