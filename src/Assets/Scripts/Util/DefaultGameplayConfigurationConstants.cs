/*
 * Serializable base for gameplay configuration constants that adds design-console value overrides,
 * an optional reachability override and a clock that can be shifted by whole days. Subclasses
 * decide how to reset to defaults and how to copy from another instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    [Serializable]
    public abstract class DefaultGameplayConfigurationConstants : GameplayConfigurationConstantsManager.IConstants
    {
        public bool UseLocalTime;
        public int LocalTimeDayOffset;

        private Dictionary<string, double> designConsoleValueOverrides = new Dictionary<string, double>();

        public NetworkReachability? OverrideReachability { get; set; }

        public Dictionary<string, double> DesignConsoleValueOverrides
        {
            get { return designConsoleValueOverrides; }
        }

        /// <summary>
        /// Uses the device clock when UseLocalTime is set, and otherwise TimeUtil's best-guess
        /// current time, then shifts the result by LocalTimeDayOffset days. E.g. an offset of -1
        /// gives the same time of day, one day earlier.
        /// </summary>
        public DateTime Now
        {
            get { return (UseLocalTime ? DateTime.Now : TimeUtil.BestGuessCurrentDateTime).AddDays(LocalTimeDayOffset); }
        }

        public abstract GameplayConfigurationConstantsManager.IConstants ResetToDefaults();

        public abstract GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants value);
    }
}
