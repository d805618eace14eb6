using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Text All Caps")]
public class AllCaps : Text
{
#if UNITY_EDITOR
    protected override void OnValidate()
    {
        base.OnValidate();
        text = text;
    }
#endif

    public override string text
    {
        get { return base.text; }
        set
        {
            base.text = (value ?? string.Empty).ToUpper();
        }
    }
}
