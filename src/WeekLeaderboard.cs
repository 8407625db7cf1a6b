using UnityEngine;
using XLua;

[ReflectionUse]
[Hotfix]
public class WeekLeaderboard : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private GameObject line;

    /// <summary>
    /// Lists players two per row. Each even index creates one prefab row holding a pair, and a line
    /// is added after every row except the last. For example, 5 accounts give 3 rows and 2 lines,
    /// and the last row's second slot is hidden.
    /// </summary>
    public void Init(MailWeeklyBack bean,WeeklyMeta weekly)
    {
        for (int i = 0; i < bean.accounts.Count; i++)
        {
            if (i % 2 == 0)
            {
                GameObject go1 = Instantiate(itemPrefab, GetComponent<Transform>());
                if (i <= bean.accounts.Count - 2)
                {
                    GameObject line1 = Instantiate(line, GetComponent<Transform>());
                }

                // The prefab must contain at least two WeekItemPrefab children. The first takes
                // account i and the second takes account i+1. Inactive ones count: the mail is
                // built before its popup is shown.
                var goo = go1.GetComponentsInChildren<WeekItemPrefab>(true);
                goo[0].Init(bean.accounts[i], i, weekly);
                if (i >= bean.accounts.Count - 1)
                {
                    goo[1].gameObject.SetActive(false);
                }
                else
                {
                    goo[1].Init(bean.accounts[i + 1], i+1, weekly);
                }
            
            }
        }
    }
}
