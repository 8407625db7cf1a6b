using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The notice of flower pieces just earned, on the main canvas: it slides in from the left edge,
/// stays, slides out and removes itself. The pieces are added to the flowers screen when it is open.
/// </summary>
[Hotfix]
[ReflectionUse]
public class FlowerFragment : MonoBehaviour
{
    [SerializeField] private RawImage img;
    [SerializeField] private Text txtName;
    [SerializeField] private Text txtCount;

    public void init(int id, int count)
    {
        img.texture = FlowersPanel.LoadImg(id + string.Empty, "jpg");
        FurnitureNameMeta name = FurnitureNameMeta.Get(id);
        txtName.text = name != null ? name.FurnitureName : string.Empty;
        txtCount.text = "+" + count;
        if (FlowersPanel.instance != null)
        {
            FlowersPanel.instance.addFramgment(id, count);
        }
        StartCoroutine(Show());
    }

    IEnumerator Show()
    {
        // FirstUIMgr parks the holder far off screen; it moves in to the left edge of the screen.
        Transform holder = transform.parent;
        float y = holder.localPosition.y;
        float inX = -RateAdaptation.Instance.GameWidth / 2f + 200;
        holder.localPosition = new Vector3(inX - 400, y, 0);
        yield return Move(holder, inX - 400, inX, 0.3f);
        yield return new WaitForSecondsRealtime(2f);
        yield return Move(holder, inX, inX - 400, 0.3f);
        if (FlowersPanel.instance != null)
        {
            FlowersPanel.instance.fragmentAnimationFinish();
        }
        Destroy(holder.gameObject);
    }

    IEnumerator Move(Transform t, float from, float to, float time)
    {
        for (float e = 0; e < time; e += Time.unscaledDeltaTime)
        {
            t.localPosition = new Vector3(from + (to - from) * e / time, t.localPosition.y, 0);
            yield return null;
        }
        t.localPosition = new Vector3(to, t.localPosition.y, 0);
    }
}
