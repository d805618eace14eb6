// Stand-in for the Tapjoy Unity plugin: the points balance is kept in memory, the offerwall opens and closes, an event's content loads and a shown video plays to the end.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Points are a static count kept in memory and reported through events, which are queued for the
/// next Update while an instance is alive and raised at once otherwise; the real Tapjoy plugin gets
/// the balance from its service instead.
/// </summary>
public class TapjoyPlugin : MonoBehaviour {
	private static int tapPoints;
	private static TapjoyPlugin instance;
	private static readonly List<Action> pending = new List<Action>();

	public static event Action<TapjoyViewType> viewOpened;
	public static event Action<TapjoyViewType> viewClosed;
	public static event Action<int> getTapPointsSucceeded;
	public static event Action getTapPointsFailed;
	public static event Action videoAdCompleted;

	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	private void Update() {
		var toRun = pending.ToArray();
		pending.Clear();
		foreach (var action in toRun) {
			action();
		}
	}

	private static void Deliver(Action action) {
		if (instance != null) {
			pending.Add(action);
		} else {
			action();
		}
	}

	public static void RequestTapjoyConnect(string appId, string secretKey, Dictionary<string, object> flags) {
	}

	public static void AppPause() {
	}

	public static void AppResume() {
	}

	public static int QueryTapPoints() {
		return tapPoints;
	}

	public static void GetTapPoints() {
		Deliver(ReportTapPoints);
	}

	public static void AwardTapPoints(int amount) {
		tapPoints += amount;
		Deliver(ReportTapPoints);
	}

	public static void SpendTapPoints(int amount) {
		if (amount <= tapPoints) {
			tapPoints -= amount;
		}
		Deliver(ReportTapPoints);
	}

	public static void ShowOffers() {
		Deliver(() => {
			if (viewOpened != null) {
				viewOpened(TapjoyViewType.OFFERWALL);
			}
			if (viewClosed != null) {
				viewClosed(TapjoyViewType.OFFERWALL);
			}
		});
	}

	private static void ReportTapPoints() {
		if (getTapPointsSucceeded != null) {
			getTapPointsSucceeded(tapPoints);
		}
	}

	internal static void VideoAdCompleted() {
		if (videoAdCompleted != null) {
			videoAdCompleted();
		}
	}
}
