/*
 * Pauses all Unity audio while any Tapjoy view is open. The showing counter tracks how many views
 * are open, so audio pauses when the first one opens and resumes only when the count returns to
 * zero.
 */
using UnityEngine;

public class CSTapjoyMusicPauser : MonoBehaviour
{
    int showing;

	void Start () 
    {
        TapjoyPlugin.viewOpened += HandleViewOpened;
        TapjoyPlugin.viewClosed += HandleViewClosed;
	}

    void OnDestroy()
    {
        TapjoyPlugin.viewOpened -= HandleViewOpened;
        TapjoyPlugin.viewClosed -= HandleViewClosed;
    }

    void HandleViewClosed (TapjoyViewType obj)
    {
        showing--;

        if (showing == 0)
        {
            RestartMusic();
        }
    }

    void HandleViewOpened (TapjoyViewType obj)
    {
        if (showing == 0)
        {
            PauseMusic();
        }
        showing++;
    }

    void RestartMusic()
    {
        AudioListener.pause = false;
    }

    void PauseMusic()
    {
        AudioListener.pause = true;
    }
}
