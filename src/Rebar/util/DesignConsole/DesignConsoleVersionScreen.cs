/*
 * Fills a design console screen, titled for version information, with text lines when it is
 * constructed: the product name, version and build number, build name, build date and machine,
 * engine version, and the cached analytics device ID.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleVersionScreen : DesignConsoleScreen
    {
        public DesignConsoleVersionScreen() : base("Version Information")
        {
            AddText(Application.productName + " " + "v. " + "1.0.1" + " (build " + Rebar.Sauron.AppVersion.BuildNumber + ")");
            AddText("Build name: " + "google");
            AddText("Built on " + BuildInfo.BuildDate + " by " + "Builder\u0027s iMac");
            AddText("Engine Version: " + Application.unityVersion);

            // A null cached ID gets a fallback line below, because reading its ID would throw.
            var deviceUid = Rebar.Sauron.DeviceUID.GetCachedDeviceUID();

            if (deviceUid != null)
            {
                AddText("Analytics device ID: " + deviceUid.ID);
            }
            else
            {
                AddText("Analytics device ID not initialized");
            }

        }
    }
}
