using System.Collections;
using UnityEngine;
using UnityStandardAssets.Water;

/// <summary>
///   Measures the frame rate in the background while the game is active and, on slow hardware,
///   lowers the cost of expensive features: gameplay recording is turned off and the water's
///   reflection texture size is reduced.
/// </summary>
public class PerformanceTuner : MonoBehaviour
{
    bool paused;
    bool focused = true;

    void Start()
    {
        StartOrStopMonitoringPerformance();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (paused != pauseStatus)
        {
            paused = pauseStatus;
            StartOrStopMonitoringPerformance();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (focused != focusStatus)
        {
            focused = focusStatus;
            StartOrStopMonitoringPerformance();
        }
    }

    /// <summary>
    /// Stopping first keeps at most one monitor loop running. Monitoring runs only while unpaused
    /// and focused.
    /// </summary>
    void StartOrStopMonitoringPerformance()
    {
        StopAllCoroutines();
        if (!paused && focused)
        {
            StartCoroutine(MonitorPerformance());
        }
    }

    IEnumerator MonitorPerformance()
    {
        // don't do anything while this script's game object is still being initialized.
        yield return null;

        // unknown
        int waterTextureSize = 0;
        LakeController lake = GetComponent<LakeController>();
        // The LakeController or water may not exist yet. The loop below retries the lookup each
        // sample.
        Water water = lake != null ? lake.AboveWaterContainer.GetComponentInChildren<Water>() : null;
        if (water)
        {
            waterTextureSize = water.textureSize;
        }

        // The loop ends once this component is destroyed.
        while (this)
        {
            // Unscaled time keeps the time scale from skewing the rate. For example, 450 frames
            // over 10 s gives 45 fps.
            float startTime = Time.unscaledTime;
            int startFrames = Time.frameCount;
            yield return new WaitForSeconds(10);
            float endTime = Time.unscaledTime;
            int endFrames = Time.frameCount;
            float frameRate = (endFrames - startFrames) / (endTime - startTime);
            if (frameRate < 0)
            {
                continue;
            }

            if (Application.platform == RuntimePlatform.Android &&
                frameRate < 40 &&
                !RecordingController.EveryplayDisabledForPerformanceReasons)
            {
                RecordingController.EveryplayDisabledForPerformanceReasons = true;
                // Credits the expected gain from disabling recording within the same sample. 22
                // fps becomes 26.4, which no longer triggers the water reduction below.
                frameRate *= 1.2f;
            }

            if (!water)
            {
                lake = GetComponent<LakeController>();
                if (lake != null)
                {
                    water = lake.AboveWaterContainer.GetComponentInChildren<Water>();
                    if (water)
                    {
                        waterTextureSize = water.textureSize;
                    }
                }
            }

            // don't mess with water once we've crammed it low enough
            if (water && frameRate < 25 && waterTextureSize >= 256 && water && water.isActiveAndEnabled)
            {
                waterTextureSize /= 2;
                water.textureSize = waterTextureSize;
                frameRate *= 1.2f;
            }
        }
    }
}
