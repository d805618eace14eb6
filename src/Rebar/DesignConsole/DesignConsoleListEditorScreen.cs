/*
 * Edits an IList element by element, with add, delete-item, create-empty and set-to-null actions.
 * Each structural change rebuilds the screen by popping it and pushing a new one. The possibly
 * replaced list is passed to the setter whenever the screen is hidden or popped.
 */
namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using System.Collections;
	
	public class DesignConsoleListEditorScreen : DesignConsoleEditorScreen
	{
		bool ItemDeletionEnabled = false;
		IList Data;
		Action<object> Setter;
		
		public DesignConsoleListEditorScreen (string name, IList data, Type elementType, Action<object> setter, Type listType)
			: base (name) 
		{
			Data = data;
			Setter = setter;
			// The rebuilt screen gets Data rather than the constructor's data, so a newly created
			// or nulled list appears in it. The pop fires OnPop first, so the setter receives Data
			// before the new screen shows.
			Action<DesignConsoleButtonControl.ButtonClickParameters> repushScreen = parameters =>
			{
				parameters.Displayer.PopScreen();
				parameters.Displayer.PushScreen(new DesignConsoleListEditorScreen(name, Data, elementType, Setter, listType));
			};
			
			if (data == null)
			{
				AddText("List is null");
				AddButton("Create Empty List", parameters =>
				          {
					// listType must be an IList type with a parameterless constructor for this
					// cast and creation to work.
					var emptyList = (IList)Activator.CreateInstance(listType);
					Data = emptyList;
					repushScreen(parameters);
				});
			} else {
				for (int i = 0, l = data.Count; i < l; i++)
				{
					int idx = i;
					AddField("[" + idx + "]", elementType, () => data[idx], value => data[idx] = value);
					
					AddGroup( () => ItemDeletionEnabled,
							 new DesignConsoleButtonControl("Delete [" + idx + "]", parameters =>
					           {
								// Deleting shifts later indices, so the screen is rebuilt to give
								// every field and button fresh index captures.
								Data.RemoveAt(idx);
								repushScreen(parameters);
							})
					         );
				}
				
				AddButton("Add Item", parameters =>
				          {
					data.Add(CreateEmptyInstance(elementType));
					// Show new version of this screen (rebuilding controls is the only way to resize the arrays)
					repushScreen(parameters);
				});
				AddButton("Delete list (set to null)", parameters =>
				          {
					Data = null;
					repushScreen(parameters);
				});
				
				AddToggle ("Enable Item Deletion", false, (bool b) => ItemDeletionEnabled = b);
			}
		}
		
		/// <summary>
		/// Handing Data to the setter here and on hide makes a created or nulled list reach the
		/// owner, since those actions only replace the Data field.
		/// </summary>
		public override void OnPop ()
		{
			if (Setter != null)
			{
				Setter(Data);
			}
		}
		
		public override void OnHide ()
		{
			if (Setter != null)
			{
				Setter(Data);
			}
		}
	}
}
