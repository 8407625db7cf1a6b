using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One slot of the works wall: the number of the slot, and the player's design in it if any.
/// Clicking a design opens its info page.
/// </summary>
[Hotfix]
[ReflectionUse]
public class WorksCell : MonoBehaviour
{
    [SerializeField] private RawImage rawWorks;
    [SerializeField] private Text txtNum;
    [SerializeField] private GameObject emptyGo;
    [SerializeField] private Texture defaultTex;

    private Feed1Bean feed;

    public int Num { get; private set; }

    public void Init(Feed1Bean feed, int num)
    {
        this.feed = feed;
        Num = num;
        txtNum.text = num.ToString();
        emptyGo.SetActive(feed == null);
        rawWorks.gameObject.SetActive(feed != null);
        if (feed == null)
        {
            return;
        }
        rawWorks.texture = defaultTex;
        RemoteTextureManager.Instance.AddWorksPicSmallTask(string.Format("{0}_{1}", feed.works.userId, feed.works.missionId), rawWorks.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawWorks.texture = tex;
            }
        });
    }

    public void OnClick()
    {
        if (feed == null)
        {
            return;
        }
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<WorksInfoMgr>().Init(feed, DataCache.Instance.GetplayerInfo(feed.works.userId));
    }
}
