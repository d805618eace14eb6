/*
 * Builds an inbox message from a JSON object, tracks whether it is unread, read or deleted, and
 * writes it back to JSON under the same keys, so the state survives a round trip. GenerateMessage
 * is the only way to create one, and it rejects input without a messageID. Whether a message shows
 * depends on both the stored state and a Conditional built from the same JSON; IsAvailable and
 * MessageState combine the two. CompareTo sorts messages newest first.
 */
using UnityEngine;
using Rebar.Util;
using System;
using System.Globalization;

namespace Rebar.Sauron
{
	public class InboxMessage : ContentListItem, IComparable<InboxMessage> {

		private Conditional conditional;
		private InboxMessageState state;

		/// <summary>
		/// Only the date is parsed. If messageDate is missing or not in yyyy-MM-dd form, the
		/// current local time is used, and ToJSON later saves just that day.
		/// </summary>
		private InboxMessage (JSONObject message)
			: base( message )
		{
			this.ID = (int)message.GetNumber( "messageID" );
			this.conditional = new Conditional( message );

			DateTime messageDate;
			// The .Net 3.5 version of mono does not support %z so we cannotrely on that for the time zone

			if (!DateTime.TryParseExact (message.GetString ("messageDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out messageDate)) {
				messageDate = DateTime.Now;
			}
			this.MessageDate = messageDate;
			this.Title = message.GetString ("title");
			this.MessageText = message.GetString ("messageText");
			if (message.ContainsKey ("appAction")) {
				AppAction = message.GetString ("appAction");
			}
			if (message.ContainsKey ("buttonTitle")) {
				ButtonTitle = message.GetString ("buttonTitle");
			}
			// If _internal_state names no InboxMessageState member, Enum.Parse throws. A missing
			// key means the message starts Unread.
			if (message.ContainsKey ("_internal_state")) {
				state = (InboxMessageState)Enum.Parse (typeof(InboxMessageState), message.GetString ("_internal_state"));
			} else {
				state = InboxMessageState.Unread;
			}
		}

		public DateTime MessageDate {
			get;
			private set;
		}

		public string Title {
			get;
			private set;
		}

		public string MessageText {
			get;
			private set;
		}

		public string AppAction {
			get;
			private set;
		}

		public string ButtonTitle {
			get;
			private set;
		}

		public bool IsAvailable
		{
			get
			{
				if ( this.state == InboxMessageState.Deleted )
					return false;

				return this.conditional.Evaluate();
			}
		}

		/// <summary>
		/// Deleted wins over availability. An undeleted message whose Conditional fails reports
		/// Unavailable but keeps its stored state, so it reports Read or Unread again once the
		/// condition passes.
		/// </summary>
		public InboxMessageState MessageState {
			get {
				if (state == InboxMessageState.Deleted) {
					return InboxMessageState.Deleted;
				}

				if (!IsAvailable) {
					return InboxMessageState.Unavailable;
				}

				return state;
			}
		}

		public bool IsRead
		{
			get {
				return state == InboxMessageState.Read;
			}
			// Only Unread and Read swap with each other; a deleted message stays deleted.
			set {
				if (state == InboxMessageState.Unread && value) {
					state = InboxMessageState.Read;
				} else if (state == InboxMessageState.Read && !value) {
					state = InboxMessageState.Unread;
				}
			}
		}

		public void Delete() {
			state = InboxMessageState.Deleted;
		}

		/// <summary>
		/// A null message gives null with error also null, so callers must check the result itself.
		/// </summary>
		public static InboxMessage GenerateMessage(JSONObject message, out string error)
		{
			error = null;
			if ( message == null )
				return null;

			if ( !message.ContainsKey( "messageID" ) )
			{
				error = "No message ID";
				return null;
			}

			return new InboxMessage( message );
		}

		public override JSONObject ToJSON(JSONObject obj = null)
		{
			obj = base.ToJSON(obj);

			obj = this.conditional.ToJSON(obj);

			obj["messageID"] = new JSONValue(this.ID);
			obj["messageDate"] = new JSONValue(this.MessageDate.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture ));
			obj["title"] = new JSONValue(this.Title);
			obj["messageText"] = new JSONValue(this.MessageText);

			if ( this.AppAction != null )
				obj["appAction"] = this.AppAction;

			if ( this.ButtonTitle != null )
				obj["buttonTitle"] = this.ButtonTitle;

			obj["_internal_state"] = new JSONValue (this.state.ToString ());

			return obj;
		}

		/// <summary>
		/// After the base merge, only the state is copied from the other message, which can
		/// undelete this one. Items that are not InboxMessage are ignored entirely.
		/// </summary>
		public override void MergeWith (ContentListItem otherContent)  {
			InboxMessage otherMessage = otherContent as InboxMessage;
			if (otherMessage != null) {
				base.MergeWith (otherContent);
				state = otherMessage.state;
			}
		}

		/// <summary>
		/// Dates compare in reverse, so 2015-03-02 sorts before 2015-03-01. On the same date IDs
		/// ascend, so ID 5 comes before ID 9.
		/// </summary>
		public int CompareTo(InboxMessage other)
		{
			int compare = -this.MessageDate.CompareTo( other.MessageDate );
			if ( compare == 0 )
				compare = this.ID - other.ID;

			return compare;
		}
	}

}
