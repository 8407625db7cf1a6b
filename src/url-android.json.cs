/// <summary>
/// Holds the resource and upload endpoints read from a bundled JSON asset, shared through a lazily
/// built instance. The first read of Instance picks the debug or normal file by a PlayerPrefs flag
/// and waits for it to load. It then fills the public fields by name with JsonUtility and calls
/// InitUrl to put CdnBaseUrl in front of the CDN-relative paths. Later reads return the same
/// object, and each member hands off to its hotfix bridge when one is set.
/// </summary>
[System.Serializable]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class ResourceURL {

    /// <summary>
    /// Null until the first Instance read; after that it is reused and never rebuilt.
    /// </summary>
    private static ResourceURL instance;
    
    public string FirstUpdateUrl;
    
    /// <summary>
    /// InitUrl puts this base in front of twelve path fields, so the JSON must supply it before
    /// InitUrl runs.
    /// </summary>
    public string CdnBaseUrl;
    
    public string FurnitureUrl;
    
    public string FurniturePictureUrl;
    
    public string FurniturePictureCache;
    
    public string FurnitureSmallUrl;
    
    public string FurnitureSmallCache;
    
    public string HouseUrl;
    
    public string HousePicUrl;
    
    public string HousePicCache;
    
    public string HouseBackUrl;
    
    public string HouseBackCache;
    
    public string WorksPictureUrl;
    
    public string WorksPictureCache;
    
    public string ArticlesPicUrl;
    
    public string ArticlesPicCache;
    
    public string FBPhotoUrl;
    
    public string PhotoPicUrl;
    
    public string PhotoPicCache;
    
    public string CollectionBook;
    
    public string CollectionBookCache;
    
    public string FlowerDetail;
    
    public string FlowerDetailCache;
    
    /// <summary>
    /// InitUrl leaves the upload endpoints, the cache fields, FirstUpdateUrl, FBPhotoUrl and
    /// FirstDownLoadUrl exactly as the JSON gives them.
    /// </summary>
    public string DesignUploadUrl;
    
    public string ArticleUploadUrl;
    
    public string ReportUploadUrl;
    
    public string PhotoUploadUrl;
    
    public string SystempPicUrl;
    
    public string SystemPicCache;
    
    public string TemporaryTextureCache;
    
    public string TemporaryCache;
    
    public string ModelCacheCache;
    
    public string SubmitCache;
    
    public string FirstDownLoadUrl;
    private static XLua.DelegateBridge _c__Hotfix0_ctor;
    private static XLua.DelegateBridge __Hotfix0_get_Instance;
    private static XLua.DelegateBridge __Hotfix0_InitUrl;

    public ResourceURL() {
        XLua.DelegateBridge _c__Hotfix0_ctor = ResourceURL._c__Hotfix0_ctor;
        if ((_c__Hotfix0_ctor != null)) {
            _c__Hotfix0_ctor.__Gen_Delegate_Imp16(this);
            return;
        }
    }

    public static ResourceURL Instance {
        get {
            UnityEngine.WWW asset;
            XLua.DelegateBridge _c__Hotfix0_get_Instance = ResourceURL.__Hotfix0_get_Instance;
            if ((_c__Hotfix0_get_Instance != null)) {
                return ((ResourceURL)(_c__Hotfix0_get_Instance.__Gen_Delegate_Imp139()));
            }
            if ((instance == null)) {
                // Only whether the debugMall key exists matters, not its stored value.
                if (UnityEngine.PlayerPrefs.HasKey("debugMall")) {
                    asset = GlobalTools.GetLocalAsset("url-android-debug.json", true);
                }
                else {
                    asset = GlobalTools.GetLocalAsset("url-android.json", true);
                }
                // The loop spins until the load reports done, so the getter returns only once the
                // text can be parsed, and the caller is held up in the meantime.
                while ((asset.isDone == false)) {
                }
                ResourceURL.instance = UnityEngine.JsonUtility.FromJson<ResourceURL>(asset.text);
                // InitUrl runs once, right after parsing; running it again would add the base a
                // second time.
                ResourceURL.instance.InitUrl();
            }
            return ResourceURL.instance;
        }
    }

    private void InitUrl() {
        XLua.DelegateBridge _c__Hotfix0_InitUrl = ResourceURL.__Hotfix0_InitUrl;
        if ((_c__Hotfix0_InitUrl != null)) {
            _c__Hotfix0_InitUrl.__Gen_Delegate_Imp16(this);
            return;
        }
        // Each listed field becomes CdnBaseUrl followed by its own value, so a base of "B/" and a
        // path of "f/" gives "B/f/"; an empty or missing path leaves just the base.
        this.FurnitureUrl = (this.CdnBaseUrl + this.FurnitureUrl);
        this.FurniturePictureUrl = (this.CdnBaseUrl + this.FurniturePictureUrl);
        this.FurnitureSmallUrl = (this.CdnBaseUrl + this.FurnitureSmallUrl);
        this.HouseUrl = (this.CdnBaseUrl + this.HouseUrl);
        this.HousePicUrl = (this.CdnBaseUrl + this.HousePicUrl);
        this.HouseBackUrl = (this.CdnBaseUrl + this.HouseBackUrl);
        this.WorksPictureUrl = (this.CdnBaseUrl + this.WorksPictureUrl);
        this.ArticlesPicUrl = (this.CdnBaseUrl + this.ArticlesPicUrl);
        this.SystempPicUrl = (this.CdnBaseUrl + this.SystempPicUrl);
        this.PhotoPicUrl = (this.CdnBaseUrl + this.PhotoPicUrl);
        this.CollectionBook = (this.CdnBaseUrl + this.CollectionBook);
        this.FlowerDetail = (this.CdnBaseUrl + this.FlowerDetail);
    }
}
