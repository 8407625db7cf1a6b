/// <summary>
/// Shows one stock entry as a furniture thumbnail with its count. Init queues a small-picture
/// download for the entry's furniture and fills both UI elements once the texture arrives.
/// OnDisable cancels any pending download, using the same photo object as the key.
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class FurnitureItem : UnityEngine.MonoBehaviour
{

    public UnityEngine.UI.RawImage rimPhoto;

    public UnityEngine.UI.Text txtCount;
    /// <summary>
    /// When one of these hotfix bridges is set, its method passes its arguments to the bridge and
    /// returns without running the C# body below.
    /// </summary>
    private static XLua.DelegateBridge _c__Hotfix0_ctor;
    private static XLua.DelegateBridge __Hotfix0_Init;
    private static XLua.DelegateBridge __Hotfix0_OnDisable;

    public FurnitureItem()
    {
        XLua.DelegateBridge _c__Hotfix0_ctor = FurnitureItem._c__Hotfix0_ctor;
        if ((_c__Hotfix0_ctor != null))
        {
            _c__Hotfix0_ctor.__Gen_Delegate_Imp16(this);
            return;
        }
    }

    public void Init(StockBean bean)
    {
        XLua.DelegateBridge _c__Hotfix0_Init = FurnitureItem.__Hotfix0_Init;
        if ((_c__Hotfix0_Init != null))
        {
            _c__Hotfix0_Init.__Gen_Delegate_Imp17(this, bean);
            return;
        }
        // The count text is set inside the callback, so it stays unchanged until the texture
        // loads. The photo's GameObject is the key OnDisable later uses to cancel this task.
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(FurnitureMeta.Get(bean.id).FurnitureFileName, this.rimPhoto.gameObject, delegate (UnityEngine.Texture2D tex)
        {
            this.rimPhoto.texture = tex;
            this.txtCount.text = bean.count.ToString();
        });
    }

    private void OnDisable()
    {
        XLua.DelegateBridge _c__Hotfix0_OnDisable = FurnitureItem.__Hotfix0_OnDisable;
        if ((_c__Hotfix0_OnDisable != null))
        {
            _c__Hotfix0_OnDisable.__Gen_Delegate_Imp16(this);
            return;
        }
        // The null check lets disabling go ahead even when no texture manager instance exists.
        if ((RemoteTextureManager.Instance != null))
        {
            RemoteTextureManager.Instance.CancelTask(this.rimPhoto.gameObject);
        }
    }
}
