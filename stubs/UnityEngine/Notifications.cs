// Stand-in for the Unity engine: the device's local notifications (UnityEngine.iOS.NotificationServices); the host delivers the one the app is launched from.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.iOS
{
	public sealed class LocalNotification
	{
		public DateTime fireDate { get; set; }
		public string alertAction { get; set; }
		public string alertTitle { get; set; }
		public string alertBody { get; set; }
		public IDictionary userInfo { get; set; }
	}

	public static class NotificationServices
	{
		internal static readonly List<LocalNotification> scheduled = new List<LocalNotification>();
		internal static readonly List<LocalNotification> received = new List<LocalNotification>();

		public static LocalNotification[] scheduledLocalNotifications
		{
			get { return scheduled.ToArray(); }
		}

		public static LocalNotification[] localNotifications
		{
			get { return received.ToArray(); }
		}

		/// <summary>
		/// Scheduling here only adds the notification to a list, and nothing fires at its fireDate,
		/// so it stays in scheduledLocalNotifications until it is cancelled or reset; on iOS the
		/// system delivers it at that time.
		/// </summary>
		public static void ScheduleLocalNotification(LocalNotification notification)
		{
			scheduled.Add(notification);
		}

		public static void CancelLocalNotification(LocalNotification notification)
		{
			scheduled.Remove(notification);
		}

		public static void ClearLocalNotifications()
		{
			received.Clear();
		}
	}
}

namespace UnityEngine
{
	public static partial class Engine
	{
		public static void ReceiveLocalNotification(iOS.LocalNotification notification)
		{
			iOS.NotificationServices.received.Add(notification);
		}

		static void ResetLocalNotifications()
		{
			iOS.NotificationServices.scheduled.Clear();
			iOS.NotificationServices.received.Clear();
		}
	}
}
