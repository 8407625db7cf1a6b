using UnityEngine;
using XLua;

/// <summary>
/// A guide popup of the flowers screen: a frame on the flower the step points at and a hand.
/// Steps 4 and 7 open that flower's detail, step 3 collects the timed pieces, step 5 (in the
/// detail) upgrades; the others only explain. Steps 2, 3 and 6 are marked passed here; 4, 5 and 7
/// are marked by the screen when their action is done.
/// </summary>
[Hotfix]
[ReflectionUse]
public class FlowerPopup : MonoBehaviour
{
    public int flowerId;
    public int guideStep;

    [SerializeField] private RectTransform target;
    [SerializeField] private RectTransform hand;

    //目标花格位置（按格子序号算，不含边距）
    public void setPosition(float x, float y)
    {
        target.anchoredPosition = new Vector2(x, y);
    }

    public void setHandPosition(float x, float y)
    {
        hand.anchoredPosition = new Vector2(x, y);
    }

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        FlowersPanel panel = FlowersPanel.instance;
        switch (guideStep)
        {
            case 2:
                FlowersPanel.updateGuideFlag(2);
                panel.openGuideStep(3);
                break;
            case 3:
                FlowersPanel.updateGuideFlag(3);
                panel.clickTimeButton();
                break;
            case 4:
            case 7:
                panel.openDetail(flowerId);
                break;
            case 5:
                FlowerDetail detail = panel.GetComponentInChildren<FlowerDetail>();
                if (detail != null) detail.upgrade();
                // The detail destroys this guide when the upgrade answer comes.
                return;
            case 6:
                FlowersPanel.updateGuideFlag(6);
                panel.openGuideStep(7);
                break;
        }
        // Step 7 stays on its flower until that detail opens; FlowersPanel removes it then.
        if (guideStep != 7)
        {
            Destroy(gameObject);
        }
    }
}
