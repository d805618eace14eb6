namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Linq;
	
	internal class DesignConsoleDictionaryEditorScreen : DesignConsoleEditorScreen
	{
		public DesignConsoleDictionaryEditorScreen(string name, IDictionary data, Type valueType)
			: base(name)
		{
			foreach (var key in data.Keys)
			{
				AddField(key.ToString(), valueType, () => data[key], value => data[key] = value);
			}
			
			var newItemKeyControl = new DesignConsoleTextFieldControl("New Key");
			AddControl(newItemKeyControl);
			
			AddButton("Add Item", parameters =>
			          {
				if (data.Contains(newItemKeyControl.Text))
				{
					newItemKeyControl.Text = string.Empty;
				} else {
					data[newItemKeyControl.Text] = CreateEmptyInstance(valueType);
					
					// Show new version of this screen (rebuilding controls is the only way to resize the arrays)
					parameters.Displayer.PopScreen();
					parameters.Displayer.PushScreen(new DesignConsoleDictionaryEditorScreen(name, data, valueType));
				}
			});
		}
	}
	
}
