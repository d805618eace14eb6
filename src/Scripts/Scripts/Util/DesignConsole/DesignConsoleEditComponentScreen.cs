/*
 * Builds a console screen that shows and edits the public fields and properties of one Component
 * through reflection. The constructor wraps each member in a FieldOrProperty, which hides whether
 * reads and writes go through FieldInfo or PropertyInfo. OnGUI redraws every member on each call
 * and picks an editor from the shared FieldEditors table by the member's exact type, or for
 * reference types by the closest registered base type. Members with no match or no public setter
 * are shown read-only as name=value. Any exception while drawing one member is shown in red in its
 * place, so the rest still draw.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleEditComponentScreen : DesignConsoleScreen
	{
		/// <summary>
		/// Draws one member's control for the current GUI pass and writes the member back when the
		/// user changes it.
		/// </summary>
		public delegate void FieldEditor (DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member);

		public abstract class FieldOrProperty
		{
			public FieldOrProperty (Component component, MemberInfo info)
			{
				Component = component;
				MemberInfo = info;
			}
			
			public Component Component {get; private set;}
			public MemberInfo MemberInfo {get; private set;}
			
			public string Name { get { return MemberInfo.Name; } }
			public abstract Type Type {get;}
			public abstract object Value {get;set;}
			public abstract bool Settable {get;}
		}
		private class ActuallyField : FieldOrProperty
		{
			private FieldInfo field;
			public ActuallyField (Component component, FieldInfo info)
				: base (component, info) 
			{
				field = info;
			}
			public override Type Type { get { return this.field.FieldType; } }
			public override object Value 
			{ 
				get { return this.field.GetValue (Component); } 
				set { this.field.SetValue (Component, value); }
			}
			public override bool Settable {get {return true;}}
		}
		private class ActuallyProperty : FieldOrProperty
		{
			private PropertyInfo property;
			public ActuallyProperty (Component component, PropertyInfo info)
				: base (component, info)
			{
				property = info;
			}
			public override Type Type { get { return property.PropertyType; } }
			public override object Value 
			{ 
				get { return property.GetValue (Component, null); } 
				set { property.SetValue (Component, value, null); }
			}
			/// <summary>
			/// Only a public setter counts, so a property with a private setter or none is drawn
			/// read-only by the default editor.
			/// </summary>
			public override bool Settable { get { return property.GetSetMethod () != null; } }
		}

		private List<FieldOrProperty> members = new List<FieldOrProperty> ();
		private Component Component;
		
		//Add the names of any fields or properties you don't want in this list
		private HashSet<string> HiddenNames = new HashSet<string> ();
		private static readonly string[] DefaultHiddenNames = new string[] {"rigidbody", "rigidbody2D",
			"camera", "light", "animation", "constantForce", "renderer", "audio", "guiText",
			"networkView", "guiElement", "guiTexture", "collider", "collider2D", "hingeJoint",
			"particleEmitter", "particleSystem"};
		
		public DesignConsoleEditComponentScreen (Component component)
			: base (component.gameObject.name + ":" + component.GetType ().Name)
		{
			Component = component;

			// GetFields and GetProperties with no binding flags return only public members, so
			// non-public state never appears on this screen.
			var fields = component.GetType ().GetFields ();
			var props = component.GetType ().GetProperties ();
			
			foreach (var field in fields)
				members.Add (new ActuallyField (component, field));
			foreach (var prop in props)
				members.Add (new ActuallyProperty (component, prop));
			
			// Members with these names are still wrapped, but OnGUI skips them.
			HiddenNames.UnionWith (DefaultHiddenNames);
		}
		/// <summary>
		/// Public and static, so one table serves every screen and more types can be registered on
		/// it; exact type keys are tried first.
		/// </summary>
		public static readonly Dictionary<Type, FieldEditor> FieldEditors = new Dictionary<Type, FieldEditor> ()
		{
			{
				typeof (bool), (displayer, screen, member) => {
					var value = (bool)member.Value;
					var result = DesignConsoleToggleControl.DisplayOnce (member.Name, value);
					// Writes back only when the toggle changed, so a property setter is not called
					// on every GUI pass.
					if (result != value) { member.Value = result; }
				}
			}, 
			{
				typeof (string), (displayer, screen, member) => 
				{
					StringConvertibleTextFieldFieldEditor<string> (displayer, screen, member);
				}
			},
			{
				typeof (byte), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<byte> (displayer, screen, member);
				}
			},
			{
				typeof (char), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<char> (displayer, screen, member);
				}
			},
			{
				typeof (decimal), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<decimal> (displayer, screen, member);
				}
			},
			{
				typeof (double), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<double> (displayer, screen, member);
				}
			},
			{
				typeof (short), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<short> (displayer, screen, member);
				}
			},
			{
				typeof (int), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<int> (displayer, screen, member);
				}
			},
			{
				typeof (long), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<long> (displayer, screen, member);
				}
			},
			{
				typeof (sbyte), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<sbyte> (displayer, screen, member);
				}
			},
			{
				typeof (float), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<float> (displayer, screen, member);
				}
			},
			{
				typeof (ushort), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<ushort> (displayer, screen, member);
				}
			},
			{
				typeof (uint), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<uint> (displayer, screen, member);
				}
			},
			{
				typeof (ulong), (displayer, screen, member) =>
				{
					StringConvertibleTextFieldFieldEditor<ulong> (displayer, screen, member);
				}
			}
		};
		public override void OnGUI (DesignConsoleDisplayer displayer)
		{
			// Unity's object truth test is false once the component is destroyed, which replaces
			// the editors with a notice.
			if (Component) {
				foreach (var member in members) {
					if (HiddenNames.Contains (member.Name)) { continue; }
					
					try {
						FieldEditor fieldEditor = DefaultFieldEditor;
						//if a field isn't settable we don't want to find the nearest before it says it can't display
						//a GUI for it's type, if we could also set it then display_unknown_type_gui is fine.
						if (member.Settable && !FieldEditors.TryGetValue (member.Type, out fieldEditor)) {
							fieldEditor = DefaultFieldEditor;
							//we were unable to find an exact type match,
							//try to find a superclass's match (only for non-value types)
							if (!member.Type.IsValueType) {
								Type nearestType = null;
								foreach (var pair in FieldEditors) {
									if (!pair.Key.IsValueType && pair.Key.IsAssignableFrom (member.Type)) {
										// Keeps the most derived match, because a key replaces
										// nearestType only if it derives from it; with keys object
										// and Component, a Transform member would get the
										// Component editor.
										if (nearestType == null || nearestType.IsAssignableFrom (pair.Key)) {
											nearestType = pair.Key;
										}
									}
								}
								if (nearestType != null) {
									fieldEditor = FieldEditors [nearestType];
								}
							}
						}
						
						fieldEditor (displayer, this, member);
					} catch (Exception ex) {
						DesignConsoleTextControl.DisplayOnce (member.Name + "=<color=\"red\">" + ex.Message + "</color>", false);
					}
				}
			} else {
				DesignConsoleTextControl.DisplayOnce ("The component you were editing has been destroyed. Your current configuration was lost.", false);
			}
		}
		private void DefaultFieldEditor (DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member)
		{
			DesignConsoleTextControl.DisplayOnce (member.Name + "=" + member.Value, false);
		}
		
		private static void StringConvertibleTextFieldFieldEditor<T> (DesignConsoleDisplayer displayer, DesignConsoleEditComponentScreen screen, FieldOrProperty member) where T : IEquatable<T>
		{
			var value = (T)member.Value;
			var result = DesignConsoleTextFieldControl.DisplayOnce (member.Name, StringUtil.SafeToString (value));
			try {
				T n;
				// For reference types, the literal text "null" sets the member to null instead of
				// being converted.
				if (!typeof (T).IsValueType && result == "null") {
					n = default (T);
				} else {
					// Text that does not convert, such as "12a" for an int, throws here and is
					// logged, and the member keeps its value.
					n = (T)Convert.ChangeType (result, typeof (T));
				}
				// Writes only when the parsed value differs, so unchanged text does not call the
				// setter on each pass.
				if ((typeof (T).IsValueType && !n.Equals (value)) ||
				    (!typeof (T).IsValueType && !object.Equals (n, value))) { member.Value = n; }
			} catch (Exception e) {
				Debug.LogException (e);
			}
		}
	}
}
