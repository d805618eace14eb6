// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin): nothing is drawn and no button is ever clicked.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
	}

	public class GUIStyle
	{
	}

	public sealed class GUISkin : ScriptableObject
	{
	}

	public class GUI
	{
	}

	public class GUILayout
	{
	}
}
