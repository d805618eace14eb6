using System.Reflection;
using Rebar.Sauron;
using Rebar.Util;

// Ends the Sauron a test started as the end of its process would: its timer stops and it and its managers stop observing
// the notification center, so the next test's Sauron is the only one that hears the server (observers are weak: a Sauron
// only dropped by TearDownUnitTestingSauron keeps answering until a garbage collection).
static class SauronShutdown
{
	public static void End()
	{
		Sauron sauron = Sauron.Instance;
		if (sauron != null) {
			sauron.Shutdown();
			object versionManager = typeof(VersionManager).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			foreach (object observer in new object[] { sauron, sauron.GetAppInstanceManager(), versionManager, AdManager.Instance, PushManager.Instance, RatingsPromptManager.Instance }) {
				if (observer != null) {
					NotificationCenter.DefaultCenter.RemoveObserver(observer);
				}
			}
		}
		Sauron.TearDownUnitTestingSauron();
	}
}
