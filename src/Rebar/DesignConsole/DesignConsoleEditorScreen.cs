/*
 * Builds console controls for editing values reached by reflection, choosing a control from each
 * value's type and whether it has a setter. The member overloads of AddField and AddProperty
 * reduce fields and properties to a name, type, getter, setter and optional range, then hand them
 * to the core AddField. Arrays, lists, dictionaries and class instances get buttons whose context
 * is an object array of name, getter, element type, setter and collection type; the Browse methods
 * read it back by those positions and push a nested editor screen. Button titles are stored as
 * functions and recomputed in OnAppear, so item counts stay current.
 */
namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Collections;
	using System.Reflection;
	
	public abstract class DesignConsoleEditorScreen : DesignConsoleScreen
	{
		/// <summary>
		/// Maps each browse button to the function that computes its title; created on first use
		/// and left null when no such button exists, which OnAppear checks.
		/// </summary>
		private Dictionary<DesignConsoleButtonControl, Func<string>> RenamableButtons;
		
		public DesignConsoleEditorScreen (string name) : base(name) { }
		
		// Automatically dynamically updates button title to reflect current state
		// e.g. list editor adds list size and element name
		private void AddCollectionButton(Func<string> title, DesignConsoleButtonControl.ClickWithParameters callback, object context)
		{
			if (RenamableButtons == null)
			{
				RenamableButtons = new Dictionary<DesignConsoleButtonControl, Func<string>>();
			}
			var button = new DesignConsoleButtonControl(title(), callback, context);
			AddControl(button);
			RenamableButtons[button] = title;
		}
		/// <summary>
		/// Re-evaluates every stored title function, e.g. "Items (list of 2 items)" becomes "(list
		/// of 3 items)" after an item is added in place.
		/// </summary>
		public override void OnAppear ()
		{
			if (RenamableButtons != null)
			{
				foreach (var kvp in RenamableButtons)
				{
					kvp.Key.Title = kvp.Value();
				}
			}
		}
		
		protected void AddField(object item, FieldInfo field)
		{
			float fieldMin, fieldMax;
			// A RangeAttribute supplies slider bounds; without one both stay NaN, which selects
			// the unbounded controls in the core AddField.
			GetRange(field, out fieldMin, out fieldMax);
			
			Action<object> setter;
			// Readonly fields get a null setter, so scalar values are shown as plain text instead
			// of an editor.
			if (field.IsInitOnly)
				setter = null;
			else
				setter = value => field.SetValue(item, value);
			
			AddField(field.Name, field.FieldType, () => field.GetValue(item), setter, fieldMin, fieldMax);
		}
		
		protected void AddProperty(object item, PropertyInfo property)
		{
			float fieldMin, fieldMax;
			GetRange(property, out fieldMin, out fieldMax);
			
			Func<object> getter;
			// GetGetMethod and GetSetMethod without arguments return only public accessors, so a
			// private setter leaves the value read-only here.
			if (property.GetGetMethod () != null)
			{
				getter = () => property.GetGetMethod ().Invoke(item, new object[0]);
			} else {
				getter = null;
			}
			
			Action<object> setter;
			if (property.GetSetMethod () != null)
			{
				setter = value => property.GetSetMethod ().Invoke(item, new object[] { value });
			} else {
				setter = null;
			}
			
			AddField(property.Name, property.PropertyType, getter, setter, fieldMin, fieldMax);
		}
		
		/// <summary>
		/// Check order matters: collections are tested before the setter, so read-only collections
		/// stay browsable; then null setter means text, then the editable primitives, then classes
		/// as browse buttons, and any other value type as text with its type name.
		/// </summary>
		protected void AddField(string name, Type type, Func<object> getValue, Action<object> setter, float min = float.NaN, float max = float.NaN)
		{
			if (type.IsArray)
			{
				// The getter is called inside the title, so the reported length follows the array
				// currently held, e.g. "Scores (array of 4 items)".
				AddCollectionButton(() => name + (getValue() != null ? " (array of " + ((Array)getValue()).Length + " items)" : " (null array)"),
				                    BrowseArray, new object[] { name, getValue, type.GetElementType(), setter } );
			} else if (typeof(IList).IsAssignableFrom(type)) {
				// Read once here; the list title below counts this captured instance, so it
				// follows in-place changes but not a different list stored through the setter.
				var data = (IList)getValue();
				
				// Find the type of the items in the list
				Type itemType;
				var genericArguments = type.GetGenericArguments ();
				// List<T> has one generic argument; a non-generic list falls back to its first
				// element's runtime type, then to object.
				if (genericArguments != null && genericArguments.Length == 1)
				{
					itemType = genericArguments[0];
				} else if (data.Count > 0)
				{
					itemType = data[0].GetType ();
				} else
				{
					itemType = typeof(object);
				}
				
				// When editing this list, pass the type of list.  It may not have been initialized
				AddCollectionButton(() => name + (data != null ? " (list of " + data.Count + " items)" : " (null list)"),
				                    BrowseList, new object[]{ name, getValue, itemType, setter, type } );
			} else if (typeof(IDictionary).IsAssignableFrom(type)) {
				var data = (IDictionary)getValue();
				
				// Find the type of the values in the dictionary
				Type valueType;
				var genericArguments = type.GetGenericArguments ();
				// Dictionary<K,V> has two generic arguments, and the value type is the second.
				if (genericArguments != null && genericArguments.Length == 2)
				{
					valueType = genericArguments[1];
				} else if (data.Count > 0)
				{
					valueType = data.Values.Cast<object>().First().GetType ();
				} else
				{
					valueType = typeof(object);
				}
				
				// Context positions must match the indices read back in BrowseDictionary.
				AddCollectionButton(() => name + (data != null ? " (dictionary of " + data.Count + " items)" : " (null dictionary)"),
				                    BrowseDictionary, new object[]{ name, getValue, valueType, setter, type } );
			} else if (setter == null) {
				AddText("<b>" + name + "</b>: " + getValue());
			} else if (type == typeof(string)) {
				AddTextField(name, () => (string)getValue() ?? string.Empty, value => setter(value));
			} else if (type == typeof(bool)) {
				AddToggle(name, (bool)getValue(), value => setter(value));
			} else if (type == typeof(float)) {
				// E.g. [Range(0, 1)] gives a fixed 0..1 slider; without a range the slider starts
				// from the current value.
				if (!Single.IsNaN(min))
				{
					AddSlider(name, min, max, () => (float)getValue(), value => setter(value));
				} else {
					AddDynamicRangeSlider(name, (float)getValue(), value => setter(value));
				}
			} else if (type == typeof(int)) {
				if (!Single.IsNaN(min))
				{
					// Bounds are truncated to int and slider output is rounded, e.g. 2.6 is stored
					// as 3.
					AddIntSlider(name, (int)min, (int)max, (int)getValue(), value => setter(Mathf.RoundToInt(value)));
				} else {
					// Without a range, integers are edited as text and parsed with
					// Convert.ToInt32.
					AddTextField(name, () => getValue().ToString(), value => setter(Convert.ToInt32(value)));
				}
			} else if (type.IsClass) {
				AddCollectionButton( () => {
					var title = name;
					// Inside array and list editors names are indices such as "[0]", so the
					// element's ToString is appended to tell elements apart.
					if (this is DesignConsoleArrayEditorScreen || this is DesignConsoleListEditorScreen)
					{
						title += " " + getValue();
					}
					return title;
				}, BrowseObject, new object[] { name, getValue } );
			} else {
				AddText("<b>" + name + "</b> (" + type + "): " + getValue());
			}
		}
		
		// Finishes adding button logic for arrays, lists and dictionaries
		protected void BrowseArray(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var context = (object[])parameters.Context;
			var name = (string)context[0];
			// A null array opens as an empty array of the element type without being stored; the
			// editor's "Add Item" then stores a new array through the setter.
			var data = (Array)((Func<object>)context[1])() ?? Array.CreateInstance((Type)context[2], 0);
			var elementType = (Type)context[2];
			var setter = (Action<object>)context[3];
			
			parameters.Displayer.PushScreen (new DesignConsoleArrayEditorScreen(WindowTitle + "->" + name, data, elementType, setter));
		}
		protected void BrowseList(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var context = (object[])parameters.Context;
			var name = (string)context[0];
			var data = (IList)((Func<object>)context[1])();
			var elementType = (Type)context[2];
			var setter = (Action<object>)context[3];
			var listType = (Type)context[4];
			
			parameters.Displayer.PushScreen (new DesignConsoleListEditorScreen(WindowTitle + "->" + name, data, elementType, setter, listType));
		}
		protected void BrowseDictionary(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var context = (object[])parameters.Context;
			var name = (string)context[0];
			var data = (IDictionary)((Func<object>)context[1])();
			var valueType = (Type)context[2];
			var setter = (Action<object>)context[3];
			var dictionaryType = (Type)context[4];
			
			// A null but writable dictionary is created from its parameterless constructor and
			// stored first; without such a constructor or a setter, nothing is opened.
			if (data == null && setter != null)
			{
				data = CreateEmptyInstance(dictionaryType) as IDictionary;
				if (data != null)
				{
					setter(data);
				}
			}
			if (data == null)
			{
				return;
			}
			
			parameters.Displayer.PushScreen (new DesignConsoleDictionaryEditorScreen(WindowTitle + "->" + name, data, valueType));
		}
		
		protected void BrowseObject(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var context = (object[])parameters.Context;
			var name = (string)context[0];
			var data = ((Func<object>)context[1])();
			
			// Screen titles chain parent and member names, e.g. "Root->Settings".
			parameters.Displayer.PushScreen (new DesignConsoleConfigurationFileItemScreen(WindowTitle + "->" + name, data));
		}
		
		protected static bool GetRange(MemberInfo field, out float min, out float max)
		{
			// Inherited attributes are ignored, and only the first RangeAttribute is used.
			var attributes = (RangeAttribute[])field.GetCustomAttributes(typeof(RangeAttribute), false);
			if (attributes.Length > 0)
			{
				min = attributes[0].min;
				max = attributes[0].max;
				return true;
			} else {
				min = max = float.NaN;
				return false;
			}
		}
		
		/// <summary>
		/// Create a new instance of type.
		/// Looks for a parameterless constructor - if it exists, creates new instance using that.
		/// If it doesn't, returns null. Value types are created with their default value.
		/// </summary>
		/// <returns>
		/// The empty instance.
		/// </returns>
		/// <param name='type'>
		/// Type.
		/// </param>
		protected static object CreateEmptyInstance(Type type)
		{
			// Reference types need a public parameterless constructor, so string returns null;
			// value types always get their default, e.g. 0 for int.
			if (type.IsClass)
			{
				var emptyConstructor = type.GetConstructor(Type.EmptyTypes);
				if (emptyConstructor != null)
				{
					return emptyConstructor.Invoke(new object[0]);
				}
				return null;
			} else {
				return Activator.CreateInstance(type);
			}
		}
	}
}
