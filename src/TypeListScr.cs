/*
 * Builds the row of category tabs for a list of furniture type IDs and remembers the selected tab.
 * Init clears old tabs, sorts the IDs by each type's OrderBy and creates one tab per ID, with the
 * first one selected. Tab clicks go through changeTypeButton, which deselects the previous tab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
public class TypeListScr : MonoBehaviour {
    [SerializeField] private List<Texture2D> noSelectTextureList;
    [SerializeField] private List<Texture2D> selectTextureList;
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject typePrefab;

    private TypeListButtonScr nowTypeButton;

    public void Init(List<int> typeList, Action<int> buttonFunc) {

        int childCount = content.childCount;
        for (int i = 0; i < childCount; i++) {
            // Removing child 0 each time works because DestroyImmediate detaches it at once,
            // shifting the rest down.
            DestroyImmediate(content.GetChild(0).gameObject);
        }

        typeList = typeList.OrderBy(x => FurnitureTypeMeta.Get(x).OrderBy).ToList();

        for(int i = 0; i < typeList.Count; i++) {
            // Texture index is derived from the type ID, e.g. 603 % 600 - 1 = 2.
            int imgID = typeList[i] % 600 - 1;

            if(i == 0) {
                nowTypeButton = Instantiate(typePrefab, content).GetComponent<TypeListButtonScr>();
                nowTypeButton.Init(typeList[i], noSelectTextureList[imgID], selectTextureList[imgID], true, buttonFunc, changeTypeButton);
            } else {
                Instantiate(typePrefab, content).GetComponent<TypeListButtonScr>().Init(typeList[i], noSelectTextureList[imgID], selectTextureList[imgID], false, buttonFunc, changeTypeButton);
            }
        }


    }

    /// <summary>
    /// Called by the clicked tab after it has selected itself, so only the old tab needs
    /// deselecting.
    /// </summary>
    private void changeTypeButton(TypeListButtonScr nowTypeButton) {
        this.nowTypeButton.ChangeImage(false);
        this.nowTypeButton = nowTypeButton;
    }
}
