/*
 * Stretches each wrapped line of a UI Text to the full text width by shifting characters right
 * after each space. ModifyMesh reads the text generator's line and character layout.
 * CountCharactersWidth measures the non-space width of each line, and the leftover width is spread
 * over the gaps between words. Each character after a gap then has its four vertices moved by the
 * running offset. Lines that end in a newline, and the final line, keep their normal layout.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

[RequireComponent(typeof(Text))]
public class JustifiedText : MonoBehaviour, IMeshModifier
{
	/// <summary>
	/// Scales every running offset before it is applied; 1 applies it unchanged.
	/// </summary>
	private const float SpaceMultiplier = 1f;
	
    public void ModifyMesh(VertexHelper vertexHelper)
    {
        Text text = GetComponent<Text>();
        UILineInfo[] linesInfos = text.cachedTextGenerator.GetLinesArray();
        UICharInfo[] charInfos = text.cachedTextGenerator.GetCharactersArray();
        string textStr = text.text;


        float extentWidth = text.cachedTextGenerator.rectExtents.width;

        UIVertex vertex = new UIVertex();
        // Stops one line short because a line's end is taken from the next line's start.
        for (int i = 0; i < linesInfos.Length - 1; i++)
        {
            var lineInfo = linesInfos[i];
            var nextLineInfo = linesInfos[i + 1];

            var startPosition = lineInfo.startCharIdx;
            var endPosition = nextLineInfo.startCharIdx - 1;

            var lineStr = textStr.Substring(startPosition, endPosition - startPosition + 1);
            bool isNewLine = lineStr.EndsWith("\n");
            if (isNewLine)
            {
                continue;
            }

            var words = lineStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            //左右对齐，且不是换行
            var wordsWidth = CountCharactersWidth(textStr, charInfos, startPosition, endPosition);

            float spaceWidth;
            if (words.Length != 1)
            {
                // Example: width 200 and non-space width 140 over four words give 20 per gap.
                spaceWidth = (extentWidth - wordsWidth) / (words.Length - 1);
            }
            else
            {
                //如果只有一个字符的话，特殊处理
                spaceWidth = 0;
            }

            Vector3 vec3Space = Vector3.zero;
            for (int j = startPosition; j <= endPosition; j++)
            {
                if (textStr[j] == ' ')
                {
                    // Each space adds the gap width minus its own laid-out width, so later
                    // characters move only by the extra.
                    vec3Space.x += (spaceWidth - charInfos[j].charWidth);//累计行中所有空白距离
                }else if (vec3Space.x > 0)
                {
                    // Treats character j as owning mesh vertices j*4 through j*4+3.
                    int offset = j * 4;
                    for (int offsetIndex = (offset + 3), vertexIndex = offset; vertexIndex <= offsetIndex; vertexIndex++)
                    {
                        vertexHelper.PopulateUIVertex(ref vertex, vertexIndex);
                        vertex.position += vec3Space * SpaceMultiplier;
                        vertexHelper.SetUIVertex(vertex, vertexIndex);
                    }
                }
            }
        }
    }

    [Obsolete]
    public void ModifyMesh(Mesh mesh)
    {
    }

    private float CountCharactersWidth(string textChars,UICharInfo[] layoutChars, int start, int end)
    {
        float wordsWidth = 0f;
        for (int i = start; i <= end; i++)
        {
            if (textChars[i] != ' ')
            {
                wordsWidth += layoutChars[i].charWidth;
            }
        }
        return wordsWidth;
    }
}
