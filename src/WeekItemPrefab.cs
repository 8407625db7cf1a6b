/*
 * Fills one row of a weekly ranking list from an AccountBean: name, rank badge or number, level, a
 * scaled score, an optional portrait frame and a remotely loaded head image. Any pending head
 * download for the row is cancelled when it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class WeekItemPrefab : MonoBehaviour
{
    [SerializeField]
    private RawImage headImage;
    [SerializeField]
    private RawImage frameImg;
    [SerializeField]
    private GameObject ltText;
    [SerializeField]
    private Text rtText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text starText;
    [SerializeField]
    private GameObject one;
    [SerializeField]
    private GameObject two;
    [SerializeField]
    private GameObject three;

    public void Init(AccountBean userbean, int index, WeeklyMeta weekly)
    {
        nameText.text = userbean.name;
        // index is the zero-based rank. Ranks 0 to 2 show their own badge object; every other rank
        // shows the numeric text instead.
        switch (index)
        {
            case 0:
                ltText.SetActive(false);
                one.SetActive(true);
                two.SetActive(false);
                three.SetActive(false);
                break;
            case 1:
                ltText.SetActive(false);
                one.SetActive(false);
                two.SetActive(true);
                three.SetActive(false);
                break;
            case 2:
                ltText.SetActive(false);
                one.SetActive(false);
                two.SetActive(false);
                three.SetActive(true);
                break;
            default:
                ltText.SetActive(true);
                one.SetActive(false);
                two.SetActive(false);
                three.SetActive(false);
                break;
        }

        // The rank number is written even when its text object is hidden.
        ltText.GetComponent<Text>().text = (index + 1).ToString();
        rtText.text = LevelPrizeMeta.GetLv(userbean.exp).ToString();
        // Score is value times 0.05 when WeekID is below 6, otherwise 0.01, with two decimals. A
        // value of 250 gives "12.50" for WeekID 3 and "2.50" for WeekID 6.
        starText.text = (userbean.value * (weekly.WeekID < 6 ? 0.05f : 0.01f)).ToString("0.00");

        // The frame is shown and loaded only for a positive frameId.
        frameImg.gameObject.SetActive(userbean.frameId > 0);
        if (userbean.frameId > 0)
        {
            frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(userbean.frameId).FramePic, ".png");
        }

        if (!string.IsNullOrEmpty(userbean.head))
        {
            RemoteTextureManager.Instance.AddPhotoPicTask(userbean.head, headImage.gameObject, tex =>
            {
                // Keeps the current texture when the download returns null or a texture named
                // "none".
                if (tex != null && tex.name != "none")
                {
                    headImage.texture = tex;
                }
            });
        }
    }

    private void OnDisable()
    {
        // Cancels the head download keyed by headImage's GameObject; it is skipped if the manager
        // instance is null.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(headImage.gameObject);
        }
    }
}
