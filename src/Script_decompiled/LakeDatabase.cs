/*
 * Builds Lake items from config list entries, each from its dictionary and list index.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class LakeDatabase : ItemDatabase<Lake>
{
	public const string TutorialLakeID = "lakeTutorial";

	public LakeDatabase(List<object> list, TackleBox config)
		: base(list, config)
	{
	}

	/// <summary>
	/// Type and config are ignored, so every entry becomes a plain Lake.
	/// </summary>
	protected override Lake MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		return new Lake(dict, index);
	}
}
