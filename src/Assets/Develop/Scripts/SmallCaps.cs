/*
 * Renders text in small caps: runs of lowercase letters are uppercased and wrapped in a rich-text
 * size tag scaled by SmallCapsSize. The resulting markup is stored in the base Text, and the text
 * property returns it only while the mesh is being built. ReplaceText rebuilds the markup when the
 * text or the scaled size changes. ModifyMesh can then raise the lowercase letters' quads by a
 * fraction of the first line's height.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Text Small Caps")]
public class SmallCaps : Text, IMeshModifier
{
    /// <summary>
    /// Group 1 takes a run with no lowercase letters, and group 2 starts at a lowercase letter and
    /// runs until an uppercase letter or space. So "Hello World" splits into "H"/"ello" and "
    /// W"/"orld", followed by an empty match at the end.
    /// </summary>
    private const string RegexStr = "([^a-z]*)([^A-Z ]*)";

    private bool SizeDirty;

    public float SmallCapsSize = 0.8f;

    // this is sort of crappy, since it means the baseline can only be relevant to the initial fontsize.
    // i don't know what to do about this yet.
    public float SmallCapsBaselineOffset = 0;

    /// <summary>
    /// With a non-negative font size, -1 never equals the scaled size, so the first ReplaceText
    /// call always rebuilds.
    /// </summary>
    private int PreviousSmallCapsSize = -1;
    private float PreviousBaselineOffset;
    private string PreviousBaseText;
    public string BaseText;

    private bool returnFormattedText;

    public override string text
    {
        get
        {
            // Outside mesh generation, callers see the plain text, so reading text back returns
            // what was set rather than the markup.
            return returnFormattedText ? base.text : BaseText;
        }
        set
        {
            if (value == BaseText)
            {
                return;
            }
            BaseText = value;

            // we want to return the complicated text for layout purposes...
            // but we don't actually want to save it.
            ReplaceText();
        }
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        try
        {
            // Resetting the flag in finally means an exception during generation won't leave the
            // markup exposed through text.
            returnFormattedText = true;
            base.OnPopulateMesh(toFill);
        }
        finally
        {
            returnFormattedText = false;
        }
    }

    public void SetSizeDirty()
    {
        ReplaceText();
    }

    public override void SetLayoutDirty()
    {
        // this might be a bad idea..
        SetSizeDirty();
        // Recomputing first keeps the size tag in step with a changed fontSize before layout runs
        // again.
        base.SetLayoutDirty();
    }

    private void ReplaceText()
    {
        // if the text is the same and the sizes are the same..
        int smallCapsSize = (int)(fontSize * SmallCapsSize);
        // For example, fontSize 20 and SmallCapsSize 0.8 give 16, and "Hello" becomes
        // "H<size=16>ELLO</size>". If neither value changed, only a new baseline offset is
        // applied, by redoing the vertices.
        if (smallCapsSize == PreviousSmallCapsSize && BaseText == PreviousBaseText)
        {
            if (PreviousBaselineOffset != SmallCapsBaselineOffset)
            {
                PreviousBaselineOffset = SmallCapsBaselineOffset;
                // we only want to calculate this..
                SetVerticesDirty();
            }
            return;
        }

        PreviousBaselineOffset = SmallCapsBaselineOffset;
        PreviousSmallCapsSize = smallCapsSize;
        PreviousBaseText = BaseText;
        base.text = ParseText(e => e.ToUpper(), smallCapsSize);
    }

    private string ParseText(Func<string, string> smallCharsOperator, int smallCapsSize)
    {
        var regex = new Regex(RegexStr);
        MatchCollection matches = regex.Matches(BaseText);

        var builder = new StringBuilder("<size=");
        builder.Append(smallCapsSize);
        builder.Append(">");
        var smallStart = builder.ToString();
        builder.Length = 0;

        for (int i = 0, n = matches.Count; i < n; ++i)
        {
            Match match = matches[i];
            builder.Append(match.Groups[1].Value);
            var lowercaseRun = match.Groups[2].Value;
            if (lowercaseRun.Length <= 0)
            {
                continue;
            }

            builder.Append(smallStart);
            builder.Append(smallCharsOperator(lowercaseRun));

            builder.Append("</size>");
        }

        return builder.ToString();
    }

    [Obsolete]
    public void ModifyMesh(Mesh mesh)
    {
    }

    public void ModifyMesh(VertexHelper verts)
    {
        if (SmallCapsBaselineOffset == 0)
        {
            return;
        }

        UILineInfo[] lines = cachedTextGenerator.GetLinesArray();

        // The identity operator keeps lowercase letters in the markup so char.IsLower can find
        // them. Each character index is taken to own four vertices, one quad.
        var newText = ParseText(e => e, PreviousSmallCapsSize);
        int height = lines[0].height;
        var baselineOffset = new Vector3(0, height * SmallCapsBaselineOffset, 0);

        var vertex = new UIVertex();
        for (var i = 0; i < newText.Length; i++)
        {
            var c = newText[i];
            if (!char.IsLower(c))
            {
                continue;
            }
            for (var j = 0; j < 4; ++j)
            {
                verts.PopulateUIVertex(ref vertex, i * 4 + j);
                vertex.position += baselineOffset;
                verts.SetUIVertex(vertex, i * 4 + j);
            }
        }
    }
}
