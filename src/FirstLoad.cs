/*
 * Decides at startup whether the resource pack must be downloaded, and ends in the Login scene
 * either way. If the marker file under AssetsPack/RimBack exists, it reports status "N" and loads
 * Login at once. Otherwise it drives the HttpDownloadItem singleton to fetch the pack into a
 * temporary folder and shows percent, size and speed. On DownloadFinish it unpacks into
 * AssetsPack, creates the marker and loads Login. FixedUpdate polls the download, restarting and
 * counting stalls, while LoadAgain reports failures and offers retries; isLoad gates polling and
 * isDownOk stops it after completion.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GreatCHN.GZipCompression;
using System.Collections;

public class FirstLoad : MonoBehaviour
{
    /// <summary>
    /// Speed floor in KB per poll; a reading below it on more than five polls in a row restarts the
    /// download through LoadAgain.
    /// </summary>
    [SerializeField] int TryAgainLength;
    [SerializeField] RectTransform rtfPace;
    [SerializeField] Text txtDownPace;
    [SerializeField] Text txtDownPaceChange;
    [SerializeField] Text txtDowmSpeed;
    [SerializeField] Text txtDowmSpeedChange;
    [SerializeField] Text txtPercent;
    [SerializeField] Text txtUpdate;
    [SerializeField] string filePath;

    HttpDownloadItem m_item;
    private bool isLoad = true;
    /// <summary>
    /// Counts FixedUpdate calls so that the poll body runs only on every 50th one.
    /// </summary>
    private int count;
    private string URL;
    private string localpath;
    private string txtpath;
    private int Speed;
    /// <summary>
    /// Failure counter, raised when a restart throws or the device is offline and cleared by a
    /// successful restart or flowing download; above 5 it triggers LoadAgain.
    /// </summary>
    private int speedChange;
    /// <summary>
    /// Number of slow polls in a row, compared with TryAgainLength.
    /// </summary>
    private int num;
    /// <summary>
    /// Lets a poll restart a download that has stopped; LoadAgain clears it and the retry buttons
    /// set it again.
    /// </summary>
    private bool isDown;
    private string paceTxt;
    private string speedTxt;
    private bool isDownOk;
    AsyncOperation asyOp;
    bool canOp = false;
    private float startTime;
    private int errorNum;
    /// <summary>
    /// Reachability the download was last started under; it starts at the enum default
    /// NotReachable, so the first poll that finds a connection makes the first real StartLoad call.
    /// </summary>
    private NetworkReachability ob;
    /// <summary>
    /// True until the player accepts the mobile-data popup; while true, a carrier connection shows
    /// that popup instead of downloading.
    /// </summary>
    private bool tanchuangFirst;

    private void Awake()
    {
        isDownOk = false;
        num = 0;
        tanchuangFirst = true;
        isDown = false;
        speedChange = 0;
    }

    void Start()
    {
        NetWork.Instance.SendDeviceInfo();
        ToStart();
    }

    /// <summary>
    /// Sends code 901 with the text "state:size:time:num", e.g. ("E", "1.20MB/30.00 MB", 12.5, 2)
    /// gives "E:1.20MB/30.00 MB:12.5:2".
    /// </summary>
    private void SendError901(string state , string size , float time , int num)
    {
        string sendInfo = string.Format("{0}:{1}:{2}:{3}", state, size, time, num);
        NetWork.Instance.SendError(901, sendInfo);
    }

    void ToStart()
    {
        paceTxt = TextContentMeta.GetText(11227);
        speedTxt = TextContentMeta.GetText(11228);

        // Marker file: WaitFor100 creates it after a successful unpack, so its presence skips the
        // download on later launches.
        txtpath = Application.persistentDataPath + "/AssetsPack/RimBack/" + filePath;

        if (System.IO.File.Exists(txtpath))
        {
            SendError901("N", "0", 0, 0);
            isLoad = true;
            StartCoroutine(SceneLoad());
        }
        else
        {
            // startTime anchors the elapsed seconds sent with every later report.
            startTime = Time.realtimeSinceStartup;
            isLoad = false;
            txtUpdate.text = TextContentMeta.GetText(11216);

             m_item = HttpDownloadItem.instance;
             URL = ResourceURL.Instance.FirstDownLoadUrl + filePath;
             localpath = Application.persistentDataPath + "/temporary";

            txtPercent.gameObject.SetActive(true);
            txtDownPace.gameObject.SetActive(true);
            txtDownPaceChange.gameObject.SetActive(true);
            txtDowmSpeed.gameObject.SetActive(true);
            txtDowmSpeedChange.gameObject.SetActive(true);
            txtUpdate.gameObject.SetActive(true);
            transform.Find("ImgPaceBack").gameObject.SetActive(true);

            txtUpdate.text = TextContentMeta.GetText(11216);
            txtDowmSpeed.text = speedTxt;
            txtDownPace.text = paceTxt;
            // The progress bar width runs from 0 to 700 at a fixed height of 48.
            rtfPace.sizeDelta = new Vector2(0, 48);
            try
            {
                // init opens the request and response but reads nothing; the first StartLoad comes
                // from FixedUpdate. If the finished file is already in the temporary folder, init
                // calls DownloadFinish right away. A network error throws here and is handled
                // below with placeholder texts and LoadAgain.
                m_item.init(URL, localpath, DownloadFinish);
                txtPercent.text = "0%";
                 txtDownPaceChange.text =  "0.00MB/"+m_item.GetLength();
                 txtDowmSpeedChange.text = "0KB/S";
            }
            catch
            {
                txtPercent.text = "0%";
                txtDownPaceChange.text = "0.00MB/42MB";
                txtDowmSpeedChange.text = "0KB/S";
                LoadAgain();
            }
        }            
    }

    /// <summary>
    /// Taken when the marker exists: Login starts loading and activates when ready.
    /// </summary>
    IEnumerator SceneLoad()
    {
        asyOp = SceneManager.LoadSceneAsync("Login");
        yield return null;
    }

    public void setFinish()
    {
        ToStart();
    }


    IEnumerator check()
    {
        if (asyOp.progress >= 0.9f)
        {
            //允许进入下个场景
            asyOp.allowSceneActivation = true;
        }
        yield return new WaitForSeconds(0.2f);
        check();
    }


    /// <summary>
    /// Runs only while downloading, on every 50th fixed step (one second at a 0.02 s timestep),
    /// until the download finishes. GetSpeed returns and clears the bytes counted since its last
    /// call, so Speed is KB per poll.
    /// </summary>
    void FixedUpdate()
    {
        if (isLoad)
        {
            return;
        }
        count++;
        if (count % 50 == 0 && !isDownOk)
        {
            Speed = m_item.GetSpeed();
            // On mobile data, before the player has agreed, the cost popup is shown instead of
            // downloading; the popup check keeps it from stacking.
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && tanchuangFirst)
            {
                if (CommonPopupMgr.Instance.popupGo == null || !CommonPopupMgr.Instance.popupGo.activeInHierarchy)
                {
                    TanChuang();
                }
            }
            else
            {
                if (CommonPopupMgr.Instance.popupGo == null || !CommonPopupMgr.Instance.popupGo.activeInHierarchy)
                {
                    
                    // Any switch to a different connected state, such as Wi-Fi to mobile data,
                    // reopens the connection and resumes from the partial file.
                    if (ob != Application.internetReachability && Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        ob = Application.internetReachability;

                        try
                        {
                            m_item.EndDown();
                            m_item.init(URL, localpath, DownloadFinish);
                            StartLoad();
                            speedChange = 0;
                        }
                        catch
                        {
                            txtDowmSpeedChange.text = "0KB/S";
                            speedChange++;
                        }                        
                    }
                    
                    
                    // More than five failed restarts or offline polls stop the download and hand
                    // over to LoadAgain.
                    if (speedChange > 5)
                    {
                        isDown = true;
                        speedChange = 0;
                        m_item.EndDown();
                        LoadAgain();
                    }
                    
                                        
                    // While bytes flow, the failure count resets and texts refresh; e.g.
                    // GetProcess 0.25 shows "25%" and a bar 175 wide.
                    if (!(m_item == null) && m_item.isStartDownload)
                    {
                        speedChange = 0;
                        txtPercent.text = (int)(m_item.GetProcess() * 100) + "%";
                        txtDownPaceChange.text = m_item.DownloadMin() + "/" + m_item.DownloadMax();
                        txtDowmSpeedChange.text = Speed + "KB/S";
                        rtfPace.sizeDelta = new Vector2(700 * m_item.GetProcess(), 48);
                    }
                    else
                    {
                        if (Application.internetReachability != NetworkReachability.NotReachable && isDown && !CommonPopupMgr.Instance.popupGo.activeInHierarchy)
                        {
                            try
                            {
                                m_item.EndDown();
                                m_item.init(URL, localpath, DownloadFinish);
                                StartLoad();
                                speedChange = 0;
                            }
                            catch
                            {
                                txtDowmSpeedChange.text = "0" + "KB/S";
                                speedChange++;
                            }                            
                        }
                    }
                    

                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        txtDowmSpeedChange.text = "0" + "KB/S";
                        speedChange++;
                    }

                    // Six slow polls in a row (num reaching 6) count as a stall and restart
                    // through LoadAgain; a faster poll, or any poll with a popup open, resets the
                    // run.
                    if (Speed < TryAgainLength && (CommonPopupMgr.Instance.popupGo == null || !CommonPopupMgr.Instance.popupGo.activeInHierarchy))
                    {
                        num++;
                        if (num > 5)
                        {
                            num = 0;
                            m_item.EndDown();
                            LoadAgain();
                        }
                    }
                    else
                    {
                        num = 0;
                    }
                }
            }
           
           
        }
    }

    /// <summary>
    /// Holds the download and asks before using mobile data. init runs only to learn the remaining
    /// size, and EndDown closes it again. The popup text is a format string filled with that size
    /// to two decimals, or the literal "42MB" when it is zero. Accepting clears tanchuangFirst so
    /// later polls download; the other button quits.
    /// </summary>
    void TanChuang()
    {
        speedChange = 0;
        isDown = false;
        if (tanchuangFirst)
        {
            try
            {
                m_item.init(URL, localpath, DownloadFinish);
            }
            catch
            {
                               
            }
            m_item.EndDown();            
            CommonPopupMgr.Instance.ShowPopup(13087, 13088, 12001, 12009,
                () =>
                {
                    tanchuangFirst = false;
                    isDown = true;
                },
                () =>
                {
                    Application.Quit();
                });

            Text txt = CommonPopupMgr.Instance.popupGo.transform.Find("Back/Info/Text").GetComponent<Text>();
            string s = string.Empty;

            if (m_item.GetCurrentLength() > 0)
            {                
                s = string.Format(txt.text, (m_item.GetCurrentLength().ToString("#0.00") + "MB"));
            }
            else
            {
                s = string.Format(txt.text, "42MB");
            }
            txt.text = s;
        }
        isDown = true;
    }

    /// <summary>
    /// Stops the download, reports an "E" status with the shown size, elapsed seconds and failure
    /// count, and asks the player to retry. The first failure shows a one-button popup; from the
    /// second on, an error popup adds a help button.
    /// </summary>
    public void LoadAgain()
    {
        errorNum++;
        SendError901("E", txtDownPaceChange.text, Time.realtimeSinceStartup - startTime , errorNum);
        speedChange = 0;
        isDown = false;
        m_item.EndDown();       
        if (errorNum > 1)
        {
            CommonPopupMgr.Instance.ShowErrorPopup(13128, 13129, 12011, 12106,
            () => {
                speedChange = 0;
                // Offline: wait one second through TryAgain and run LoadAgain again, which counts
                // and reports another failure.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    
                    StartCoroutine(TryAgain());
                }
                else
                {

                    try
                    {
                        m_item.EndDown();
                        m_item.init(URL, localpath, DownloadFinish);
                        StartLoad();
                        speedChange = 0;
                    }
                    catch
                    {
                        txtDowmSpeedChange.text = "0" + "KB/S";
                        speedChange++;
                    }
                    // Re-arms the FixedUpdate restart in case this attempt stops too.
                    isDown = true;
                }
            },
            () => {
                CommonPopupMgr.Instance.ShowHelp(13140, 13141);
            });
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13026, 13027, 12011,
            () => {
                speedChange = 0;
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    StartCoroutine(TryAgain());
                }
                else
                {
                    try
                    {
                        m_item.EndDown();
                        m_item.init(URL, localpath, DownloadFinish);
                        StartLoad();
                        speedChange = 0;
                    }
                    catch
                    {
                        txtDowmSpeedChange.text = "0KB/S";
                        speedChange++;
                    }
                    isDown = true;
                }
            });
        }       
    }
    
    IEnumerator TryAgain()
    {
        yield return new WaitForSeconds(1);
        LoadAgain();
    }
    
    public void StartLoad()
    {
        m_item.StartDownload(DownloadFinish);
    }

    /// <summary>
    /// Called by HttpDownloadItem after the temporary file is renamed; isDownOk stops polling, the
    /// bar is filled to 700, status "Y" is reported, and WaitFor100 takes over.
    /// </summary>
    void DownloadFinish()
    {
        speedChange = 0;
        isDownOk = true;
        rtfPace.sizeDelta = new Vector2(700, 48);
        txtPercent.text = "100%";
        txtDowmSpeedChange.text = "0KB/S";
        txtDownPaceChange.text = m_item.DownloadMax() + "/" + m_item.DownloadMax();
        SendError901("Y" , txtDownPaceChange.text , Time.realtimeSinceStartup - startTime , errorNum);
        StartCoroutine(WaitFor100());
        
    }

    /// <summary>
    /// The half-second real-time pause lets the full bar show before unpacking; the marker is
    /// created only after decompression has returned.
    /// </summary>
    IEnumerator WaitFor100()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        GZipCompress.GetInstance().DeCompress(m_item.GetFilePath, Application.persistentDataPath + "/AssetsPack"); // the pack's RimBack/ goes where the marker and RimBackChange look
        yield return null;
        System.IO.File.Create(txtpath);
        yield return null;
        SceneManager.LoadSceneAsync("Login");
    }

    /// <summary>
    /// Stops the download coroutine and closes its streams whenever this object is disabled.
    /// </summary>
    void OnDisable()
    {
        if (m_item != null)
            m_item.EndDown();
    }
}
