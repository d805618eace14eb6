/*
 * A Unity component that shows one InboxMessage in UI Text fields and passes dismiss, delete and
 * action requests on to its InboxDisplayer. SetInboxMessage fills the fields, DisplayInInbox links
 * the owning displayer, and the other calls work through that link.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Rebar.Sauron
{
	public class InboxMessageDisplayer : MonoBehaviour {

		public Text TitleBox;
		public Text MessageBox;
		public Text DateBox;

		public Text Button;
		public GameObject ButtonParent;

		private bool initialized = false;

		/// <summary>
		/// The fields are cleared only if SetInboxMessage has not run yet, so a message set before
		/// Start is not wiped.
		/// </summary>
		void Start() {
            if (initialized)
            {
                return;
            }

			if ( this.TitleBox != null )
				this.TitleBox.text = String.Empty;

			if ( this.MessageBox != null )
				this.MessageBox.text = String.Empty;

			if ( this.DateBox != null )
				this.DateBox.text = String.Empty;

			if ( this.Button != null )
				this.Button.text = String.Empty;
		}

		public InboxDisplayer Displayer {
			get;
			private set;
		}

		public InboxMessage Message {
			get;
			private set;
		}

		public virtual void SetInboxMessage(InboxMessage message) {

			this.Message = message;

			if ( this.TitleBox != null )
				this.TitleBox.text = message.Title;
			
			if ( this.MessageBox != null )
				this.MessageBox.text = message.MessageText;

			if ( this.DateBox != null )
			{
				DateTime messageDate = message.MessageDate;
				// Dates before 2014 leave the box empty; a later date shows as, for example, "Mar
				// 2, 2015".
				if (messageDate.Year >= 2014)
					this.DateBox.text = message.MessageDate.ToString( "MMM d, yyyy" );
				else
					this.DateBox.text = string.Empty;
			}

			if ( this.Button != null )
			{
				// With no button title, the whole button parent is hidden; this is checked only
				// when Button is assigned.
				if (message.ButtonTitle != null)
				{
					this.Button.text = message.ButtonTitle;
				}
				else if (this.ButtonParent != null)
				{
					this.ButtonParent.SetActive( false );
				}
			}

			initialized = true;
		}

		public virtual void DisplayInInbox(InboxDisplayer inboxDisplayer)
		{
			this.Displayer = inboxDisplayer;
			this.Displayer.MessageDisplayed( this );
		}

		/// <summary>
		/// Does nothing until DisplayInInbox has set Displayer. After that, the displayer is told
		/// first and then this object is destroyed.
		/// </summary>
		public virtual void DismissMessage()
		{
			if ( this.Displayer != null )
			{
				this.Displayer.MessageHidden( this );
				Destroy( this.gameObject );
			}
		}

		/// <summary>
		/// The message is marked deleted even if it was never displayed, in which case it is not
		/// dismissed.
		/// </summary>
		public virtual void DeleteMessage() {
			this.Message.Delete();
			this.DismissMessage();
		}

		public void PerformAction() {
			this.PerformCustomAction( this.Message.AppAction );
		}

		/// <summary>
		/// The displayer is closed only when the advertising action reports that it handled the
		/// request.
		/// </summary>
		public virtual void PerformCustomAction(string action) {
			if (AdvertisingEvents.Instance.ActivateAdvertisingAction (this.Message, action)) {
				this.Displayer.Close ();
			}
		}
	}
}
