namespace Rebar.Sauron
{
	/// <summary>
	/// The app's version: 1.0.0 is the save records' app version 10000 (AldedexSaveManager).
	/// </summary>
	public static class AppVersion
	{
		public const string VersionNumber = "1.0.0";
		public const string BuildName = "Release";
		public const int BuildNumber = 588;
	}
}
