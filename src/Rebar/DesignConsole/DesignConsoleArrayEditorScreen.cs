namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	
	internal class DesignConsoleArrayEditorScreen : DesignConsoleEditorScreen
	{
		public DesignConsoleArrayEditorScreen(string name, Array data, Type elementType, Action<object> setter)
			: base(name)
		{
			for (int i = 0, l = data.Length; i < l; i++)
			{
				int idx = i;
				AddField("[" + idx + "]", elementType, () => data.GetValue(idx), value => data.SetValue(value, idx));
			}
			if (setter != null)
			{
				// Editable arrays have option to add item (with resize)
				AddButton("Add Item", parameters =>
				          {
					var newData = Array.CreateInstance(elementType, data.Length + 1);
					Array.Copy(data, newData, data.Length);
					newData.SetValue(CreateEmptyInstance(elementType), data.Length);
					setter(newData);
					// Show new version of this screen (rebuilding controls is the only way to resize the arrays)
					parameters.Displayer.PopScreen();
					parameters.Displayer.PushScreen(new DesignConsoleArrayEditorScreen(name, newData, elementType, setter));
				});
			}
		}
	}
}
