/*
 * Wraps a Unity iOS local notification: each property reads or writes the native object directly,
 * so the wrapper keeps no state of its own. The public constructor makes a fresh native
 * notification, the internal one wraps an existing native, and Native is what the manager hands to
 * NotificationServices.
 */
using System;
using System.Collections;

namespace Rebar.Util
{
    public class LocalNotification
    {
        internal readonly UnityEngine.iOS.LocalNotification Native;

        public LocalNotification() : this(new UnityEngine.iOS.LocalNotification())
        {
        }

        internal LocalNotification(UnityEngine.iOS.LocalNotification native)
        {
            Native = native;
        }

        public string Action
        {
            get { return Native.alertAction; }
            set { Native.alertAction = value; }
        }

        public string Title
        {
            get { return Native.alertTitle; }
            set { Native.alertTitle = value; }
        }

        public string Body
        {
            get { return Native.alertBody; }
            set { Native.alertBody = value; }
        }

        public DateTime FireDate
        {
            get { return Native.fireDate; }
            set { Native.fireDate = value; }
        }

        public IDictionary UserInfo
        {
            get { return Native.userInfo; }
            set { Native.userInfo = value; }
        }
    }
}
