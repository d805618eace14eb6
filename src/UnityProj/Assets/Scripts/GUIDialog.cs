/*
 * An immediate-mode GUI dialog on its own GameObject. ShowDialog creates the object, optionally
 * under a parent, and stores the texts and the callback. OnGUI draws the title, the message and up
 * to two buttons in the middle half of the screen on every GUI event. Pressing a button destroys
 * the object and passes 0 for Yes or 1 for No to the callback.
 */
using System;
using UnityEngine;

namespace Rebar.Util
{
    public class GUIDialog : MonoBehaviour
    {
        public string Message;
        public string Title;
        public string Yes;
        public string No;

        /// <summary>
        /// Called once, with the index of the pressed button.
        /// </summary>
        private Action<int> Callback;

        public static GUIDialog ShowDialog(GameObject parent, string message, string title, string yes, string no, Action<int> callback)
        {
            var dialogObject = new GameObject("GUIDialog");
            if (parent != null)
            {
                dialogObject.transform.SetParent(parent.transform, false);
            }
            var dialog = dialogObject.AddComponent<GUIDialog>();
            dialog.Message = message;
            dialog.Title = title;
            dialog.Yes = yes;
            dialog.No = no;
            dialog.Callback = callback;
            return dialog;
        }

        private void OnGUI()
        {
            GUILayout.BeginArea(new Rect(Screen.width / 4f, Screen.height / 4f, Screen.width / 2f, Screen.height / 2f));
            GUILayout.Label(Title, GUI.skin.label);
            GUILayout.Label(Message, GUI.skin.label);
            // A button whose label is null or empty is not drawn, so passing one empty label gives
            // a dialog with a single button.
            if (!string.IsNullOrEmpty(Yes) && GUILayout.Button(Yes, GUI.skin.button))
            {
                Close(0);
            }
            if (!string.IsNullOrEmpty(No) && GUILayout.Button(No, GUI.skin.button))
            {
                Close(1);
            }
            GUILayout.EndArea();
        }

        private void Close(int result)
        {
            // Destroy takes effect only after the current frame's updates, so the callback still
            // runs while this component exists.
            Destroy(gameObject);
            if (Callback != null)
            {
                Callback(result);
            }
        }
    }
}
