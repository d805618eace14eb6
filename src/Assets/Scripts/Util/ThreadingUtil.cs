/*
 * A persistent MonoBehaviour singleton that lets any thread schedule work onto Unity's main
 * thread. RunOnUnityMainThread adds actions to a locked queue. Each Update moves queued actions
 * into a waiting list, stamps them with a due time in unscaled seconds, and runs every entry whose
 * time has come, logging any exception. RunLater instead starts a wrapping coroutine that waits
 * out the delay, and CancelRunLater can stop it through the returned receipt. Awake and every
 * Update record the main thread's id, and IsMainThread compares the current thread against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Rebar.Util
{
	public class ThreadingUtil : MonoBehaviour
	{
		private class RunLaterReceipt
		{
			/// <summary>
			/// Volatile because CancelRunLater may set it from any thread while the coroutine reads
			/// it on the main thread.
			/// </summary>
			public volatile bool Cancelled;
		}

		private struct QueuedAction
		{
			public Action Action;
			public float Delay;
			public float DueTime;
		}

		private static readonly object instanceLock = new object();
		private static ThreadingUtil instance;
		/// <summary>
		/// Stays -1 until Awake runs, so IsMainThread is false on every thread before then.
		/// </summary>
		private static int mainThreadId = -1;

		private readonly object queueLock = new object();
		private List<QueuedAction> queued = new List<QueuedAction>();
		private List<QueuedAction> waiting = new List<QueuedAction>();

		/// <summary>
		/// The runner is created lazily and kept across scene loads, as in the other singletons.
		/// The lock keeps concurrent first calls from creating two runners.
		/// </summary>
		public static ThreadingUtil Instance
		{
			get
			{
				lock (instanceLock) {
					if (instance == null) {
						GameObject runner = new GameObject("ThreadingUtil");
						DontDestroyOnLoad(runner);
						instance = runner.AddComponent<ThreadingUtil>();
					}
					return instance;
				}
			}
		}

		public bool IsMainThread
		{
			get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
		}

		private void Awake()
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
			lock (instanceLock) {
				if (instance == null) {
					instance = this;
				}
			}
		}

		/// <summary>
		/// Only appends to queued, under queueLock. The delay counts from the Update that picks the
		/// entry up, not from this call.
		/// </summary>
		public void RunOnUnityMainThread(Action action, float delay = 0)
		{
			lock (queueLock) {
				queued.Add(new QueuedAction { Action = action, Delay = delay });
			}
		}

		/// <summary>
		/// Runs the action inline only when the caller asks for it and is already on the main
		/// thread. Otherwise it is queued with no delay and runs in the next Update.
		/// </summary>
		public void RunOnUnityMainThread(Action action, bool runNowIfOnMainThread)
		{
			if (runNowIfOnMainThread && IsMainThread) {
				action();
			} else {
				RunOnUnityMainThread(action, 0);
			}
		}

		/// <summary>
		/// Queues the StartCoroutine call itself, so the coroutine is started on the main thread
		/// once the delay has passed.
		/// </summary>
		public void RunOnUnityMainThread(IEnumerator coroutine, float delay)
		{
			RunOnUnityMainThread(() => StartCoroutine(coroutine), delay);
		}

		private void Update()
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
			float now = Time.unscaledTime;
			// Only the hand-off from queued to waiting happens under the lock. waiting is used
			// only here, so actions run without holding queueLock, and anything they queue is
			// picked up in the next Update.
			lock (queueLock) {
				foreach (QueuedAction item in queued) {
					QueuedAction entry = item;
					entry.DueTime = now + item.Delay;
					waiting.Add(entry);
				}
				queued.Clear();
			}

			// Due entries are collected and removed before any of them runs. E.g. at now = 10,
			// with entries due at 9.5 and 12, only the first runs and the second stays in waiting.
			List<QueuedAction> due = waiting.FindAll(e => e.DueTime <= now);
			waiting.RemoveAll(e => e.DueTime <= now);
			foreach (QueuedAction item in due) {
				// Each action is caught on its own, so one exception does not skip the remaining
				// due actions.
				try {
					item.Action();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		public object RunLater(Action action, float delay = 0)
		{
			// waitAFrame is true here, so the action runs no earlier than the next frame, even
			// with a delay of 0.
			return RunLater(ActionCoroutine(action), delay, true);
		}

		public object RunLater(IEnumerator coroutine, float delay = 0)
		{
			return RunLater(coroutine, delay, false);
		}

		/// <summary>
		/// The receipt is returned at once and can be cancelled before the coroutine starts. The
		/// due time is measured from the coroutine's first step, which for a call from another
		/// thread is the Update that starts it.
		/// </summary>
		private object RunLater(IEnumerator coroutine, float delay, bool waitAFrame)
		{
			RunLaterReceipt receipt = new RunLaterReceipt();
			IEnumerator wrapped = RunLaterCoroutine(receipt, coroutine, delay, waitAFrame);
			if (IsMainThread) {
				StartCoroutine(wrapped);
			} else {
				RunOnUnityMainThread(() => StartCoroutine(wrapped), 0);
			}
			return receipt;
		}

		public void CancelRunLater(object receipt)
		{
			// Any object that is not a receipt from RunLater is ignored. Cancellation takes effect
			// at the coroutine's next step, so it stops a running inner coroutine between yields.
			RunLaterReceipt runLaterReceipt = receipt as RunLaterReceipt;
			if (runLaterReceipt != null) {
				runLaterReceipt.Cancelled = true;
			}
		}

		private static IEnumerator ActionCoroutine(Action action)
		{
			action();
			yield break;
		}

		private static IEnumerator RunLaterCoroutine(RunLaterReceipt receipt, IEnumerator coroutine, float delay, bool waitAFrame)
		{
			// Yields null each frame until unscaled time reaches the due time, then steps the
			// inner coroutine and passes each yielded value on to Unity. E.g. with delay 0 and
			// waitAFrame false, the wait loop is skipped and the inner coroutine's first step runs
			// inside the StartCoroutine call.
			float dueTime = Time.unscaledTime + delay;
			if (waitAFrame) {
				yield return null;
			}
			while (Time.unscaledTime < dueTime) {
				if (receipt.Cancelled) {
					yield break;
				}
				yield return null;
			}
			while (!receipt.Cancelled && coroutine.MoveNext()) {
				yield return coroutine.Current;
			}
		}

		/// <summary>
		/// Drives nested IEnumerators depth-first as one coroutine. A yielded IEnumerator is pushed
		/// and run to completion before its parent continues, and only non-enumerator values are
		/// yielded. E.g. if the outer coroutine yields A and then 1, and A yields 2, the output is
		/// 2 and then 1.
		/// </summary>
		public static IEnumerator FlattenCoroutine(IEnumerator coroutine)
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(coroutine);
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) {
					stack.Pop();
				} else if (top.Current is IEnumerator) {
					stack.Push((IEnumerator)top.Current);
				} else {
					yield return top.Current;
				}
			}
		}
	}
}
