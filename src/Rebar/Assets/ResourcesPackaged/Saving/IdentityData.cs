using System;

namespace Rebar.Saving
{
	/// <summary>Data with which to look up a save/user.</summary>
	[Serializable]
	public class IdentityData
	{
		// NOTE that these are public and mutable for backward compatiblity
		[Optional]
		public string Provider;
		[Optional]
		public string ID;
		[Optional]
		public string IdentityName;

		public IdentityData()
		{
		}

		public override string ToString ()
		{
			return string.Format ("[IdentityData: Provider={0}, ID={1}, IdentityName={2}]", Provider, ID, IdentityName);
		}

	}
}
