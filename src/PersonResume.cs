/*
 * Fills the résumé figures from a ResumeBean and starts remote picture loads for the most used
 * furniture and the most liked works. Each load is keyed by its slot's GameObject. OnDisable
 * cancels pending loads by the same keys, so a late picture is not applied after the block is
 * hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The résumé block of a user centre: the figures of info_resume, the most used furniture and the
/// most liked works.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PersonResume : MonoBehaviour
{
    [SerializeField] Text txtRegister;
    [SerializeField] Text txtDays;
    [SerializeField] Text txtTotalWorks;
    [SerializeField] Text txtStar5;
    [SerializeField] Text txtStar4;
    [SerializeField] Text txtStar5Block;
    [SerializeField] Text txtTopWorks;
    [SerializeField] Text txtUsedStock;
    [SerializeField] Text txtFans;
    [SerializeField] Text txtLiked;
    [SerializeField] Text txtReply;
    [SerializeField] List<RawImage> rimStocks;
    [SerializeField] List<RawImage> rimWorks;

    /// <summary>
    /// account is the player shown (null: the player's own); times are in milliseconds.
    /// </summary>
    public void Init(ResumeBean resume, AccountBean account, Action callback)
    {
        // registerTime counts milliseconds since the Unix epoch in UTC and is shown as a local
        // date.
        txtRegister.text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(resume.registerTime).ToLocalTime().ToString("yyyy-MM-dd");
        // One day is 86,400,000 ms, and the division drops partial days, so 1.5 days shows 1.
        txtDays.text = (resume.lifeTime / 86400000L).ToString();
        txtTotalWorks.text = resume.totalWorkCount.ToString();
        txtStar5.text = resume.star5WorkCount.ToString();
        txtStar4.text = resume.star4WorkCount.ToString();
        txtStar5Block.text = resume.star5WorkBlock.ToString();
        txtTopWorks.text = resume.topWorkCount.ToString();
        txtUsedStock.text = resume.usedStockCount.ToString();
        txtFans.text = resume.fansCount.ToString();
        txtLiked.text = resume.totalLiked.ToString();
        txtReply.text = resume.totalReply.ToString();
        // Each picture slot takes one entry; slots without an entry hide.
        for (int i = 0; i < rimStocks.Count; i++)
        {
            RawImage rim = rimStocks[i];
            // Stock entries are furniture ids kept as strings. An id with no FurnitureMeta hides
            // its slot, and a non-numeric entry makes int.Parse throw.
            FurnitureMeta meta = resume.mostUsedStocks != null && i < resume.mostUsedStocks.Count ? FurnitureMeta.Get(int.Parse(resume.mostUsedStocks[i])) : null;
            rim.gameObject.SetActive(meta != null);
            if (meta != null)
            {
                // rim is declared inside the loop, so each callback writes to its own slot.
                RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, rim.gameObject, tex => rim.texture = tex);
            }
        }
        for (int i = 0; i < rimWorks.Count; i++)
        {
            RawImage rim = rimWorks[i];
            bool has = resume.mostLikedWorks != null && i < resume.mostLikedWorks.Count;
            rim.gameObject.SetActive(has);
            if (has)
            {
                // Works entries are passed to the loader as they are, as picture keys.
                RemoteTextureManager.Instance.AddWorksPicSmallTask(resume.mostLikedWorks[i], rim.gameObject, tex => rim.texture = tex);
            }
        }
    }

    private void OnDisable()
    {
        // The texture manager may no longer exist, and then there is nothing to cancel.
        if (RemoteTextureManager.Instance == null)
        {
            return;
        }
        foreach (RawImage rim in rimStocks)
        {
            RemoteTextureManager.Instance.CancelTask(rim.gameObject);
        }
        foreach (RawImage rim in rimWorks)
        {
            RemoteTextureManager.Instance.CancelTask(rim.gameObject);
        }
    }
}
