/*
 * Holds what is known about one furniture slot: scene component, meta, placed model, bubble, label
 * and display flags.
 */
using UnityEngine;
using XLua;
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class Slot
{
    public HouseViewBubble bubble;
    public HouseViewLabel label;
    public FurnitureSlot slot;
    public GameObject furnitureGo;
    public TypeIconMeta.TypeIconSlot slotMeta;
    public FurnitureMeta furnitureMeta;
    public bool needPurchase;
    public bool noShadow;
    public bool isFlip;
}
