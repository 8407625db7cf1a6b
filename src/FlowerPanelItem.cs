using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One flower of the flowers grid: its picture (grey until unlocked), stars, pieces against the
/// pieces needed and the red point when it can be upgraded. Clicking opens its detail.
/// </summary>
[Hotfix]
[ReflectionUse]
public class FlowerPanelItem : MonoBehaviour
{
    [SerializeField] private RawImage img;
    [SerializeField] private Material gray;
    [SerializeField] private Text proTxt;
    [SerializeField] private RectTransform proRect;
    [SerializeField] private GameObject redPoint;
    [SerializeField] private GameObject[] stars;

    private FlowerBean flower;

    public void init(FlowerBean flower)
    {
        bool first = this.flower == null || this.flower.id != flower.id;
        this.flower = flower;
        if (first)
        {
            img.texture = FlowersPanel.LoadImg(flower.id + string.Empty, "jpg");
        }
        img.material = flower.star == 0 ? gray : null;
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < flower.star);
        }
        // As in FlowerDetail: five stars has no next goal, and the bar is 292 wide when full.
        if (flower.star == 5)
        {
            proTxt.text = flower.piece + " / --";
            proRect.sizeDelta = new Vector2(292, proRect.sizeDelta.y);
        }
        else
        {
            proTxt.text = flower.piece + " / " + flower.pieceneed;
            proRect.sizeDelta = new Vector2(flower.pieceneed <= 0 || flower.piece > flower.pieceneed ? 292 : flower.piece * 292 / flower.pieceneed, proRect.sizeDelta.y);
        }
        redPoint.SetActive(flower.redpoint == 1 || (flower.star < 5 && flower.piece >= flower.pieceneed && flower.pieceneed > 0));
    }

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        FlowersPanel.instance.openDetail(flower.id);
    }
}
