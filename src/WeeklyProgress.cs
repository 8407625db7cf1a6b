/*
 * Draws one step of a weekly progress track by comparing its zero-based index with the current
 * step. Past steps hide the number and show a finished or unfinished marker. The current step
 * shows its number, or only the finished marker once it is done. Future steps show their number
 * only.
 */
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class WeeklyProgress : MonoBehaviour
{
    [SerializeField]
    private Image imgBack;
    [SerializeField]
    private Text txtNum;
    [SerializeField]
    private GameObject finishGo;
    [SerializeField]
    private GameObject unfinishGo;
    [SerializeField]
    private Sprite sprNow;
    [SerializeField]
    private Sprite sprNotNow;

    public void Init(int num, int nowNum, bool isFinish)
    {
        imgBack.sprite = num == nowNum ? sprNow : sprNotNow;
        if (num < nowNum)
        {
            imgBack.sprite = sprNotNow;
            txtNum.gameObject.SetActive(false);
            finishGo.SetActive(isFinish);
            unfinishGo.SetActive(!isFinish);
        }
        else if (num == nowNum)
        {
            imgBack.sprite = sprNow;
            // The number is shown as index + 1, so step 0 reads "1".
            txtNum.text = (num + 1).ToString();
            txtNum.gameObject.SetActive(!isFinish);
            finishGo.SetActive(isFinish);
            unfinishGo.SetActive(false);
        }
        else
        {
            imgBack.sprite = sprNotNow;
            txtNum.text = (num + 1).ToString();
            txtNum.gameObject.SetActive(true);
            finishGo.SetActive(false);
            unfinishGo.SetActive(false);
        }
    }
}
