/*
 * Base for platform lifecycle hooks: Init runs the subclass's InitInternal, and the protected
 * pause, resume and destroy helpers forward to Sauron.Instance.
 */
using Rebar;

namespace Rebar.Sauron {

public abstract class LifecycleHandler {
	protected LifecycleHandler() {
	}
	
	public void Init() {
		InitInternal();
	}
	
	protected abstract void InitInternal();
	
	protected void AppPaused() {
		Sauron.Instance.Pause();
	}
	
	protected void AppResumed() {
		Sauron.Instance.Resume();
	}

	protected void AppDestroyed() {
		Sauron.Instance.Shutdown();
	}

	public abstract AppInstance GetCurrentAppInstance();
}


}
