/*
 * Lists every component on one game object, with an enable toggle where the component has one and
 * an edit button per row. It draws through Unity's immediate-mode GUI, so OnGUI rebuilds the whole
 * layout on every GUI event. Styles are created lazily on the first draw and scaled by
 * DesignConsoleControl.Scale. Edit pushes a component editor screen onto the displayer passed to
 * OnGUI.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleBrowseComponentsScreen : DesignConsoleScreen
	{
		private GameObject Go;
		private GUIStyle columnHeaderStyle, nonBehaviourComponentStyle, toggleStyle, buttonStyle;
		private float screenWidth, col1Width, col2Width;

		public DesignConsoleBrowseComponentsScreen(GameObject go) : base(go.name + " Components")
		{
			this.Go = go;
		}

		/// <summary>
		/// Called from OnGUI because GUI.skin is only usable during a GUI pass; the null check on
		/// columnHeaderStyle guards all four styles, since they are created together.
		/// </summary>
		private void InitializeStyle()
		{
			if (this.columnHeaderStyle == null)
			{
				this.columnHeaderStyle = new GUIStyle(GUI.skin.label);
				this.columnHeaderStyle.fontSize = (int)(12 * DesignConsoleControl.Scale);
				var margin = (int) (6 * DesignConsoleControl.Scale);
				this.nonBehaviourComponentStyle = new GUIStyle(this.columnHeaderStyle);
				this.nonBehaviourComponentStyle.fontSize = (int)(14 * DesignConsoleControl.Scale);
				this.nonBehaviourComponentStyle.margin = new RectOffset(margin, margin, margin, margin);

				this.toggleStyle = new GUIStyle(GUI.skin.toggle);
				this.toggleStyle.fontSize = (int) (DesignConsoleControl.Scale * 14);
				this.toggleStyle.margin = new RectOffset(margin, margin, margin, margin);
				this.buttonStyle = new GUIStyle(GUI.skin.button);
				this.buttonStyle.fontSize = (int)(14 * DesignConsoleControl.Scale);
				this.buttonStyle.margin = new RectOffset(margin, margin, margin, margin);
			}
		}

		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			// Unity's bool conversion is false once the object is destroyed, so a stale reference
			// falls through to the message below.
			if (this.Go)
			{
				this.InitializeStyle();

				GUILayout.BeginHorizontal();
				// Columns take 85% of the window, split 4:1; a 1000-pixel window gives 850, then
				// 680 for the name column and 170 for the edit column.
				screenWidth = displayer.WindowRect.width * 0.85f;
				col1Width = 4.0f * screenWidth / 5.0f;
				col2Width = 1.0f * screenWidth / 5.0f;

				GUILayout.Label("Enabled", columnHeaderStyle, GUILayout.Width(col1Width));

				// The header style is shared with the "Enabled" label, so the right alignment is
				// set only around this label and restored for the next frame.
				columnHeaderStyle.alignment = TextAnchor.MiddleRight;
				GUILayout.Label("Edit", columnHeaderStyle, GUILayout.Width(col2Width));
				columnHeaderStyle.alignment = TextAnchor.MiddleLeft;
				GUILayout.EndHorizontal();

				var components = Go.GetComponents<Component>();
				foreach (var component in components)
				{
					GUILayout.BeginHorizontal();

					// Behaviour, Renderer and Collider are the component kinds here with an
					// enabled flag to toggle; any other component gets a plain label.
					var behaviour = component as Behaviour;
					var renderer = component as Renderer;
					var collider = component as Collider;
					if (behaviour != null)
                        behaviour.enabled = GUILayout.Toggle(behaviour.enabled, behaviour.GetType().Name, this.toggleStyle, GUILayout.Width(col1Width));
					else if (renderer != null)
                        renderer.enabled = GUILayout.Toggle(renderer.enabled, renderer.GetType().Name, this.toggleStyle, GUILayout.Width(col1Width));
					else if (collider != null)
                        collider.enabled = GUILayout.Toggle(collider.enabled, collider.GetType().Name, this.toggleStyle, GUILayout.Width(col1Width));
					else
						GUILayout.Label(component.GetType().Name, nonBehaviourComponentStyle, GUILayout.Width(col1Width));
                        

					if (GUILayout.Button("edit", this.buttonStyle, GUILayout.Width(col2Width)))
					{
                        // A failing editor constructor is logged rather than thrown, so the row
                        // still reaches EndHorizontal and the layout stays balanced.
                        try
                        {
							displayer.PushScreen(new DesignConsoleEditComponentScreen(component));
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
					}

					GUILayout.EndHorizontal();
				}
			}
			else
			{
				DesignConsoleTextControl.DisplayOnce("The game object you were editing has been destroyed. Your current configuration was lost.");
			}
		}
	}
}
