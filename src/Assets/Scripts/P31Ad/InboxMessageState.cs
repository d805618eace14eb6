/*
 * The states an inbox message can be in, from unread to unavailable.
 */
namespace Rebar.Sauron
{
	public enum InboxMessageState
	{
		Unread,
		Read,
		Deleted,
		Unavailable,
	}
}
