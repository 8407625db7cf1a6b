/*
 * Fills three fixed item slots with the first three accounts of a weekly mail, passing each slot
 * its index 0, 1 or 2. The whole object is hidden when there are no accounts, and every slot past
 * the account count is hidden. For example, two accounts hide only the third slot.
 */
using System;
using UnityEngine;
using XLua;

[ReflectionUse]
[Hotfix]
public class WeekQiansan : MonoBehaviour
{

    [SerializeField]
    private GameObject ItemPrefab1;
    [SerializeField]
    private GameObject ItemPrefab2;
    [SerializeField]
    private GameObject ItemPrefab3;

    public void Init(MailWeeklyBack bean, WeeklyMeta weekly)
    {
        if (bean.accounts.Count < 1)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            if (bean.accounts.Count > 0)
            {
                ItemPrefab1.GetComponent<WeekItemPrefab>().Init(bean.accounts[0], 0, weekly);
            }

            if (bean.accounts.Count > 1)
            {
                ItemPrefab2.GetComponent<WeekItemPrefab>().Init(bean.accounts[1], 1, weekly);
            }
            else
            {
                ItemPrefab2.SetActive(false);
            }
            if (bean.accounts.Count > 2)
            {
                ItemPrefab3.GetComponent<WeekItemPrefab>().Init(bean.accounts[2], 2, weekly);
            }
            else
            {
                ItemPrefab3.SetActive(false);
            }
        
        }
    }
}
