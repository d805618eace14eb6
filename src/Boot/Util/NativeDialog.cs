using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>Cross-platform native dialog</summary>
    public class NativeDialog
    {
        /// <summary>Initialize a dialog with a single "OK" button</summary>
        public NativeDialog()
        {
            Buttons = new string[] { "OK" };
            ButtonIndex = -1;
        }

        /// <summary>Initalize a dialog</summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="message">The message in the dialog</param>
        /// <param name="buttons">The buttons for the dialog</param>
        public NativeDialog(string title, string message, params string[] buttons)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            ButtonIndex = -1;
        }

        /// <summary>Get or set the dialog title</summary>
        /// <value>The dialog title</value>
        public string Title
        {
            get;
            set;
        }

        /// <summary>Get or set the message shown in this dialog</summary>
        /// <value>The message shown in this dialog</value>
        public string Message
        {
            get;
            set;
        }

        /// <summary>Get or set the buttons shown in this dialog</summary>
        /// <value>The buttons shown in this dialog</value>
        public string[] Buttons
        {
            get;
            set;
        }

        /// <summary>Get the index of the button that was pressed by the user</summary>
        /// <returns>The index of the button that the user pressed</returns>
        public int ButtonIndex
        {
            get;
            set;
        }

        /// <summary>Show this dialog asynchronously</summary>
        /// <param name="callback">A deletegate to call when the user finishes working with the dialog</param>
        public void Show(Action<NativeDialog> callback = null)
        {
            ThreadingUtil.Instance.RunOnUnityMainThread(delegate()
            {
                using (AndroidJavaClass dialogClass = new AndroidJavaClass("com.valdarel.unityjavabridge.NativeDialog"))
                {
                    dialogClass.CallStatic("show", Title, Message, Buttons, RegisterDialogCallback(callback));
                }
            });
        }

        private string RegisterDialogCallback(Action<NativeDialog> callback)
        {
            return Aragog.Instance.RegisterOneShotCallback(delegate(Dictionary<string, object> dictionary)
            {
                ButtonIndex = DictionaryExtensions.Get<int, string, object>(dictionary, "button", -1);
                if (callback != null)
                {
                    callback(this);
                }
            });
        }

        /// <summary>Show a dialog with a single button</summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <param name="button">Single dialog button</param>
        /// <param name="callback">Handler to call when the user responds to the dialog</param>
        public static void Show(string title, string message, string button, Action callback = null)
        {
            Show(title, message, new string[] { button }, delegate(int i)
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>Show a dialog with multiple buttons</summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <param name="buttons">Dialog buttons</param>
        /// <param name="callback">Handler to call when the user responds to the dialog.  The
        /// index of the button that the user pressed is passed to the hander</param>
        public static void Show(string title, string message, string[] buttons, Action<int> callback)
        {
            NativeDialog dialog = new NativeDialog(title, message, buttons);
            dialog.Show(delegate(NativeDialog d)
            {
                if (callback != null)
                {
                    callback(d.ButtonIndex);
                }
            });
        }
    }
}
