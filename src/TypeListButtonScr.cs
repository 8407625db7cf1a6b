/*
 * One selectable category tab. Init stores its type ID and textures and wires the click handler.
 * On a click it plays a sound and ignores the tap if the tab is already selected. Otherwise it
 * selects itself, calls otherButtonFunc so the owner can deselect the previous tab, and then
 * passes its type ID to buttonFunc.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TypeListButtonScr : MonoBehaviour {

    [SerializeField] private RawImage backImg;
    [SerializeField] private Button button;
    [SerializeField] private RawImage typeImg;

    [SerializeField] private Texture2D backTexture;
    [SerializeField] private Texture2D noSelectTexture;
    [SerializeField] private Texture2D selectTexture;

    public int typeID = 0;
    public void Init(int typeID, Texture2D noSelectTexture, Texture2D selectTexture, bool theFirstButton, Action<int> buttonFunc, Action<TypeListButtonScr> otherButtonFunc) {
        this.typeID = typeID;
        this.noSelectTexture = noSelectTexture;
        this.selectTexture = selectTexture;
        button.onClick.AddListener(()=> {
            MusicTool.Instance.PlaySound();
            // Selected state is read from the icon texture itself, so there is no separate flag to
            // keep in sync.
            if (typeImg.texture == selectTexture) { return; }
            ChangeImage(true);
            otherButtonFunc(this);
            buttonFunc(typeID);
        });
        ChangeImage(theFirstButton);
    }
    public void ChangeImage(bool select) {
        if (select) {
            typeImg.texture = selectTexture;
            backImg.texture = backTexture;
        } else {
            typeImg.texture = noSelectTexture;
            // Unselected tabs show no background texture at all.
            backImg.texture = null;
        }
    }
}
