/// <summary>
/// Sound categories, listed alphabetically from Ambience to UI.
/// </summary>
public enum SoundCategory
{
	Ambience,
	Gameplay,
	Master,
	Music,
	UI
}
