/*
 * Shows one editable field per dictionary entry, reading and writing each value through its key,
 * plus a key text field and an "Add Item" button. Adding converts the typed text to the key type,
 * inserts a default value from CreateEmptyInstance, then replaces this screen with a rebuilt one
 * so the new entry gets a field.
 */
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
				// Key type is the first generic argument, e.g. int for Dictionary<int, Foo>;
				// non-generic dictionaries fall back to string.
				var keyType = data.GetType().IsGenericType ? data.GetType().GetGenericArguments()[0] : typeof(string);
				object newKey = keyType.IsEnum ? Enum.Parse(keyType, newItemKeyControl.Text) : Convert.ChangeType(newItemKeyControl.Text, keyType);
				// An existing key only clears the text box; the screen is not rebuilt.
				if (data.Contains(newKey))
				{
					newItemKeyControl.Text = string.Empty;
				} else {
					data[newKey] = CreateEmptyInstance(valueType);
					
					// Show new version of this screen (rebuilding controls is the only way to resize the arrays)
					parameters.Displayer.PopScreen();
					parameters.Displayer.PushScreen(new DesignConsoleDictionaryEditorScreen(name, data, valueType));
				}
			});
		}
	}
	
}
