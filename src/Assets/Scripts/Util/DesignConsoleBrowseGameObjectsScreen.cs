/*
 * Draws the hierarchy under a root game object as indented rows, each with an expand toggle, an
 * active toggle and an edit button. Rows are produced by a depth-first recursion, which descends
 * only into children that are both active and expanded. Expansion state lives in a list of lists,
 * keyed by depth and by the child's index among its siblings, not by the objects themselves. Edit
 * pushes the component browser for that object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleBrowseGameObjectsScreen : DesignConsoleScreen
	{
		/// <summary>
		/// Outer index is depth, inner index is sibling position; children at the same depth under
		/// different parents share one slot.
		/// </summary>
		private List<List<bool>> expanded = new List<List<bool>>();

		private GameObject Root;

		private GUIStyle textStyle, toggleStyle, buttonStyle;
        private float screenWidth, col1Width, col2Width, col3Width;

		public DesignConsoleBrowseGameObjectsScreen(string name, GameObject root) : base(name + " Configuration")
		{
			this.Root = root;
		}

		private void InitializeStyle()
		{
			if (this.textStyle == null)
			{
				this.textStyle = new GUIStyle(GUI.skin.label);
				this.textStyle.fontSize = (int)(12 * DesignConsoleControl.Scale);

				this.toggleStyle = new GUIStyle(GUI.skin.toggle);
				this.toggleStyle.fontSize = (int) (DesignConsoleControl.Scale * 14);
				var margin = (int) (6 * DesignConsoleControl.Scale);
				this.toggleStyle.margin = new RectOffset(margin, margin, margin, margin);
				this.buttonStyle = new GUIStyle(GUI.skin.button);
				this.buttonStyle.fontSize = (int)(14 * DesignConsoleControl.Scale);
				this.buttonStyle.margin = new RectOffset(margin, margin, margin, margin);
			}
		}

		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			// Unity's bool conversion is false once the root is destroyed, such as after a scene
			// change.
			if (this.Root)
			{
				this.InitializeStyle();

				GUILayout.BeginHorizontal();
				screenWidth = displayer.WindowRect.width * 0.85f;
				// Width is 85% of the window, split 3:1:1; a 1000-pixel window gives 510 for the
				// name column and 170 each for Active and Edit.
				col1Width = 3.0f * screenWidth / 5.0f;
				col2Width = col3Width = 1.0f * screenWidth / 5.0f;

				GUILayout.Label("Expand", textStyle, GUILayout.Width(col1Width));
				GUILayout.Label("Active", textStyle, GUILayout.Width(col3Width));
				GUILayout.Label("Edit", textStyle, GUILayout.Width(col2Width));
				GUILayout.EndHorizontal();
				this.DisplayCheckboxesForActivatedObjectsRecursively(displayer, this.Root, string.Empty, 0, 0);
			}
			else
			{
				DesignConsoleTextControl.DisplayOnce("You've left the scene or reloaded it. Your current configuration was lost.");
			}
		}

        private void DisplayCheckboxesForActivatedObjectsRecursively(DesignConsoleDisplayer displayer, GameObject go, string prefix, int level, int index)
        {
            GUILayout.BeginHorizontal();
            this.SetExpanded(level, index, GUILayout.Toggle(this.GetExpanded(level, index), prefix + go.name, this.toggleStyle, GUILayout.Width(col1Width)));
			// The toggle's result is written back on every GUI pass, so unchecking deactivates the
			// object immediately.
			go.SetActive(GUILayout.Toggle(go.activeSelf, "active", this.toggleStyle, GUILayout.Width(col3Width)));
			if (GUILayout.Button("edit", this.buttonStyle, GUILayout.Width(col2Width)))
            {
                displayer.PushScreen(new DesignConsoleBrowseComponentsScreen(go));
            }
            GUILayout.EndHorizontal();
            
            // A collapsed or inactive object hides its whole subtree.
            if (go.activeSelf && this.GetExpanded(level, index))
            {
                int i = 0;
                foreach (Transform t in go.transform)
                {
                    // Each level adds four spaces of indent, and i is the child's position under
                    // this parent.
                    this.DisplayCheckboxesForActivatedObjectsRecursively(displayer, t.gameObject, prefix + "    ", level + 1, i);
                    ++i;
                }
            }
		}

        private bool GetExpanded(int level, int index)
        {
            // Out-of-range positions read as collapsed without growing the lists.
            return (this.expanded.Count > level) && (this.expanded[level].Count > index) && this.expanded[level][index];
        }

        private void SetExpanded(int level, int index, bool value)
        {
            // Missing levels and positions are padded with collapsed entries before the write, so
            // any depth and index can be set.
            while (this.expanded.Count <= level)
                this.expanded.Add(new List<bool> ());

            var list = this.expanded[level];
            while (list.Count <= index)
                list.Add(false);

            this.expanded[level][index] = value;
        }
	}
}
