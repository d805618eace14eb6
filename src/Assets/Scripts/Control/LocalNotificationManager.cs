/*
 * Static wrapper over Unity's iOS NotificationServices that schedules, cancels and clears
 * notifications through each wrapper's Native object and wraps the native lists it reads.
 */
using System;
using UnityEngine.iOS;

namespace Rebar.Util
{
    public static class LocalNotificationManager
    {
        public static LocalNotification[] ScheduledLocalNotifications
        {
            get { return Wrap(NotificationServices.scheduledLocalNotifications); }
        }

        public static LocalNotification[] ReceivedLocalNotifications
        {
            get { return Wrap(NotificationServices.localNotifications); }
        }

        public static void ScheduleLocalNotification(LocalNotification notification)
        {
            NotificationServices.ScheduleLocalNotification(notification.Native);
        }

        public static void CancelLocalNotification(LocalNotification notification)
        {
            NotificationServices.CancelLocalNotification(notification.Native);
        }

        public static void ClearLocalNotifications()
        {
            NotificationServices.ClearLocalNotifications();
        }

        private static LocalNotification[] Wrap(UnityEngine.iOS.LocalNotification[] natives)
        {
            // Each read builds a new array of new wrappers, so wrappers from two reads are
            // different objects even when they share one native notification.
            return Array.ConvertAll(natives, native => new LocalNotification(native));
        }
    }
}
