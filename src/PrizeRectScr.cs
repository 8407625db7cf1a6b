/*
 * Fills one reward cell. Indices 1 to 4 use a built-in icon and a count with a localized unit. Any
 * other index loads a furniture thumbnail and shows the furniture's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class PrizeRectScr : MonoBehaviour
{
    [SerializeField]
    private List<Texture2D> imgList;

    [SerializeField]
    private RawImage img;

    [SerializeField]
    private Text text;

    public void Init(int index, int count, string furnitureName = null, string furnitureFileName = null)
    {
        switch (index)
        {
            case 1:
                // imgList is indexed from 0, so it needs at least four entries for cases 1 to 4.
                img.texture = imgList[index - 1];
                text.text = count + " " + TextContentMeta.GetText(11123);
                break;
            case 2:
                img.texture = imgList[index - 1];
                text.text = count + " " + TextContentMeta.GetText(11051);
                break;
            case 3:
                img.texture = imgList[index - 1];
                text.text = count + " " + TextContentMeta.GetText(11052);
                break;
            case 4:
                img.texture = imgList[index - 1];
                text.text = count + " " + TextContentMeta.GetText(11053);
                break;
            default:
                // count is not shown in this branch.
                RemoteTextureManager.Instance.AddFunitureSmallPicTask(furnitureFileName, img.gameObject, (Texture2D tex) =>
                {
                    img.texture = tex;
                });
                // Names over 11 characters keep the first 11 plus "..."; a 14-character name loses
                // its last 3.
                text.text = furnitureName.Length > 11 ? furnitureName.Remove(11, furnitureName.Length - 11) + "..." : furnitureName;
                break;
        }
    }

    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(img.gameObject);
        }
    }
}
