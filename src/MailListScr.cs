using System.Collections.Generic;
using UnityEngine;
using XLua;

/// <summary>
/// The mail list: one MailButtonScr a mail, copied from the template.
/// </summary>
[Hotfix]
[ReflectionUse]
public class MailListScr : MonoBehaviour
{
    /// <summary>
    /// Opening state shared with the mail screens: -1 waiting for a picture before showing, 1 show
    /// now, 0 shown.
    /// </summary>
    public static int isPopup = 0;

    [SerializeField]
    private MailButtonScr mailButton;

    private List<MailButtonScr> buttons = new List<MailButtonScr>();

    public void Init(List<MailBean> mails)
    {
        Clean();
        mailButton.gameObject.SetActive(false);
        for (int i = 0; i < mails.Count; i++)
        {
            MailButtonScr button = Instantiate(mailButton, transform);
            button.gameObject.SetActive(true);
            button.Init(mails[i]);
            buttons.Add(button);
        }
    }

    public void Clean()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            Destroy(buttons[i].gameObject);
        }
        buttons.Clear();
    }
}
