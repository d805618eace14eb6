/*
 * Schedules repeated SauronClient.Send runs through ThreadingUtil.RunLater and tracks the pending
 * run by its receipt. Start schedules an immediate send with a 15 s timeout. Each finished send
 * reschedules itself after normalDelaySeconds while running is set. Stop clears running and, when
 * a send is still pending, swaps it for an immediate send with a 5 s timeout. lockObject guards
 * the receipt and the running flag. The testing methods pause Stop, force a send or change the
 * delay.
 */
using System;
using System.Collections;
using Rebar;
using Rebar.Util;

using Exception = System.Exception;
using Thread = System.Threading.Thread;
using Monitor = System.Threading.Monitor;

namespace Rebar.Sauron {

public class SauronTimer {
	public SauronTimer(SauronClient client) {
		this.client = client;
	}

	public void Start() {
		lock(lockObject) {
			if (!running) {
				running = true;
			}
			if (runLaterReceipt != null) {
				ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
			}
			// Replacing any pending run means calling Start while already running restarts the
			// cycle with an immediate send.
			runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(15)), 0);
		}
	}

	public void Stop() {
		lock(lockObject) {
			// While paused for testing, Stop has no effect and the timer keeps running.
			if (!running || pausedForTesting)
				return;
			running = false;
			if (runLaterReceipt != null) {
				ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
				// This runs only when a send is pending. If one is in flight, its receipt is null,
				// so no extra send is queued, and the in-flight send will not reschedule because
				// running is now false.
				runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(5)), 0);
			}
		}
	}

	private IEnumerator Send(float timeout = 15) {
		lock(lockObject) {
			// A null receipt marks that no run is pending while this one is in progress.
			runLaterReceipt = null;
		}
		
		// This has to be called on the main thread, so just call it from here.
		SauronBehaviour.SubmitReferrerIfRecentlyReceived();
		
		yield return client.Send(timeout);
		
		lock(lockObject) {
			if (running) {
				if (runLaterReceipt != null) {
					ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
				}
				// With the default delay, the next send starts 300 s after this one finishes.
				runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(15)), normalDelaySeconds);
			}
		}
	}

	public void PauseForTesting() {
		pausedForTesting = true;
	}
	
	public void ResumeForTesting() {
		pausedForTesting = false;
		if (runLaterReceipt != null) {
			ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
			runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(15)), 0);
		}
	}
	
	public void TestingSetNormalDelayAsSeconds(int seconds) {
		// The delay is static, so the change applies to every timer. This one is rescheduled to
		// use it right away.
		normalDelaySeconds = seconds;
		lock(lockObject) {
			if (runLaterReceipt != null) {
				ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
			}
			runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(15)), normalDelaySeconds);
		}
	}

	public bool IsRunning() {
		return running;
	}

	public bool UnitTestRunLaterReceiptIsNull() {
		return runLaterReceipt == null;
	}

	public object UnitTestGetLockObject() {
		return lockObject;
	}

	private SauronClient client;
	private bool running;
	private bool pausedForTesting;
	private object runLaterReceipt;
	private object lockObject = new object();

	private static float normalDelaySeconds = 5 * 60; // 5 minutes;
}


}
