// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, RectOffset): nothing is drawn and no button is ever clicked.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly float value;

		internal GUILayoutOption(float value)
		{
			this.value = value;
		}
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public RectOffset margin { get; set; } = new RectOffset();

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other != null) {
				fontSize = other.fontSize;
				alignment = other.alignment;
				margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			}
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		/// <summary>
		/// These styles can't be replaced, unlike Unity, where a skin's label, button and toggle
		/// styles are settable.
		/// </summary>
		public GUIStyle label { get; } = new GUIStyle();
		public GUIStyle button { get; } = new GUIStyle();
		public GUIStyle toggle { get; } = new GUIStyle();
	}

	public class GUI
	{
		/// <summary>
		/// GUI.skin can't be assigned here, unlike Unity, where setting it changes the skin used
		/// for drawing.
		/// </summary>
		public static GUISkin skin { get; } = new GUISkin();
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption(width);
		}

		public static void BeginHorizontal(params GUILayoutOption[] options) { }

		public static void EndHorizontal() { }

		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			return selected;
		}
	}
}
