/*
 * Lays out the left-side buttons from a map of which names to show. InitIconShow records each
 * button's visibility, seeding defaults on first use. Init splits the map into shown and hidden
 * names, returns early if the shown list equals the previous one, hides the hidden buttons and
 * stacks the shown ones down from y 0. Gaps depend on the previous button's height, and the two
 * Act buttons move into a second column when the stack would outgrow
 * RateAdaptation.Instance.GameHeight. Every name used must match an entry in leftIconList.
 */
using XLua;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

   
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FirstUIIconChange : MonoBehaviour
{

    public List<RectTransform> leftIconList;//左边表情的集合
    /// <summary>
    /// Number of shown buttons after the last Init that changed the layout.
    /// </summary>
    [SerializeField] public int count;
    private List<string> IconTypeNew;
    /// <summary>
    /// Shown names from the last layout; Init compares against it to skip unchanged layouts.
    /// </summary>
    private List<string> IconTypeOld;

    private Dictionary<string, bool> saveIconDic;
    private List<string> hideIcon;

    /// <summary>
    /// IconVy only falls as buttons stack, and IconHeight holds the height of the last placed one,
    /// which sets the next gap.
    /// </summary>
    private float IconVy;//图标的移动y
    private float IconVx;//图标的移动x
    private float IconHeight; //图标的高度

    /// <summary>
    /// The two x columns: Pass, Mail and stacked Act buttons sit at 66, the Mission group at 82.
    /// </summary>
    private float leftMinLength = 66;
    private float leftMaxLength = 82;

    private float Min_Min = 8;

    private float Min_Max = 4f;
    private float Max_Max = 12f;
    private float Max_Mid = 8f;

    private float Max_Max_Width = 30;
    private float Min_Max_Width = 20;

    public static FirstUIIconChange Instance { get; private set; }
    
    /// <summary>
    /// On the first call this seeds the defaults and then calls itself once to apply the given
    /// value; later calls overwrite or add the name. Init needs it to have run at least once.
    /// </summary>
    public void InitIconShow(string name, bool isShow)
    {
        if (saveIconDic == null)
        {
            saveIconDic = new Dictionary<string, bool>();
            saveIconDic.Add("BtnPass", false);
            saveIconDic.Add("BtnMail", true);
            saveIconDic.Add("BtnMission", true);
            saveIconDic.Add("BtnGift", false);
            saveIconDic.Add("BtnLimit", false);
            saveIconDic.Add("BtnNotice", false);
            saveIconDic.Add("BtnActTheme", false);
            saveIconDic.Add("BtnActMission", false);
            InitIconShow(name, isShow);
        }
        else
        {
            if (this.saveIconDic.ContainsKey(name))
            {
                this.saveIconDic[name] = isShow;
            }
            else
            {
                this.saveIconDic.Add(name, isShow);
            }
        }
    }

    public void Init()
    {
        IconTypeNew = new List<string>();
        hideIcon = new List<string>();

        // Shown order follows the enumeration of saveIconDic, and CompactType stacks in that
        // order.
        foreach (KeyValuePair<string, bool> items in saveIconDic)
        {
            if (items.Value)
            {
                IconTypeNew.Add(items.Key);
            }
            else
            {
                hideIcon.Add(items.Key);
            }
        }

        // SequenceEqual compares names in order, so the same names in a new order still trigger a
        // relayout.
        if (IconTypeOld != null)
        {
            if (IconTypeOld.SequenceEqual(IconTypeNew))
                return;
            else
            {
                // Keeps the new list itself; the next Init builds fresh lists, so this stored one
                // stays unchanged.
                IconTypeOld = IconTypeNew;
            }
        }
        else
        {
            IconTypeOld = new List<string>();
            IconTypeOld = IconTypeNew;
        }
        count = IconTypeNew.Count;
        changeShow();
        CompactType();
    }

    //隐藏不需要显示的图标
    private void changeShow()
    {
        RectTransform iconBtn;
        for(int i = 0; i < hideIcon.Count; i++)
        {
            iconBtn = leftIconList.Find(x => x.name == hideIcon[i]);
            iconBtn.gameObject.SetActive(false);
        }
        
    }

    private void CompactType()
    {

        RectTransform IconBtn;
        IconVy = 0;
        IconHeight = 0;

        for (int i = 0; i < IconTypeNew.Count; i++)
        {
            IconBtn = leftIconList.Find(x => x.name == IconTypeNew[i]);

            // BtnPass anchors the stack at y 0.
            if (IconTypeNew[i] == "BtnPass")
            {
                IconBtn.transform.localPosition = new Vector3(leftMinLength, 0, 0);
                IconHeight = IconBtn.sizeDelta.y;
                IconBtn.gameObject.SetActive(true);
                IconVy = 0;
            }
            else if (IconTypeNew[i] == "BtnMail")
            {
                // Mail sits at y 0 when first, else one Max_Mid gap below the previous: after a
                // 120-tall Pass, IconVy = -(120 + 8) = -128.
                if (i == 0)
                {
                    IconBtn.transform.localPosition = new Vector3(leftMinLength, 0, 0);
                    IconVy = 0;
                }
                else
                {
                    IconVy -= (IconHeight + Max_Mid);
                    IconBtn.transform.localPosition = new Vector3(leftMinLength, IconVy, 0);
                }
                IconHeight = IconBtn.sizeDelta.y;

                IconBtn.gameObject.SetActive(true);

            }
            else if (IconTypeNew[i] == "BtnMission" || IconTypeNew[i] == "BtnNotice" || IconTypeNew[i] == "BtnGift" || IconTypeNew[i] == "BtnLimit" || IconTypeNew[i] == "BtnActivity")
            {
                // A previous button 137 or shorter leaves a gap of 8, a taller one 4; e.g. after a
                // 140-tall Mail at -128, IconVy = -128 - 144 = -272 at x 82.
                if(IconHeight <= 137)
                {
                    IconVy -= IconHeight + Min_Min;
                    IconBtn.transform.localPosition = new Vector3(leftMaxLength, IconVy, 0);
                }
                else
                {
                    IconVy -= (IconHeight + Min_Max);
                    IconBtn.transform.localPosition = new Vector3(leftMaxLength, IconVy, 0);
                }
                IconBtn.gameObject.SetActive(true);
                IconHeight = IconBtn.sizeDelta.y;
            }
            else if (IconTypeNew[i] == "BtnActMission" || IconTypeNew[i] == "BtnActTheme")
            {
                float a = 0;
                if (IconHeight <= 137)
                {
                    // Estimated reach if stacked below, e.g. IconVy -272, previous 100 tall, own
                    // 100: 272 + 100 + 4 + 100 + 164 + 82 = 722.
                    a = Mathf.Abs(IconVy) + IconHeight + Min_Max + IconBtn.sizeDelta.y + 164 + 82;
                }
                else
                {
                    a = Mathf.Abs(IconVy) + IconHeight + Max_Max + IconBtn.sizeDelta.y + 164 + 82;
                }
                
                // Too tall: place right of the previous shown button (its x plus width plus 20 or
                // 30) without moving IconVy down, lifting it 20 after a short predecessor.
                // Otherwise stack below at x 66.
                if (RateAdaptation.Instance.GameHeight < a)
                {
                    RectTransform superRT = leftIconList.Find(x => x.name == IconTypeNew[i-1]);
                    if (IconHeight <= 137)
                    {
                        IconVx = ((Transform)superRT).localPosition.x + superRT.sizeDelta.x + Min_Max_Width;
                        IconVy += 20;
                    }
                    else
                    {
                        IconVx = ((Transform)superRT).localPosition.x + superRT.sizeDelta.x + Max_Max_Width;
                    }
                    IconBtn.transform.localPosition = new Vector3(IconVx, IconVy, 0);
                }
                else
                {
                    if (IconHeight <= 137)
                    {
                        IconVy -= (IconHeight + Min_Max);
                        IconBtn.transform.localPosition = new Vector3(leftMinLength, IconVy, 0);
                    }
                    else
                    {
                        IconVy -= (IconHeight + Max_Max);
                        IconBtn.transform.localPosition = new Vector3(leftMinLength, IconVy, 0);
                    }
                    
                    IconHeight = IconBtn.sizeDelta.y;
                }
                
                IconHeight = IconBtn.sizeDelta.y;

                IconBtn.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// The first instance wins, and OnDestroy clears Instance only if it still points here.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
