// Stand-in for the Unity engine: coroutines and Invoke timers, resumed by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal enum WaitKind
		{
			None,
			NextFrame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Coroutine,
			Operation
		}

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string methodName;
			public double due;
			public float repeatRate;
		}

		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if ((object)owner.m_GameObject == null || !owner.m_GameObject.activeState) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if ((object)co.owner == (object)owner && !co.finished && match(co)) {
					Finish(co);
				}
			}
		}

		static void Finish(Coroutine co)
		{
			if (co.finished) {
				return;
			}
			co.finished = true;
			co.stack.Clear();
			coroutines.Remove(co);
			Coroutine[] waiters = co.waiters.ToArray();
			co.waiters.Clear();
			foreach (Coroutine waiter in waiters) {
				if (!waiter.finished && waiter.wait == WaitKind.Coroutine && waiter.awaited == co) {
					waiter.awaited = null;
					Advance(waiter);
				}
			}
		}

		static void Advance(Coroutine co)
		{
			co.wait = WaitKind.None;
			while (!co.finished) {
				IEnumerator top = co.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.finished) {
					return;
				}
				if (!moved) {
					co.stack.Pop();
					if (co.stack.Count == 0) {
						Finish(co);
						return;
					}
					continue;
				}
				object current = top.Current;
				co.yieldFrame = Time.m_FrameCount;
				switch (current) {
					case null:
						co.wait = WaitKind.NextFrame;
						return;
					case WaitForSeconds seconds:
						co.wait = WaitKind.Seconds;
						co.resumeTime = Time.m_Time + seconds.m_Seconds;
						return;
					case WaitForEndOfFrame _:
						co.wait = WaitKind.EndOfFrame;
						return;
					case WaitForFixedUpdate _:
						co.wait = WaitKind.FixedUpdate;
						return;
					case Coroutine other:
						if (other.finished) {
							continue;
						}
						co.wait = WaitKind.Coroutine;
						co.awaited = other;
						other.waiters.Add(co);
						return;
					case AsyncOperation operation:
						co.wait = WaitKind.Operation;
						co.awaitedOperation = operation;
						return;
					case IEnumerator nested:
						co.stack.Push(nested);
						continue;
					default:
						co.wait = WaitKind.NextFrame;
						return;
				}
			}
		}

		static void ResumeCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (!co.finished && ready(co)) {
					Advance(co);
				}
			}
		}

		static bool ReadyAfterUpdate(Coroutine co)
		{
			if (co.yieldFrame >= Time.m_FrameCount) {
				return false;
			}
			switch (co.wait) {
				case WaitKind.NextFrame:
					return true;
				case WaitKind.Seconds:
					return Time.m_Time >= co.resumeTime;
				case WaitKind.Operation:
					return co.awaitedOperation.isDone;
				default:
					return false;
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			invokes.Add(new InvokeEntry { owner = owner, methodName = methodName, due = Time.m_Time + Math.Max(0f, time), repeatRate = repeatRate });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			invokes.RemoveAll(e => (object)e.owner == (object)owner && (methodName == null || e.methodName == methodName));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToArray()) {
				if (!invokes.Contains(entry) || entry.due > Time.m_Time) {
					continue;
				}
				if (entry.owner.isDestroyed) {
					invokes.Remove(entry);
					continue;
				}
				if (entry.repeatRate > 0f) {
					entry.due += entry.repeatRate;
				}
				else {
					invokes.Remove(entry);
				}
				MethodInfo m = FindMessage(entry.owner.GetType(), entry.methodName, null);
				if (m == null) {
					Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.methodName + " couldn't be called.");
					invokes.Remove(entry);
					continue;
				}
				CallMessage(m, entry.owner);
			}
		}
	}
}
