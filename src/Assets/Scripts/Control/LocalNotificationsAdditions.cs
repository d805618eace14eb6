/*
 * Extension methods that store and read a string ID in a local notification's UserInfo under the
 * key "ID". GetID returns an empty string when UserInfo is null or lacks that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LocalNotificationsAdditions
{
    public static string GetID(this Rebar.Util.LocalNotification notification)
    {
        if (notification.UserInfo == null || !notification.UserInfo.Contains("ID"))
        {
            return string.Empty;
        }
        return notification.UserInfo["ID"].ToString();
    }

    public static void SetID(this Rebar.Util.LocalNotification notification, string ID)
    {
        var userInfo = notification.UserInfo ?? new System.Collections.Generic.Dictionary<string, object>();
        userInfo["ID"] = ID;
        notification.UserInfo = userInfo;
    }
}
