// Stand-in for Unity's UnityEngine.Events: UnityEvent and UnityAction, with listeners that are really called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> listeners = new List<Delegate>();

		protected Delegate[] Snapshot()
		{
			return listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke()
		{
			foreach (var d in Snapshot()) {
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0)
		{
			foreach (var d in Snapshot()) {
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
