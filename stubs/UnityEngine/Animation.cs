// Stand-in for Unity's animation (Animator, AnimatorStateInfo, StateMachineBehaviour, AnimationCurve): plain holders of the values that the code sets and reads, and curves evaluated from their keys. An Animator's states (from its prefab) are each entered on a trigger, taken on the animator's next update, which calls OnStateEnter of the state's behaviours.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
	}

	public class AnimatorControllerParameter
	{
		public string name { get; }

		public int nameHash
		{
			get { return Animator.StringToHash(name); }
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly List<int> triggers = new List<int>();
		private List<AnimatorState> states = new List<AnimatorState>();
		private AnimatorStateInfo state;

		public float speed { get; set; } = 1f;
		/// <summary>
		/// This is always an empty array here, whereas Unity lists the controller's parameters.
		/// </summary>
		public AnimatorControllerParameter[] parameters { get; } = new AnimatorControllerParameter[0];

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty)) {
				crc ^= b;
				for (int k = 0; k < 8; k++) {
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetBool(string name, bool value)
		{
			bools[StringToHash(name)] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(StringToHash(name), out value) && value;
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			floats[id] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			float value;
			return floats.TryGetValue(id, out value) ? value : 0f;
		}

		public void SetTrigger(string name)
		{
			if (!triggers.Contains(StringToHash(name))) {
				triggers.Add(StringToHash(name));
			}
		}

		/// <summary>
		/// deltaTime is ignored. An update only enters the first listed state whose trigger is
		/// pending and consumes that one trigger, leaving any others for later updates, whereas
		/// Unity advances time and runs transitions.
		/// </summary>
		public void Update(float deltaTime)
		{
			foreach (AnimatorState entered in states) {
				if (triggers.Remove(StringToHash(entered.trigger))) {
					state.shortNameHash = StringToHash(entered.name);
					foreach (StateMachineBehaviour behaviour in entered.behaviours) {
						behaviour.OnStateEnter(this, state, 0);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Only the reported state hash changes; layer and normalizedTime are ignored and no
		/// behaviour's OnStateEnter runs, unlike Unity.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			state.shortNameHash = stateNameHash;
		}

		/// <summary>
		/// layerIndex is ignored, so every layer reports the same state.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return state;
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			List<T> result = new List<T>();
			foreach (AnimatorState s in states) {
				foreach (StateMachineBehaviour behaviour in s.behaviours) {
					if (behaviour is T) {
						result.Add((T)behaviour);
					}
				}
			}
			return result.ToArray();
		}
	}

	sealed class AnimatorState
	{
		public string name;
		public string trigger;
		public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public class AnimationCurve
	{
		public Keyframe[] keys { get; set; }

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0) {
				return 0f;
			}
			if (time <= keys[0].time) {
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++) {
				if (time <= keys[i].time) {
					Keyframe a = keys[i - 1], b = keys[i];
					float dt = b.time - a.time;
					if (dt <= 0f) {
						return b.value;
					}
					float t = (time - a.time) / dt;
					float t2 = t * t, t3 = t2 * t;
					return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
						+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
