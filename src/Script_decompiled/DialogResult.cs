/// <summary>
/// Outcomes a dialog can report, from the user's answers to dismissal or destruction.
/// </summary>
public enum DialogResult
{
	Yes,
	No,
	Cancel,
	Escape,
	Dismissed,
	Destroyed
}
