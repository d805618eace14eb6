/*
 * Builds an editor screen for one configuration item by reflecting over its public instance
 * fields, sorted alphabetically by name, and adding one editable field for each.
 */
namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	using System.Reflection;
	
	internal class DesignConsoleConfigurationFileItemScreen : DesignConsoleEditorScreen
	{
		public DesignConsoleConfigurationFileItemScreen(string name, object item)
			: base(name)
		{
			// Enumerate fields sorted by name for easier browsing
			FieldInfo[] fields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			Array.Sort(fields, (a, b) => a.Name.CompareTo(b.Name));
			foreach (var field in fields)
			{
				AddField(item, field);
			}
		}
		
	}
	
}
