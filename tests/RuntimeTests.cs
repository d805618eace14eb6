using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RuntimeTests
{
	class Host : MonoBehaviour
	{
	}

	public RuntimeTests()
	{
		Engine.Reset();
	}

	[Fact]
	public void ActionRunnerMovesFadesAndRunsCallbacksInSequence()
	{
		List<string> log = new List<string>();
		GameObject panel = new GameObject("panel");
		CanvasGroup group = panel.AddComponent<CanvasGroup>();

		panel.AddAction(new MoveAction(panel.transform, 0.5f, new Vector3(10, 0, 0))
			+ new RunnableAction(() => log.Add("moved " + panel.transform.position.x + " alpha " + group.alpha))
			+ new FadeAction(group, 0.5f, 1f, 0f)
			+ new RunnableAction(() => log.Add("faded " + group.alpha)));

		Engine.Step(15);
		Assert.InRange(panel.transform.position.x, 4f, 6f);
		Assert.Equal(1f, group.alpha);
		Assert.Empty(log);

		Assert.True(Engine.StepUntil(() => log.Count == 2, 120));
		Assert.Equal(new[] { "moved 10 alpha 1", "faded 0" }, log);
		Engine.Step();
		Assert.Null(panel.GetComponent<ActionRunner>());
	}

	[Fact]
	public void FinishingAnActionSequenceRunsTheRemainingCallbacksAtOnce()
	{
		List<string> log = new List<string>();
		GameObject fish = new GameObject("fish");
		DurationAction jump = new MoveAction(fish.transform, 1f, Vector3.zero, new Vector3(0, 4, 0), new Vector3(2, 0, 0))
			+ new RunnableAction(() => log.Add("landed"));
		fish.AddAction(jump & new ScaleAction(fish.transform, 1f, Vector3.one * 2));

		Engine.Step(30);
		Assert.InRange(fish.transform.position.y, 1.9f, 2.1f);
		fish.GetActionRunner().FinishToNextBreakPoint();
		Assert.Equal(new[] { "landed" }, log);
		Assert.Equal(new Vector3(2, 0, 0), fish.transform.position);
		Assert.Equal(Vector3.one * 2, fish.transform.localScale);
	}

	[Fact]
	public void ThreadingUtilRunsQueuedWorkOnTheFrameLoop()
	{
		List<string> log = new List<string>();
		Thread worker = new Thread(() => ThreadingUtil.Instance.RunOnUnityMainThread(() => log.Add("main " + ThreadingUtil.Instance.IsMainThread)));
		ThreadingUtil.Instance.RunLater(() => log.Add("later"), 0.5f);
		object cancelled = ThreadingUtil.Instance.RunLater(() => log.Add("cancelled"), 0.25f);
		ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Nested(log)));
		worker.Start();
		worker.Join();
		Assert.Equal(new[] { "outer", "inner" }, log);

		ThreadingUtil.Instance.CancelRunLater(cancelled);
		Engine.Step();
		Assert.Equal(new[] { "outer", "inner", "main True" }, log);
		Engine.Step(20);
		Assert.Equal(new[] { "outer", "inner", "main True", "inner done" }, log);
		Engine.Step(15);
		Assert.Equal(new[] { "outer", "inner", "main True", "inner done", "later" }, log);
	}

	static IEnumerator Nested(List<string> log)
	{
		log.Add("outer");
		yield return Inner(log);
	}

	static IEnumerator Inner(List<string> log)
	{
		log.Add("inner");
		yield return new WaitForSeconds(0.3f);
		log.Add("inner done");
	}

	[Fact]
	public void InvokeExtensionAndActionCoroutinesRunOnTheFrameLoop()
	{
		Host host = new GameObject("host").AddComponent<Host>();
		int ticks = 0, once = 0, ticksWhenWaited = 0;
		Action tick = () => ticks++;
		host.InvokeRepeating(tick, 0.1f, 0.1f);
		MonoBehaviourExtensions.Invoke(host, () => once++, 0.25f);
		host.StartCoroutine(new WaitUntilConditionAction(() => ticks >= 2).ThenRun(() => ticksWhenWaited = ticks).AsCoroutine());

		Engine.Step(33);
		Assert.Equal(2, ticksWhenWaited);
		Assert.Equal(1, once);
		Assert.InRange(ticks, 4, 5);
		host.CancelInvoke(tick);
		int stopped = ticks;
		Engine.Step(30);
		Assert.Equal(stopped, ticks);
		Assert.Equal(1, once);
	}

	[Fact]
	public void AragogHearsPauseFocusAndQuitFromTheEngine()
	{
		List<string> log = new List<string>();
		Aragog.Instance.OnPause += () => log.Add("pause");
		Aragog.Instance.OnResume += () => log.Add("resume");
		Aragog.Instance.OnUnfocus += () => log.Add("unfocus");
		Aragog.Instance.OnShutdown += () => log.Add("shutdown");
		Aragog.Instance.RunOnPause(() => log.Add("save"), 10);
		Aragog.Instance.RunOnPause(() => log.Add("first"), 1);

		Engine.Focus(false);
		Engine.Pause(true);
		Engine.Pause(false);
		Engine.Quit();
		Assert.Equal(new[] { "unfocus", "pause", "first", "save", "resume", "shutdown" }, log);
	}
}
