/*
 * Loads the inbox or social inbox prefab by name and instantiates it under the message queue's
 * dialog root, keeping its local layout because worldPositionStays is false. A null load result
 * does nothing.
 */
using Rebar.Util;
using UnityEngine;

public static class AldedexInbox
{
    public const string InboxPrefab = "Inbox";
    public const string SocialInboxPrefab = "SocialInbox";

    public static void ShowDefault()
    {
        Show(InboxPrefab);
    }

    public static void ShowSocial()
    {
        Show(SocialInboxPrefab);
    }

    private static void Show(string prefabName)
    {
        PrefabLoader.Load(prefabName, loadedObject =>
        {
            if (loadedObject == null)
            {
                return;
            }
            GameObject inbox = Object.Instantiate(loadedObject);
            inbox.transform.SetParent(MessageQueue.DialogRoot.transform, false);
        });
    }
}
