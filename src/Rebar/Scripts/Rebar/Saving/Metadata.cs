/*
 * Records when a save was written, the device name and the app version range. DeviceNameAtLaunch
 * must be assigned before saves are created, or the placeholder text is recorded.
 */
using System;

namespace Rebar.Saving
{
    [Serializable]
    public class Metadata
    {
        public DateTime SaveDate;
        public string SavingDeviceName;
        public int AppVersion;
        public int MinAppVersion;
        public static string DeviceNameAtLaunch = "Error, Uninitialized";

        private Metadata()
        {
        }

        public Metadata(int currentAppVersion, int currentMinAppVersion)
        {
            AppVersion = currentAppVersion;
            MinAppVersion = currentMinAppVersion;
            // Uses local time, not UTC.
            SaveDate = DateTime.Now;
            SavingDeviceName = DeviceNameAtLaunch;
        }

        public override string ToString()
        {
            return string.Format("[Metadata: SaveDate={0}, SavingDeviceName={1}, AppVersion={2}, MinAppVersion={3}]", SaveDate, SavingDeviceName, AppVersion, MinAppVersion);
        }
    }
}
