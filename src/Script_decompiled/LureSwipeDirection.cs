/// <summary>
/// Four lure swipe directions, with Up as zero.
/// </summary>
public enum LureSwipeDirection
{
	Up,
	Down,
	Left,
	Right
}
