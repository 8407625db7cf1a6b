/*
 * Places furniture models in the shop scene slots held by a ShopViewCore, and keeps each slot's
 * bubble and label in step with what is shown. UpdateModelPlace hides every furniture object, then
 * walks view.modelSlotList twice. The first pass places free-standing items; exhibition stands
 * there also spawn child slots. The second pass places items that stack on a premise slot, copy a
 * linked slot's model, or both. Positions come from box casts against colliders, from named child
 * transforms of the premise model, or from stacking on top of the premise's size. Init must run
 * first, because every method reads and mutates the stored view.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ShopViewPlace : MonoBehaviour
{
    /// <summary>
    /// Supplies slotDic, modelSlotList, the camera, the bubble and label prefabs, and the metadata
    /// every method uses; it stays null until Init.
    /// </summary>
    ShopViewCore view;

    /// <summary>
    /// Tracks bubbles created for exhibition-stand child slots, so CleanBubbleAndLabel can find
    /// them by m_index / 10 and destroy them before a rebuild.
    /// </summary>
    List<HouseViewBubble> newBubbleList = new List<HouseViewBubble>();
    List<HouseViewLabel> newLabelList = new List<HouseViewLabel>();

    public void Init(ShopViewCore view)
    {
        this.view = view;
        // Clearing only forgets the tracked bubbles and labels; it does not destroy their
        // GameObjects.
        newBubbleList.Clear();
        newLabelList.Clear();
    }

    public void UpdateModelPlace()
    {

        //先隐藏所有家具
        foreach (Slot slot in view.slotDic.Values)
        {
            // Models are only hidden here. The placement methods below reactivate the ones they
            // position, and anything left hidden gets its bubble shown by UpdateBubbleAndLabel.
            if (slot.furnitureGo != null)
               slot.furnitureGo.SetActive(false);
        }

        //优先处理家具类的模型
        for (int i = 0; i < view.modelSlotList.Count; i++)
        {
            // The floor pass runs first so premise and link models have their final positions
            // before dependents read them. Count is re-read each iteration, so child slots
            // appended by UpdateExhibitionStand are also visited in this pass.
            UpdateModelPlace(view.modelSlotList[i],false);
        }

        for (int i = 0; i < view.modelSlotList.Count; i++)
        {
            // Dependent slots read the premise or link models placed in the first pass.
            UpdateModelPlace(view.modelSlotList[i], true);
        }
        UpdateBubbleAndLabel();
    }

    void UpdateBubbleAndLabel()
    {
        foreach (Slot slot in view.slotDic.Values)
        {
            if (slot.bubble != null)
            {
                // A bubble shows when the slot has no model or its model ended up hidden. A label
                // shows only when a model exists and still needs purchase. Labels are only updated
                // for slots that also have a bubble.
                slot.bubble.gameObject.SetActive(slot.furnitureGo == null||!slot.furnitureGo.activeSelf);
                if (slot.label != null)
                    slot.label.gameObject.SetActive(slot.furnitureGo != null && slot.needPurchase);
            }
        }
    }

    //type:true,家具  false地面
    void UpdateModelPlace(FurnitureSlot furnitureSlot,bool desktop)
    {
       
        Slot slot = null;
        // TryGetValue leaves slot null for a missing key, and slot is used right after, so every
        // index in modelSlotList must already be a key in slotDic.
        view.slotDic.TryGetValue(furnitureSlot.m_index, out slot);
        if (!desktop)
        {
            // Type 643 is routed to UpdateExhibitionStand, which also builds child slots from the
            // model's children.
            if (slot.furnitureGo != null && slot.furnitureMeta.FurnitureTypeId == 643)
            {
                UpdateExhibitionStand(furnitureSlot, slot);
            }
            else if (slot.furnitureGo!=null && slot.slotMeta.PremiseIconId == 0 && slot.slotMeta.LinkId == 0)
            {
                UpdateModelPlaceCommon(furnitureSlot, slot);
            }
        }
        else
        {
            //通常依赖关系
            if (slot.slotMeta.PremiseIconId > 0&& slot.slotMeta.LinkId <= 0)
            {
                // The bubble is repositioned even when this slot has no model yet.
                UpdatePremiseBubble(slot);
                // The premise and link part of this test repeats the outer one, so only the
                // furnitureGo check decides here.
                if(slot.furnitureGo != null && slot.slotMeta.PremiseIconId > 0 && slot.slotMeta.LinkId <= 0)
                    UpdateModelPlacePremise(furnitureSlot, slot);
            }

            //依赖关系加复制关系
            else if (slot.slotMeta.PremiseIconId > 0 && slot.slotMeta.LinkId > 0)
            {
                UpdateModelPremiseAndLink(furnitureSlot, slot);
            }

            //单纯的复制关系
            else if (slot.slotMeta.LinkId > 0)
            {
                // A link without a premise copies the linked model and places it like a
                // free-standing item.
                UpdateModelPlaceCorrelation(furnitureSlot, slot);
            }
        }

        
    }

    /// <summary>
    /// Places the stand, then turns its children named "zt1|…" or "zt2|height" into sub-slots
    /// indexed parent * 10 + n. For example, a stand at index 25 yields 251, 252 and so on.
    /// </summary>
    void UpdateExhibitionStand(FurnitureSlot furnitureSlot, Slot slot)
    {
        UpdateModelPlaceCommon(furnitureSlot, slot);

        int num = 1;
        // The children are snapshotted into a list so each one can be compared against all the
        // others with Exists.
        List<Transform> tList = new List<Transform>();
        foreach (Transform tf in slot.furnitureGo.transform)
        {
            tList.Add(tf);
        }

        foreach (Transform tf in tList)
        {
            // s[1] is read only for "zt2" names, so those names need a second part that
            // float.Parse accepts.
            string[] s = tf.name.Split('|');
            // A child is skipped when another child overlaps it on screen and is nearer in z.
            // Comparing a child with itself never matches, because IsOverlap needs a strictly
            // greater z.
            if (tList.Exists(x=>IsOverlap(tf,x)))
            {
               
                continue;
            }
            if (s[0]=="zt1"|| s[0] == "zt2")
            {
                //先只留一个槽位在父物体（target）里
               if(num== 1)
                {
                    // On the first accepted child, the sub-slots from an earlier call are removed.
                    // Integer division means parent 25 clears indices 250 to 259 from
                    // modelSlotList, and CleanBubbleAndLabel clears their bubbles and labels.
                    view.modelSlotList.RemoveAll(x => x.m_index / 10 == furnitureSlot.m_index);
                    //清理掉bubble和label
                    CleanBubbleAndLabel( furnitureSlot.m_index);
                }
               
                // Each sub-slot is a new FurnitureSlot component on this GameObject: a centered 3
                // × 3 footprint whose height is 3 unless a "zt2" name supplies one.
                FurnitureSlot fs = gameObject.AddComponent<FurnitureSlot>();
                fs.m_index = furnitureSlot.m_index * 10 + num;
                num++;
                fs.m_width = 3;
                fs.m_length = 3;
                fs.m_height = (s[0] == "zt2" ? float.Parse(s[1]) : 3);
                fs.m_align = FurnitureSlot.EAlignment.Center;
              
                view.modelSlotList.Add(fs);
                // Renaming the child to the sub-slot index is what lets PosFromPoint later find it
                // with Find(m_index.ToString()).
                tf.name = fs.m_index.ToString();

                Slot thisSo = new Slot();
                thisSo.slot = fs;
                thisSo.slotMeta = view.typeIconMeta.GetSlot(fs.m_index);
                thisSo.noShadow = fs.NoShadow;
                thisSo.isFlip = fs.isFlip;
                // When the index already exists, the placed model, its meta and the purchase flag
                // carry over, so a stand rebuild keeps what was placed there.
                if (!view.slotDic.ContainsKey(fs.m_index))
                    view.slotDic.Add(fs.m_index, thisSo);
                else
                {
                    thisSo.furnitureGo = view.slotDic[fs.m_index].furnitureGo;
                    thisSo.furnitureMeta = view.slotDic[fs.m_index].furnitureMeta;
                    thisSo.needPurchase = view.slotDic[fs.m_index].needPurchase;
                    view.slotDic[fs.m_index] = thisSo;
                }
                   
                Slot thisslot = thisSo;
                // The bubble and label are anchored at the child's world position, not at the new
                // component's transform.
                CreateBubble(thisslot, new Vector3(tf.position.x, tf.position.y, tf.position.z));
                Slot label = thisSo;
                CreateLabel(label, new Vector3(tf.position.x,tf.position.y, tf.position.z));
            }

           
        }
    }

    bool IsOverlap(Transform tfMain,Transform tf)
    {
        Vector3 screenPoint = view.sceneCamera.WorldToViewportPoint(tfMain.position);
        Vector3 screenPoint1 = view.sceneCamera.WorldToViewportPoint(tf.position);
        // Both points are in viewport space (0..1). They overlap when within 0.055 in x and 0.075
        // in y and tfMain lies farther in world z. For example, (0.50, 0.40) against (0.53, 0.45)
        // counts as overlapping only if tfMain.z is greater.
        if (screenPoint.x > screenPoint1.x - 0.055f && screenPoint.x < screenPoint1.x + 0.055f && screenPoint.y > screenPoint1.y - 0.075f && screenPoint.y < screenPoint1.y + 0.075f && tfMain.position.z > tf.position.z)
        {
           
            return true;
        }
        return false;
    }

    void CreateBubble(Slot s, Vector3 pos3)
    {
            var c = GameObject.Instantiate<HouseViewBubble>(view.bubble0, view.houseRt);
            newBubbleList.Add(c);
            Vector3 screenPoint = view.sceneCamera.WorldToViewportPoint(pos3);
            // Maps viewport 0..1 onto a centered 1296 × 1080 space: (0.5, 0.5) gives (0, 0), and
            // (1, 1) gives (648, 540).
            var screenPointToPos = new Vector2(screenPoint.x * 1296 - 648, screenPoint.y * 1080 - 540);
            c.Init(s.slot.m_index, screenPointToPos, view, view.typeIconMeta.MissionScene,1);

            //棋友是否需要购买
            var b = view.missionMeta.MissionId == 10001 ? true : !s.needPurchase;
            c.UpdateImage(false, b,false);
            c.gameObject.SetActive(true);
            s.bubble = c;
    }

    void CreateLabel(Slot s, Vector3 pos3)
    {
        var l = GameObject.Instantiate<HouseViewLabel>(view.lable0, view.houseRt);
        newLabelList.Add(l);
        Vector3 screenPoint = view.sceneCamera.WorldToViewportPoint(pos3);
        var screenPointToPos = new Vector2(screenPoint.x * 1296 - 648, screenPoint.y * 1080 - 540);
        l.Init(s.slot.m_index, screenPointToPos,1);
        s.label = l;
    }

    void CleanBubbleAndLabel(int index)
    {
        // Matching on m_index / 10 catches every sub-slot of the stand. Each entry leaves the list
        // before its GameObject is destroyed.
        List<HouseViewBubble> hList = newBubbleList.FindAll(x => x.m_index / 10 == index);
        for (int i = 0; i < hList.Count; i++)
        {
            newBubbleList.Remove(hList[i]);
            Destroy(hList[i].gameObject);
        }

        List<HouseViewLabel> lList = newLabelList.FindAll(x => x.m_index / 10 == index);
        for (int i = 0; i < lList.Count; i++)
        {
            newLabelList.Remove(lList[i]);
            Destroy(lList[i].gameObject);
        }
    }

    void UpdateModelPlaceCommon(FurnitureSlot furnitureSlot, Slot slot)
    {

        Quaternion slotRot = furnitureSlot.transform.rotation;
        Vector3 slotPos = furnitureSlot.transform.position;
        slot.furnitureGo.transform.rotation = slotRot;
        // Center alignment puts the model straight on the slot position with no box casts.
        if (furnitureSlot.m_align == FurnitureSlot.EAlignment.Center)
        {
            //特殊对齐方式：居中
            slot.furnitureGo.transform.position = slotPos;
            slot.furnitureGo.SetActive(true);
            return;
        }
        float padding = 0.04f;
        //基础偏移, 由于家具中心点都不在底部, 所以额外偏移半个高度
        Vector3 basicOffset = new Vector3(0, slot.furnitureMeta.FurnitureSize.y * 0.5f, 0);
        //射线测试半范围, 射线测试以家具部分的中心点向家具前方测试
        Vector3 halfExtents = slot.furnitureMeta.FurnitureSize * 0.5f;
        // The 0.04 reduction applies only when the half height exceeds it, so halfExtents.y never
        // goes negative.
        if (halfExtents.y > padding)
        {
            halfExtents.y -= padding;
        }

        //以标准ShopScene下: 右-x 前-z 上-y
        Vector3 offset = Vector3.zero;
        //1.以槽位的中心点加上偏移基础位置, 为射线开始计算的出发点
        //以槽位对应的方位, 加上偏移基础位置, 为射线开始计算的出发点
        Vector3 offsetR = slotRot * Vector3.right * (furnitureSlot.m_width * 0.5f - halfExtents.x);
        Vector3 offsetF = slotRot * Vector3.forward * (furnitureSlot.m_length * 0.5f - halfExtents.z);
        // Alignments not listed here leave offset at zero, which falls to the else branch below.
        switch (furnitureSlot.m_align)
        {
            case FurnitureSlot.EAlignment.Right:
                offset = offsetR;
                break;
            case FurnitureSlot.EAlignment.RightFront:
                offset = offsetR + offsetF;
                break;
            case FurnitureSlot.EAlignment.Front:
                offset = offsetF;
                break;
            case FurnitureSlot.EAlignment.LeftFront:
                offset = -offsetR + offsetF;
                break;
            case FurnitureSlot.EAlignment.Left:
                offset = -offsetR;
                break;
            case FurnitureSlot.EAlignment.LeftBack:
                offset = -offsetR - offsetF;
                break;
            case FurnitureSlot.EAlignment.Back:
                offset = -offsetF;
                break;
            case FurnitureSlot.EAlignment.RightBack:
                offset = offsetR - offsetF;
                break;
        }

        float length = offset.magnitude;
        // Type 612, like a zero offset, skips the casts and snaps straight to slotPos + offset.
        if (length > Mathf.Epsilon && slot.furnitureMeta.FurnitureTypeId != 612)
        {
            Vector3 dir = offset / length;
            Vector3 start = slotPos + basicOffset;
            //射线中途, 遇到碰撞, 修正开始点的位置
            if (Physics.BoxCast(start, halfExtents, -dir, out RaycastHit hit, slotRot, length))
            {
                start -= dir * hit.distance;
                length += hit.distance;
            }
            else
            {
                start -= offset;
                length += length;
            }
            //射线检测最终落点, 遇到碰撞, 修正最终位置
            if (Physics.BoxCast(start, halfExtents, dir, out RaycastHit hit2, slotRot, length))
            {
                slot.furnitureGo.transform.position = start + dir * hit2.distance - basicOffset;
            }
            else
            {
                slot.furnitureGo.transform.position = slotPos + offset;
            }
        }
        else
        {
            slot.furnitureGo.transform.position = slotPos + offset;
        }
        slot.furnitureGo.SetActive(true);
    }

    void UpdatePremiseBubble(Slot slot)
    {
        Slot premiseSlot = null;
        // PremiseIconId is used as a slotDic key, so a premise names another slot's index.
        view.slotDic.TryGetValue(slot.slotMeta.PremiseIconId,out premiseSlot);
        if (premiseSlot!=null && premiseSlot.furnitureGo != null && premiseSlot.furnitureMeta.FurnitureTypeId != 643)
        {
            // The bubble floats 0.1 above the top of the premise model. Premises of type 643 are
            // excluded and use the bubble's base position instead.
            Vector3 pos = premiseSlot.furnitureGo.transform.position + new Vector3(0, premiseSlot.furnitureMeta.FurnitureSize.y + 0.1f, 0);
            slot.bubble.adjustBasePosition(pos, view.sceneCamera);
        }
        else
        {
            slot.bubble.resetBasePosition();
            if (slot.label != null)
                slot.label.resetBasePosition();
        }
    }


    private void UpdateModelPlacePremise(FurnitureSlot furnitureSlot, Slot slot)
    {
        Slot premiseSlot = null;
        // premiseSlot is used below without a null check, so PremiseIconId must be a key in
        // slotDic on this path.
        view.slotDic.TryGetValue(slot.slotMeta.PremiseIconId,out premiseSlot);

        if (premiseSlot.furnitureGo != null)
        {
            // The model is activated before the placement method runs; PosFromPoint or
            // PosFromMultiplePoint may still destroy it.
            slot.furnitureGo.SetActive(true);
            if(premiseSlot.furnitureMeta.FurnitureTypeId==643)
            {
                PosFromPoint(furnitureSlot, slot, premiseSlot);
            }
            else if (slot.furnitureMeta.FurnitureTypeId == 636 || slot.furnitureMeta.FurnitureTypeId == 648)
            {
                // Types 636 and 648 spread over the premise's children when it has any, and
                // otherwise stack like other items.
                if (premiseSlot.furnitureGo.transform.childCount > 0)
                {
                    PosFromMultiplePoint(furnitureSlot, slot, premiseSlot);
                }
                else
                {
                    PosFromFrame(furnitureSlot, slot, premiseSlot);
                }
            }
            else
            {
                PosFromFrame(furnitureSlot, slot, premiseSlot);
            }
                
        }
        else
        {
            slot.furnitureGo.SetActive(false);
        }
    }

    void PosFromPoint(FurnitureSlot furnitureSlot, Slot slot, Slot preSlot)
    {
        // This finds the child that UpdateExhibitionStand renamed to this slot's index. If the
        // child is missing or CanModelPlaceIn refuses, the model is destroyed and the slot
        // emptied, so its bubble shows again.
        Transform tf = preSlot.furnitureGo.transform.Find(furnitureSlot.m_index.ToString());
        if (tf != null && view.shopViewModel.CanModelPlaceIn(slot.slotMeta.TypeIconId, slot.furnitureMeta))
        {
            slot.furnitureGo.transform.position = tf.position;
            slot.furnitureGo.transform.rotation = tf.rotation;
        }
        else
        {
            GameObject.Destroy(slot.furnitureGo);
            slot.furnitureMeta = null;
            slot.furnitureGo = null;
        }
    }

    /// <summary>
    /// The premise's first child positions the model itself; each remaining child gets a
    /// "CloneModel" copy under the model. For example, 4 premise children give toalChild 3: the
    /// model sits at child 0, with copies at children 1 to 3.
    /// </summary>
    void PosFromMultiplePoint(FurnitureSlot furnitureSlot, Slot slot, Slot preSlot)
    {
        if (!view.shopViewModel.CanModelPlaceIn(slot.slotMeta.TypeIconId, slot.furnitureMeta))
        {
            GameObject.Destroy(slot.furnitureGo);
            slot.furnitureMeta = null;
            slot.furnitureGo = null;
            return;
        }
        string parentName = "CloneModel";

        slot.furnitureGo.transform.position =    preSlot.furnitureGo.transform.GetChild(0).position;
        slot.furnitureGo.transform.rotation =   preSlot.furnitureGo.transform.GetChild(0).rotation;

        int toalChild = preSlot.furnitureGo.transform.childCount-1;
        Transform[] childArray = new Transform[toalChild];

        for (int k = 0; k < toalChild; k++)
        {
            childArray[k] = preSlot.furnitureGo.transform.GetChild(k+1);
        }
        int j = 0;

        List<Transform> tfList = new List<Transform>();

        // Existing CloneModel children are reused in order. Any beyond toalChild are collected for
        // removal.
        foreach (Transform tf in slot.furnitureGo.transform)
        {
            if (tf.gameObject.name == parentName)
            {
                if (j < toalChild)
                {
                    tf.position = childArray[j].position;
                    tf.rotation = childArray[j].rotation;
                    tf.localScale = Vector3.one;
                    // ModelObject receives the slot index and the furniture id; its flag is true
                    // only in mission 19998.
                    tf.GetComponent<ModelObject>().Init(slot.slot.m_index, slot.furnitureMeta.FurnitureId, view.missionMeta.MissionId == 19998 ? true : false);
                }
                else
                    tfList.Add(tf);
                j++;
            }
        }
        if (j < toalChild)
        {
            GameObject newT;

            // With no existing copy, the whole model serves as the template; otherwise an existing
            // CloneModel does. Either template is destroyed once the missing copies are made.
            if (j == 0)
                newT = UnityEngine.Object.Instantiate(slot.furnitureGo);
            else
                newT = UnityEngine.Object.Instantiate(slot.furnitureGo.transform.Find(parentName).gameObject);

            for (int k = j; k < toalChild; k++)
            {
                GameObject go = UnityEngine.Object.Instantiate(newT, childArray[k].position, childArray[k].rotation, slot.furnitureGo.transform);
                // Instantiate with a parent takes the world position and rotation, and the local
                // scale is then reset to one.
                go.transform.localScale = Vector3.one;
                go.GetComponent<ModelObject>().Init(slot.slot.m_index, slot.furnitureMeta.FurnitureId, view.missionMeta.MissionId == 19998 ? true : false);
                go.name = parentName;
            }
            GameObject.Destroy(newT);
        }
        else if (j > toalChild)
        {
            for (int i = 0; i < tfList.Count; i++)
            {
                GameObject.Destroy(tfList[i].gameObject);
            }
        }
    }
    
    void PosFromFrame(FurnitureSlot furnitureSlot, Slot slot, Slot preSlot)
    {
        // If more than one slot names this premise's TypeIconId as its own premise, each model
        // keeps its own slot's x and z and sits on top of the premise.
        if(view.slotDic.Values.ToList().FindAll(x=>x.slotMeta.PremiseIconId== preSlot.slotMeta.TypeIconId).Count > 1)
        {
            slot.furnitureGo.transform.position = new Vector3(furnitureSlot.transform.position.x, preSlot.furnitureGo.transform.position.y + preSlot.furnitureMeta.FurnitureSize.y, furnitureSlot.transform.position.z);
            slot.furnitureGo.transform.rotation = furnitureSlot.transform.rotation;

            // Clamping applies only to models narrower than half the premise. Example: premise 4
            // wide, model 1 wide gives an allowed distance of 1.5. At a distance of 2.0 to the
            // right, Translate moves it by −0.5. Translate works in local space, so the shift
            // follows the model's own x axis.
            if (slot.furnitureMeta.FurnitureSize.x * 2 < preSlot.furnitureMeta.FurnitureSize.x)
            {
                if(Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(preSlot.furnitureGo.transform.position.x, preSlot.furnitureGo.transform.position.z)) > Mathf.Abs(preSlot.furnitureMeta.FurnitureSize.x / 2 - slot.furnitureMeta.FurnitureSize.x / 2))
                {
                    if (slot.furnitureGo.transform.position.x > preSlot.furnitureGo.transform.position.x)
                    {
                        slot.furnitureGo.transform.Translate(-(Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(preSlot.furnitureGo.transform.position.x, preSlot.furnitureGo.transform.position.z)) - preSlot.furnitureMeta.FurnitureSize.x / 2 + slot.furnitureMeta.FurnitureSize.x / 2), 0, 0);
                    }
                    else
                    {
                        slot.furnitureGo.transform.Translate(Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(preSlot.furnitureGo.transform.position.x, preSlot.furnitureGo.transform.position.z)) - preSlot.furnitureMeta.FurnitureSize.x / 2 + slot.furnitureMeta.FurnitureSize.x / 2, 0, 0);
                    }
                }
            }
        }
        else
        {
            // A single dependent sits centered on top of the premise.
            slot.furnitureGo.transform.position = preSlot.furnitureGo.transform.position + new Vector3(0, preSlot.furnitureMeta.FurnitureSize.y, 0);
            slot.furnitureGo.transform.rotation = furnitureSlot.transform.rotation;
        }
    }

    void UpdateModelPremiseAndLink(FurnitureSlot furnitureSlot, Slot slot)
    {
         Slot linkSlot = null;
        // linkSlot is used without a null check, so LinkId must be a key in slotDic.
        view.slotDic.TryGetValue(slot.slotMeta.LinkId,out linkSlot);

        if(linkSlot.furnitureGo != null)
        {
            if(slot.furnitureGo!=null)
            {
                UnityEngine.Object.Destroy(slot.furnitureGo);
                slot.furnitureGo = null;
            }
            // The model is a copy of the linked slot's model, and its ModelObject reports the
            // link's index and furniture id rather than this slot's.
            slot.furnitureGo = UnityEngine.Object.Instantiate(linkSlot.furnitureGo);
            slot.furnitureGo.SetActive(true);
            slot.furnitureMeta = linkSlot.furnitureMeta;
            slot.furnitureGo.GetComponent<ModelObject>().Init(linkSlot.slot.m_index, linkSlot.furnitureMeta.FurnitureId, view.missionMeta.MissionId == 19998 ? true : false);

            Slot premiseSlot = null;
            view.slotDic.TryGetValue(slot.slotMeta.PremiseIconId,out premiseSlot);
            // Without a placed premise, the copy is kept but hidden, so UpdateBubbleAndLabel shows
            // this slot's bubble.
            if (premiseSlot == null || premiseSlot.furnitureGo == null)
            {
                slot.furnitureGo.SetActive(false);
                return;
            }
            // Placement and x clamping follow PosFromFrame's branch for several dependents, but
            // apply here even when this is the premise's only dependent.
            slot.furnitureGo.transform.position = new Vector3(furnitureSlot.transform.position.x, premiseSlot.furnitureGo.transform.position.y + premiseSlot.furnitureMeta.FurnitureSize.y, furnitureSlot.transform.position.z);
            slot.furnitureGo.transform.rotation = furnitureSlot.transform.rotation;

            if (slot.furnitureMeta.FurnitureSize.x * 2 < premiseSlot.furnitureMeta.FurnitureSize.x)
            {
                if (Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(premiseSlot.furnitureGo.transform.position.x, premiseSlot.furnitureGo.transform.position.z)) > Mathf.Abs(premiseSlot.furnitureMeta.FurnitureSize.x / 2 - slot.furnitureMeta.FurnitureSize.x / 2))
                {
                    if (slot.furnitureGo.transform.position.x > premiseSlot.furnitureGo.transform.position.x)
                    {
                        slot.furnitureGo.transform.Translate(-(Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(premiseSlot.furnitureGo.transform.position.x, premiseSlot.furnitureGo.transform.position.z)) - premiseSlot.furnitureMeta.FurnitureSize.x / 2 + slot.furnitureMeta.FurnitureSize.x / 2), 0, 0);
                    }else
                    {
                        slot.furnitureGo.transform.Translate(Vector2.Distance(new Vector2(slot.furnitureGo.transform.position.x, slot.furnitureGo.transform.position.z), new Vector2(premiseSlot.furnitureGo.transform.position.x, premiseSlot.furnitureGo.transform.position.z)) - premiseSlot.furnitureMeta.FurnitureSize.x / 2 + slot.furnitureMeta.FurnitureSize.x / 2, 0, 0);
                    }
                }
            }
        }
        else if (slot.furnitureGo != null)
        {
            UnityEngine.Object.Destroy(slot.furnitureGo);
            slot.furnitureGo = null;
        }
    }

    void UpdateModelPlaceCorrelation(FurnitureSlot furnitureSlot, Slot slot)
    {
        Slot linkSlot = null;
        view.slotDic.TryGetValue(slot.slotMeta.LinkId,out linkSlot);

        if(linkSlot.furnitureGo != null)
        {
            if(slot.furnitureGo!=null)
            {
                UnityEngine.Object.Destroy(slot.furnitureGo);
                slot.furnitureGo = null;
            }
            slot.furnitureGo = UnityEngine.Object.Instantiate(linkSlot.furnitureGo);
            slot.furnitureMeta = linkSlot.furnitureMeta;
            slot.furnitureGo.GetComponent<ModelObject>().Init(linkSlot.slot.m_index, linkSlot.furnitureMeta.FurnitureId, view.missionMeta.MissionId == 19998 ? true : false);

            // The copy is positioned by aligned box casts like a free-standing item, and
            // UpdateModelPlaceCommon activates it.
            UpdateModelPlaceCommon( furnitureSlot, slot);
        }
        else if (slot.furnitureGo != null)
        {
            UnityEngine.Object.Destroy(slot.furnitureGo);
            slot.furnitureGo = null;
        }
    }
}
