/*
 * Edits a fish's name, description and every public FishExpression field, the latter through text
 * fields drawn each frame in OnGUI. Three parallel arrays share one index: the reflected field,
 * the text being edited, and the expression object read from that field at construction.
 */
using Rebar.Util.DesignConsole;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

internal class DesignConsoleTackleBoxFishScreen : DesignConsoleScreen
{
    private FieldInfo[] allFields;
    private String[] values;
    private Fish.FishExpression[] expressions;

    public DesignConsoleTackleBoxFishScreen(string name, Fish item) : base(name)
    {
        AddTextField("Name", item.Name, (value) =>
        {
            item.Name = value;
        });
        AddTextField("Description", item.Description, (value) =>
        {
            item.Description = value;
        });


        // GetType gives the runtime type, so public instance FishExpression fields declared on a
        // subclass are included as well.
        allFields = item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(field => field.FieldType == typeof(Fish.FishExpression)).ToArray();

        values = new string[allFields.Length];
        expressions = new Fish.FishExpression[allFields.Length];

        for (int i = 0; i < allFields.Length; i++) {
            expressions[i] = (Fish.FishExpression)allFields[i].GetValue(item);
            values[i] = expressions[i].Source;
        }
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);
        DesignConsoleTextControl.DisplayOnce("<b>Fish parameters</b>\nKey: <color=red>Invalid</color>, <color=cyan>Constant</color>: (value), Other\nVariables:\n  FishScale: 0-1\n  FishScaleFactor: 1-2\n  FishSize: 1, 2, or 3", false);
        for (int i = 0; i < values.Length; i++)
        {
          string label = allFields[i].Name;
          // After an edit the text is assigned to Source, so a mismatch here means Source did not
          // keep the typed text, which is shown as invalid.
          if (values[i] != expressions[i].Source)
          {
            label = "<color=red>" + label + "</color>";
          } else if (expressions[i].Expression.IsConstant) {
            label = "<color=cyan>" + label + "</color>: " + expressions[i].Expression.GetValue(null).ToString();
          }
          string value = DesignConsoleTextFieldControl.DisplayOnce(label, values[i]);
          if (value != values[i])
          {
              values[i] = value;
              expressions[i].Source = value;
          }
        }
    }
}
