// Stand-in for Unity's animation (Animator, AnimatorStateInfo, StateMachineBehaviour, AnimationCurve): plain holders of the values that the code sets and reads, and curves evaluated from their keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
	}

	public class AnimatorControllerParameter
	{
	}

	public class Animator : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
	}

	public struct Keyframe
	{
	}

	public class AnimationCurve
	{
	}
}
