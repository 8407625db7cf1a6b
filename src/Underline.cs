/*
 * Draws one underline per rendered line of a Text component by cloning a template object under the
 * text and sizing each clone to the summed glyph advances of that line's characters. Init clears
 * earlier clones before building new ones, so it can be called again whenever the text changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

/// <summary>
/// 文字划线
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class Underline : MonoBehaviour
{
    [SerializeField]
    Text way;

    [SerializeField]
    GameObject lineObj;//生成的线对象

    /// <summary>
    /// Clones created by the last Init call, kept so DestroyLine can remove them.
    /// </summary>
    List<GameObject> lines;

    public Underline()
    {
        lines = new List<GameObject>();
    }

    public void Init()
    {
        // Old underlines are removed first so repeated calls do not stack clones.
        DestroyLine();
        if(way.text.Length>0)
        {
            // Forces layout so cachedTextGenerator holds current line and character data before it
            // is read.
            Canvas.ForceUpdateCanvases();
            way.font.RequestCharactersInTexture(way.text, way.fontSize, FontStyle.Normal);

            var scale = (float)Screen.height / Screen.width; //screen高宽比
            // Converts generator positions to a 1920x1080 reference: at 1280x720 the ratio is
            // 0.5625, so dir = 1920/1280 = 1.5.
            var dir = scale >= (1080f / 1920f) ? 1920f / Screen.width : 1080f / Screen.height;
            for (int i = 0; i < way.cachedTextGenerator.lines.Count; i++)
            {
                UILineInfo info = way.cachedTextGenerator.lines[i];
                var start = info.startCharIdx; //当前行第一个字符的序号      
                // The last line has no successor, so its range runs to the end of the text.
                var end = i == way.cachedTextGenerator.lines.Count - 1 ? way.text.Length : way.cachedTextGenerator.lines[i + 1].startCharIdx; //下一行第一个字符的序号

                var width = GetTextWidth(start, end);
                var rt = Instantiate(lineObj, way.transform).GetComponent<RectTransform>();
                lines.Add(rt.gameObject);
                rt.gameObject.SetActive(true);
                // Places the line one font size below the first character's baseline, scaled by
                // dir; the next line then resets x to 0.
                rt.localPosition = new Vector2(0, way.cachedTextGenerator.characters[start].cursorPos.y * dir - way.fontSize);
                rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            }
        }       
    }

    /// <summary>
    /// Width is the sum of each character's advance from the font at the text's size, for indices
    /// start up to end minus one.
    /// </summary>
    private float GetTextWidth(int start, int end)
    {
        //设置下宽度
        var width = 0f;
        for (int i = start; i < end; i++)
        {
            way.font.GetCharacterInfo(way.text[i], out CharacterInfo info, way.fontSize);
            width += info.advance;
        }
        return width;
    }

    private void DestroyLine()
    {
        for(int i=0; i<lines.Count; i++)
        {
            Destroy(lines[i]);
        }
        lines.Clear();
    }

}
