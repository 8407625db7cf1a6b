/*
 * Gets textures for requesting GameObjects from an in-memory cache, from local files (persistent
 * data, an AssetsPack folder, streaming assets) or by downloading them into persistent data on
 * thread-pool workers. Each public Add…Task method builds a file name and calls AddTask, which
 * either answers from textureDic at once or queues a Task on threadTasks (download stage) or
 * wwwTasks (local load stage). Update runs on the main thread: it moves worker results from
 * finishedTasks into wwwTasks, starts the WWWLoad coroutine, and dispatches at most one queued
 * download per frame. WWWLoad reads each file through WWW, calls the owner's callback and stores
 * the texture in a cache bounded by total pixel count. A new request from a GameObject removes
 * that owner's queued tasks and clears the callbacks of its in-flight ones, so older requests do
 * not overwrite newer ones.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using XLua;

/// <summary>
/// Marks the class for XLua hotfix patching.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
public class RemoteTextureManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start when the device reports 2048 MB of memory or less; the pixel budget is then cut
    /// to a fifth.
    /// </summary>
    public bool isLow = false;

    /// <summary>
    /// Entry of textureKeyList, whose order is the eviction order (front first); an entry with
    /// isVip set is not evicted but moved to the back.
    /// </summary>
    private class CacheKey
    {
        public string key;
        public bool isVip;

        public CacheKey(string key, bool isVip)
        {
            this.key = key;
            this.isVip = isVip;
        }
    }

    private class Task
    {
        public string url;
        public string contentName;
        public string localPath;
        public bool isVIP;
        public string baseLocal;
        public Action<Texture2D> callback;
        /// <summary>
        /// Counts failed attempts across both stages; once it reaches tryTime the request ends with
        /// the placeholder texture.
        /// </summary>
        public int retryTime;
        public readonly int tryTime;
        /// <summary>
        /// Tasks with the same owner replace or silence each other; a null owner never matches any
        /// other task in those checks.
        /// </summary>
        public GameObject owner;
        public bool textureReadAble;
        /// <summary>
        /// Set on the worker thread; read by DisposeTask to choose between finishing and retrying.
        /// </summary>
        public bool isFinish;
        /// <summary>
        /// Creation time in ticks; AddWwwTask keeps whichever of two same-owner tasks has the
        /// larger value.
        /// </summary>
        public long addTime;

        public Task(string url, string contentName, int tryTime, bool readable, string localPath, bool isVIP, string baseLocal, GameObject owner, Action<Texture2D> callback, bool IsReturnNone)
        {
            this.url = url;
            this.contentName = contentName;
            this.localPath = localPath;
            this.baseLocal = baseLocal;
            this.isVIP = isVIP;
            this.callback = callback;
            retryTime = 0;
            this.tryTime = tryTime;
            this.owner = owner;
            textureReadAble = readable;
            isFinish = false;
            addTime = DateTime.Now.Ticks;
        }
    }

    /// <summary>
    /// Copies Timeout, in milliseconds, onto each WebRequest the client creates.
    /// </summary>
    private class WebClientEx : WebClient
    {
        public int Timeout { get; set; }
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest objWebRequest = base.GetWebRequest(address);
            objWebRequest.Timeout = Timeout;
            return objWebRequest;
        }
    }

    /// <summary>
    /// Runs one task on a thread-pool worker: downloads into a temporary subfolder, moves the
    /// finished file into place, retries on the same object, and finally hands the task back
    /// through finishedTasks. Update creates one instance per dispatched task, so task, bytesIn and
    /// totalBytes describe only that task's current attempt.
    /// </summary>
    private class ThreadImage
    {
        private Task task;
        private long bytesIn;
        private long totalBytes;
        /// <summary>
        /// Entry point given to ThreadPool.QueueUserWorkItem; obj is the Task that Update
        /// dispatched.
        /// </summary>
        public void DownLoadImage(System.Object obj)
        {
            if (obj == null)
            {
                RemoteTextureManager.Instance.curThreadTasks.Remove((Task)obj);
                RemoteTextureManager.Instance.threadCount--;
                return;
            }
            StartDownload((Task)obj);
        }
        private void StartDownload(Task task)
        {
            this.task = task;

            if (this.task == null)
            {
                RemoteTextureManager.Instance.curThreadTasks.Remove(task);
                RemoteTextureManager.Instance.threadCount--;
                return;
            }
            // The file may already exist because another request downloaded it, so the task
            // finishes without network access.
            if (File.Exists(this.task.localPath + this.task.contentName))
            {
                this.task.isFinish = true;
                DisposeTask(this.task);
            }
            else
            {
                // Creates the folders of both the final path and the temporary path localPath +
                // TemporaryTextureCache + contentName.
                Directory.CreateDirectory(Path.GetDirectoryName(this.task.localPath + this.task.contentName));
                Directory.CreateDirectory(Path.GetDirectoryName(this.task.localPath + ResourceURL.Instance.TemporaryTextureCache + this.task.contentName));
                // A leftover partial file from an earlier attempt is removed so the download
                // writes a fresh one.
                if (File.Exists(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName))
                {
                    try
                    {
                        File.Delete(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName);
                    }
                    catch
                    {
                        Debug.Log("---Delete File Exception---");
                    }
                }

                // DownloadFileAsync returns at once and completion arrives in DownloadFinish; an
                // exception thrown here counts as a failed attempt and goes through DisposeTask,
                // which retries until retryTime reaches tryTime.
                try
                {
                    WebClientEx client = new WebClientEx();
                    // Ten seconds.
                    client.Timeout = 10000;
                    Uri uri = new Uri(this.task.url + task.contentName);
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFinish);
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgress);
                    client.DownloadFileAsync(uri, this.task.localPath + ResourceURL.Instance.TemporaryTextureCache + this.task.contentName);
                }
                catch
                {
                    Debug.Log("---WebClient---");
                    this.task.retryTime++;
                    this.task.isFinish = false;
                    DisposeTask(this.task);
                }

            }
        }
        /// <summary>
        /// Keeps the latest counts so DownloadFinish can check that the whole body arrived.
        /// </summary>
        private void DownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            bytesIn = e.BytesReceived;
            totalBytes = e.TotalBytesToReceive;
        }
        private void DownloadFinish(object sender, AsyncCompletedEventArgs e)
        {
            if (task == null)
            {
                RemoteTextureManager.Instance.curThreadTasks.Remove(task);
                RemoteTextureManager.Instance.threadCount--;
                return;
            }
                

            // Success needs no cancel or error, received bytes equal to the total, a total above
            // zero and the temporary file present; if no progress event fired both counts stay 0
            // and the attempt counts as failed.
            if (!e.Cancelled && e.Error == null && bytesIn == totalBytes && totalBytes > 0 && File.Exists(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName))
            {
                try
                {
                    task.isFinish = true;
                    // A failed move leaves isFinish false without raising retryTime, so
                    // DisposeTask calls StartDownload again, which finishes at once if the final
                    // file exists by then.
                    File.Move(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName, task.localPath + task.contentName);
                }
                catch
                {
                    task.isFinish = false;
                }
            }
            else
            {
                // On failure the partial file is deleted and the attempt is counted.
                if (File.Exists(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName))
                {
                    try
                    {
                        File.Delete(task.localPath + ResourceURL.Instance.TemporaryTextureCache + task.contentName);
                    }
                    catch
                    {
                        Debug.Log("---File.Delete---");
                    }
                }

                task.retryTime++;
                task.isFinish = false;
            }
            // Each attempt uses its own client, disposed here; a retry creates a new one in
            // StartDownload.
            if (sender is WebClient)
            {
                ((WebClient)sender).CancelAsync();
                ((WebClient)sender).Dispose();
                sender = null;
            }

            DisposeTask(task);

        }
        private void DisposeTask(Task task)
        {
            if (task == null)
            {
                RemoteTextureManager.Instance.curThreadTasks.Remove(task);
                RemoteTextureManager.Instance.threadCount--;
                return;
            }
                

            if (task.isFinish)
            {
                task.localPath = "file://" + task.localPath;
                RemoteTextureManager.Instance.finishedTasks.Enqueue(task);
            }
            else if (task.retryTime < task.tryTime)
            {
                // Retries on the same ThreadImage, from whichever thread is running this call.
                StartDownload(task);
            }
            else
            {
                task.localPath = "file://" + task.localPath;
                RemoteTextureManager.Instance.finishedTasks.Enqueue(task);
            }
        }
    }

    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; ThreadImage reaches the queues through it.
    /// </summary>
    static RemoteTextureManager _instance;
    public static RemoteTextureManager Instance
    {
        get
        {
            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    /// <summary>
    /// Placeholder loaded in Awake and passed to callbacks of tasks that ran out of tries; it is
    /// never put in the cache.
    /// </summary>
    private Texture2D none;

    /// <summary>
    /// threadTasks waits for download in FIFO order; curThreadTasks holds dispatched tasks until
    /// Update dequeues their result.
    /// </summary>
    private List<Task> threadTasks = new List<Task>();
    private List<Task> curThreadTasks = new List<Task>();
    // Downloads end on worker threads; Update hands their tasks on to the load stage.
    private System.Collections.Concurrent.ConcurrentQueue<Task> finishedTasks = new System.Collections.Concurrent.ConcurrentQueue<Task>();

    /// <summary>
    /// wwwTasks waits for WWWLoad; curWwwTasks holds the task being loaded.
    /// </summary>
    private List<Task> wwwTasks = new List<Task>();
    private List<Task> curWwwTasks = new List<Task>();

    /// <summary>
    /// textureDic maps url + contentName to the texture; textureKeyList holds the same keys in
    /// insertion order for eviction.
    /// </summary>
    private List<CacheKey> textureKeyList = new List<CacheKey>();
    private Dictionary<string, Texture2D> textureDic = new Dictionary<string, Texture2D>();

    /// <summary>
    /// A single WWW is kept, so WWWLoad reads one file at a time.
    /// </summary>
    private WWW textureWWW;
    private Coroutine textureCo;

    /// <summary>
    /// Owner of the AddTask call in progress and null otherwise; WWWLoad skips callbacks for this
    /// owner.
    /// </summary>
    private GameObject curOwner;

    /// <summary>
    /// threadCount counts dispatched downloads not yet returned through finishedTasks; threadMax
    /// caps it and is set in Start.
    /// </summary>
    private int threadCount;
    private int threadMax;

    private readonly int cacheMax = 100;
    private int worksCount = 0;
    private readonly int worksMax = 20;

    /// <summary>
    /// Sum of width × height of textures added through AddTextureCache; eviction starts once it
    /// passes pixelMax (30,000,000, or 6,000,000 on low-memory devices).
    /// </summary>
    private long pixelCount = 0;
    private long pixelMax = 30000000;

    private bool isMemoryLimited = false;
    /// <summary>
    /// Keeps a single UnloadAsset coroutine running at a time.
    /// </summary>
    private bool isUnload = false;

    /// <summary>
    /// True while WWWLoad runs, so Update does not start a second one.
    /// </summary>
    private bool isWWW;

    /// <summary>
    /// Only the first instance loads the placeholder, spinning until the WWW is done, and becomes
    /// Instance; later instances leave Instance unchanged.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            WWW tempWWW = GlobalTools.GetLocalAsset("none.png", true);

            while (!tempWWW.isDone) ;

            none = tempWWW.texture;
            none.name = "none";

            Instance = this;
        }
    }

    /// <summary>
    /// Clears the singleton only when this object is the one registered.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        isLow = false;
        // systemMemorySize is in megabytes, so the limit is 2048 MB.
        if (SystemInfo.systemMemorySize <= 2 * 1024)
        {
            isLow = true;
        }

        int minThreadCount;
        int minIOThreadCount;
        ThreadPool.GetMinThreads(out minThreadCount, out minIOThreadCount);

        if (isLow)
        {
            pixelMax = pixelMax / 5;
        }

        // The pool's minimum I/O thread count becomes the cap on parallel downloads.
        threadMax = minIOThreadCount;

        Application.lowMemory += OnLowMemory;
    }

    // Update is called once per frame
    void Update()
    {
        // Order per frame: hand back finished downloads, start loading, then dispatch one new
        // download.
        Task finished;
        // Each returned task goes to the load stage with isNew false, so it is kept only if its
        // owner has nothing newer, and its worker slot is freed either way.
        while (finishedTasks.TryDequeue(out finished))
        {
            AddWwwTask(finished, false);
            curThreadTasks.Remove(finished);
            threadCount -= 1;
        }

        if (wwwTasks.Count > 0 && !isWWW)
        {
            isWWW = true;
            textureCo = null;
            textureCo = StartCoroutine(WWWLoad());
        }

        // At most one download starts per frame.
        if (threadCount < threadMax && Instance.threadTasks.Count > 0)
        {
            Task task = Instance.threadTasks[0];
            Instance.threadTasks.RemoveAt(0);
            try
            {
                // The same file is already being downloaded, so the task goes back to the queue
                // instead; AddThreadTask with isNew false drops it if its owner has another task
                // queued, downloading or waiting to load.
                if (curThreadTasks.Exists(x => (x.url + x.contentName).Equals(task.url + task.contentName)))
                {
                    AddThreadTask(task, false);
                }
                else
                {
                    ThreadImage ti = new ThreadImage();

                    // A false return means the item was not queued, so the task goes back to the
                    // queue.
                    if (ThreadPool.QueueUserWorkItem(new WaitCallback(ti.DownLoadImage), task))
                    {
                        threadCount++;
                        curThreadTasks.Add(task);
                        Thread.Sleep(10);
                    }
                    else
                        AddThreadTask(task, false);
                }
            }
            catch
            {
                AddThreadTask(task, false);
            }

        }
    }

    /// <summary>
    /// Handler for Application.lowMemory, subscribed in Start.
    /// </summary>
    private void OnLowMemory()
    {
        Debug.Log("---OnLowMemory---");
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Processes wwwTasks one at a time, yielding for each file, and ends when the list is empty,
    /// clearing isWWW so Update can start it again.
    /// </summary>
    IEnumerator WWWLoad()
    {
        do
        {
            if (wwwTasks.Count > 0)
            {
                Task task = wwwTasks[0];
                curWwwTasks.Add(task);
                wwwTasks.RemoveAt(0);

                // A task whose owner is gone (destroyed Unity objects compare equal to null) or is
                // curOwner with a callback is dropped without loading.
                if (task.owner == null || (task.callback != null && task.owner == curOwner))
                {

                }
                else
                {
                    // Out of tries: the owner gets the placeholder instead of a load.
                    if (task.retryTime < task.tryTime)
                    {
                        if (textureWWW != null)
                        {
                            textureWWW.Dispose();
                            textureWWW = null;
                        }
                        Texture2D texture = null;
                        textureWWW = new WWW(task.localPath + task.contentName);

                        yield return textureWWW;

                        if (textureWWW.isDone && string.IsNullOrEmpty(textureWWW.error))
                        {
                            // A texture of 8×8 or smaller is treated as a bad file: the attempt is
                            // counted and the task is sent to download into persistent data.
                            if (textureWWW.texture.width <= 8 && textureWWW.texture.height <= 8)
                            {
                                task.retryTime++;
                                task.localPath = Application.persistentDataPath + "/" + task.baseLocal;
                                AddThreadTask(task, false);
                            }
                            else
                            {
                                if (!task.textureReadAble)
                                {
                                    texture = textureWWW.textureNonReadable;   
                                    Destroy(textureWWW.textureNonReadable);
                                }
                                else
                                {
                                    texture = textureWWW.texture;
                                    Destroy(textureWWW.texture);
                                }

                                // The callback runs only if the owner still exists, no newer
                                // request cleared it, and the owner is not curOwner.
                                if (task.owner != null && task.callback != null && task.owner != curOwner)
                                {
                                    try
                                    {
                                        task.callback(texture);
                                    }
                                    catch
                                    {
                                        Debug.Log("callback Error!!!");
                                    }
                                }
                                // The texture is cached even when no callback ran.
                                AddTextureCache(task, texture);
                            }
                        }
                        else
                        {
                            task.retryTime++;
                            task.localPath = Application.persistentDataPath + "/" + task.baseLocal;
                            AddThreadTask(task, false);
                        }

                        textureWWW.Dispose();
                        textureWWW = null;

                        texture = null;
                    }
                    else
                    {
                        // The placeholder goes only to tasks that still have an owner and a
                        // callback.
                        if (task.callback != null && task.owner != null)
                        {
                            try
                            {
                                task.callback(none);
                            }
                            catch
                            {
                                Debug.Log("callback Error!!!");
                            }
                        }
                    }
                }

                // Removed from the in-progress list whether or not the load succeeded.
                curWwwTasks.Remove(task);

            }

        }
        while (wwwTasks.Count > 0);

        isWWW = false;
    }

    /// <summary>
    /// Adds a texture, evicting first when the pixel budget is already exceeded. Eviction walks
    /// from the front, removing non-VIP entries and moving VIP ones to the back, until pixelCount
    /// is at most 30% of pixelMax or each entry has been visited once. Example: pixelMax 30,000,000
    /// and pixelCount 31,000,000 remove the oldest non-VIP textures until 9,000,000 or less remain.
    /// The new texture is counted after eviction, so the total can end above pixelMax.
    /// </summary>
    void AddTextureCache(Task task, Texture2D tex)
    {
        if (pixelCount > pixelMax)
        {
            int i = textureKeyList.Count;

            while (pixelCount > pixelMax * 0.3f && i-- > 0)
            {
                CacheKey key = textureKeyList[0];
                if (!key.isVip)
                {
                    pixelCount -= textureDic[key.key].height * textureDic[key.key].width;
                    textureDic.Remove(key.key);
                    textureKeyList.RemoveAt(0);
                }
                else
                {
                    textureKeyList.RemoveAt(0);
                    textureKeyList.Add(key);
                }
            }

            // Frees the evicted textures' memory once no other reference holds them.
            if (!isUnload)
            {
                isUnload = true;
                StartCoroutine(UnloadAsset());
            }
        }
        
        // A new key adds its pixels and goes to the back; a repeated key replaces the texture and
        // moves its key to the back without changing pixelCount.
        if (!textureDic.ContainsKey(task.url + task.contentName))
        {
            pixelCount += tex.height * tex.width;
            textureDic.Add(task.url + task.contentName, tex);
            textureKeyList.Add(new CacheKey(task.url + task.contentName, task.isVIP));
        }
        else
        {
            textureDic[task.url + task.contentName] = tex;
            textureKeyList.RemoveAll(x => x.key == task.url + task.contentName);
            textureKeyList.Add(new CacheKey(task.url + task.contentName, task.isVIP));
        }
    }

    /// <summary>
    /// isUnload stays set until the next frame, so evictions in the same frame start no more
    /// unloads.
    /// </summary>
    IEnumerator UnloadAsset()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
        yield return null;
        isUnload = false;
    }

    /// <summary>
    /// Frees unused assets when the application loses focus.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    /// <summary>
    /// With isNew true (a fresh request) the owner's queued tasks in both stages are removed, its
    /// in-flight tasks lose their callbacks, and the task is appended. With isNew false (a requeue)
    /// the task is appended only if its owner has nothing in threadTasks, curThreadTasks or
    /// wwwTasks. With a null owner every check is false, so nothing is removed and the task is
    /// always added.
    /// </summary>
    void AddThreadTask(Task task, bool isNew)
    {
        
        if (isNew)
        {
            threadTasks.RemoveAll(x => task.owner != null && x.owner == task.owner);
            wwwTasks.RemoveAll(x => task.owner != null && x.owner == task.owner);
            foreach (Task t in curThreadTasks)
            {
                if (task.owner != null && t.owner == task.owner)
                {
                    t.callback = null;
                }
            }
            foreach (Task t in curWwwTasks)
            {
                if (task.owner != null && t.owner == task.owner)
                {
                    t.callback = null;
                }
            }

            threadTasks.Add(task);
        }
        else
        {
            if (!threadTasks.Exists(x => task.owner != null && x.owner == task.owner) && !curThreadTasks.Exists(x => task.owner != null && x.owner == task.owner) && !wwwTasks.Exists(x => task.owner != null && x.owner == task.owner))
            {
                threadTasks.Add(task);
            }
        }
    }

    /// <summary>
    /// isNew true works as in AddThreadTask. With isNew false (a task back from download) the
    /// owner's queued download is checked first, then its queued load: whichever task has the
    /// larger addTime stays queued. If the owner's only other task is loading now, that load loses
    /// its callback and this task is not queued. Example: owner A asks for X at t1 and Y at t2; Y
    /// waits in wwwTasks when X returns, so X is dropped.
    /// </summary>
    void AddWwwTask(Task task, bool isNew)
    {
        if (isNew)
        {
            threadTasks.RemoveAll(x => task.owner != null && x.owner == task.owner);
            wwwTasks.RemoveAll(x => task.owner != null && x.owner == task.owner);
            foreach (Task t in curThreadTasks)
            {
                if (task.owner != null && t.owner == task.owner)
                {
                    t.callback = null;
                }
            }
            foreach (Task t in curWwwTasks)
            {
                if (task.owner != null && t.owner == task.owner)
                {
                    t.callback = null;
                }
            }

            wwwTasks.Add(task);
        }
        else
        {
            Task threadTask = threadTasks.Find(x => task.owner != null && x.owner == task.owner);
            Task wwwTask = wwwTasks.Find(x => task.owner != null && x.owner == task.owner);
            Task curWwwTask = curWwwTasks.Find(x => task.owner != null && x.owner == task.owner);

            if (threadTask == null && wwwTask == null && curWwwTask == null)
            {
                wwwTasks.Add(task);
            }
            else if (threadTask != null)
            {
                if (task.addTime > threadTask.addTime)
                {
                    threadTasks.Remove(threadTask);
                    wwwTasks.Add(task);
                }
            }
            else if (wwwTask != null)
            {
                if (task.addTime > wwwTask.addTime)
                {
                    wwwTasks.Remove(wwwTask);
                    wwwTasks.Add(task);
                }
            }
            else if (curWwwTask != null)
            {
                curWwwTask.callback = null;
            }
        }
    }

    /// <summary>
    /// A cache hit updates the VIP flag, cancels the owner's other requests and calls back before
    /// returning, without changing the key's eviction position. A miss looks in the persistent
    /// folder, the AssetsPack folder and streaming assets, in that order, and falls back to a
    /// download.
    /// </summary>
    void AddTask(string url, string contentName, int tryTime, bool readable, string localPath, bool isVIP, GameObject owner, Action<Texture2D> callback, bool isReturnNone = true)
    {
        curOwner = owner;
        
        Texture2D texture = null;

        if (textureDic.TryGetValue(url + contentName, out texture))
        {
            textureKeyList.Find(x => x.key == url + contentName).isVip = isVIP;
            threadTasks.RemoveAll(x => owner != null && x.owner == owner);
            wwwTasks.RemoveAll(x => owner != null && x.owner == owner);
            foreach (Task t in curThreadTasks)
            {
                if (owner != null && t.owner == owner)
                {
                    t.callback = null;
                }
            }
            foreach (Task t in curWwwTasks)
            {
                if (owner != null && t.owner == owner)
                {
                    t.callback = null;
                }
            }

            // The callback runs inside this call, while curOwner is still set.
            if (callback != null)
            {
                callback(texture);
            }

            curOwner = null;
            return;
        }

        string loadP = Application.persistentDataPath + "/" + localPath;
        string loadA = Application.persistentDataPath + "/AssetsPack/" + localPath;
        string loadS = Application.streamingAssetsPath + "/" + localPath;

        if (File.Exists(loadP + contentName))
        {
            Task task = new Task(url, contentName, tryTime, readable, loadP, isVIP, localPath, owner, callback, isReturnNone);

            // The file exists, but the same file is still downloading, so the task waits in the
            // download queue; once dispatched, StartDownload finds the file and finishes without
            // network access.
            if (curThreadTasks.Exists(x => (x.url + x.contentName).Equals(task.url + task.contentName)))
            {
                AddThreadTask(task, true);
            }
            else
            {
                task.localPath = "file://" + task.localPath;
                AddWwwTask(task, true);
            }
            
        }
        else if (File.Exists(loadA + contentName))
        {
            loadA = "file://" + loadA;
            Task task = new Task(url, contentName, tryTime, readable, loadA, isVIP, localPath, owner, callback, isReturnNone);
            AddWwwTask(task, true);

        }
        else if (GlobalTools.IsInStreaming(localPath + contentName))
        {
            loadS = loadS;
            Task task = new Task(url, contentName, tryTime, readable, loadS, isVIP, localPath, owner, callback, isReturnNone);
            AddWwwTask(task, true);
        }
        else
        {
            // Not found locally: download into the persistent folder; baseLocal keeps localPath so
            // retries can rebuild that path.
            Task task = new Task(url, contentName, tryTime, readable, loadP, isVIP, localPath, owner, callback, isReturnNone);
            AddThreadTask(task, true);
        }

        curOwner = null;
    }

    /// <summary>
    /// Removes the owner's queued tasks and clears callbacks of its in-flight ones. Unlike AddTask,
    /// the queue removal also matches a null owner, so CancelTask(null) removes every ownerless
    /// queued task.
    /// </summary>
    public void CancelTask(GameObject owner)
    {
        threadTasks.RemoveAll(x => x.owner == owner);
        wwwTasks.RemoveAll(x => x.owner == owner);
        foreach (Task task in curThreadTasks)
        {
            if (owner != null && task.owner == owner)
            {
                task.callback = null;
            }
        }
        foreach (Task task in curWwwTasks)
        {
            if (owner != null && task.owner == owner)
            {
                task.callback = null;
            }
        }
    }

    /// <summary>
    /// Inserts an externally made texture as non-VIP without adding to pixelCount; an existing key
    /// is replaced in place, keeping its eviction position.
    /// </summary>
    public void UpdateTextureDic(string key, Texture2D Value)
    {
        if (!textureDic.ContainsKey(key))
        {
            textureDic.Add(key, Value);
            textureKeyList.Add(new CacheKey(key, false));
        }
        else
        {
            textureDic[key] = Value;
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Clears every VIP flag so the next eviction can drop those textures.
    /// </summary>
    public void CancelVip()
    {
        for (int i = 0; i < textureKeyList.Count; i++)
        {
            if (textureKeyList[i].isVip)
            {
                textureKeyList[i].isVip = false;
            }
        }
    }

    /// <summary>
    /// Returns key and texture pairs of all VIP entries, or null when there are fewer than two.
    /// </summary>
    internal List<ScrewPackage> SlideTexture()
    {
        List<ScrewPackage> clearCache = new List<ScrewPackage>();

        for (int i = 0; i < textureKeyList.Count; i++)
        {
            if (textureKeyList[i].isVip)
            {
                clearCache.Add(new ScrewPackage(textureKeyList[i].key, textureDic[textureKeyList[i].key]));
            }
        }

        if(clearCache.Count > 1)
        {
            return clearCache;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Drops every cached reference and resets the pixel count; tasks in progress are not affected.
    /// </summary>
    public void CleanCache()
    {
        pixelCount = 0;
        textureKeyList.Clear();
        textureDic.Clear();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// "A-B" becomes "A-2d-B.jpg", e.g. "sofa-01" gives "sofa-2d-01.jpg"; parts after a second '-'
    /// are dropped, and a name with no '-' throws IndexOutOfRangeException. Three tries instead of
    /// two.
    /// </summary>
    public void AddFuniturePicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = (picName.Split('-')[0] + "-2d-" + picName.Split('-')[1]) + ".jpg";

        string localPath = ResourceURL.Instance.FurniturePictureCache;
        string url = ResourceURL.Instance.FurniturePictureUrl;

        AddTask(url, picName, 3, false, localPath, false, owner, callback);
    }

    /// <summary>
    /// Same naming as AddFuniturePicTask, with the small picture folder and url.
    /// </summary>
    public void AddFunitureSmallPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = (picName.Split('-')[0] + "-2d-" + picName.Split('-')[1]) + ".jpg";

        string localPath = ResourceURL.Instance.FurnitureSmallCache;
        string url = ResourceURL.Instance.FurnitureSmallUrl;

        AddTask(url, picName, 3, false, localPath, false, owner, callback);
    }

    /// <summary>
    /// Two tries, non-readable texture, not VIP.
    /// </summary>
    public void AddScenePicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        
        string localPath = ResourceURL.Instance.HousePicCache;
        string url = ResourceURL.Instance.HousePicUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }

    /// <summary>
    /// The only wrapper that passes a VIP flag through to the cache.
    /// </summary>
    public void AddSceneBackTask(string picName, GameObject owner, Action<Texture2D> callback, bool isVIP = false)
    {
        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.HouseBackCache;
        string url = ResourceURL.Instance.HouseBackUrl;
        AddTask(url, picName, 2, false, localPath, isVIP, owner, callback);
    }

    /// <summary>
    /// Shares folder and url with AddWorksPicSmallTask; the "_small" suffix keeps the two sizes as
    /// separate files and cache keys.
    /// </summary>
    public void AddWorksPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.WorksPictureCache;
        string url = ResourceURL.Instance.WorksPictureUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }

    public void AddWorksPicSmallTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + "_small.jpg";

        string localPath = ResourceURL.Instance.WorksPictureCache;
        string url = ResourceURL.Instance.WorksPictureUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }

    public void AddSystemPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.SystemPicCache;
        string url = ResourceURL.Instance.SystempPicUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }

    /// <summary>
    /// Names shorter than five characters are ignored and the callback is never called.
    /// </summary>
    public void AddPhotoPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {

        if (picName.Length < 5)
        {
            return;
        }

        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.PhotoPicCache;
        string url = ResourceURL.Instance.PhotoPicUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback, false);
    }

    /// <summary>
    /// Url and cache folder both come from ResourceURL.
    /// </summary>
    public void AddCollectionBookTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        AddTask(ResourceURL.Instance.CollectionBook, picName, 2, false, ResourceURL.Instance.CollectionBookCache, false, owner, callback, false);
    }

    public void AddFlowerDetailTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        AddTask(ResourceURL.Instance.FlowerDetail, picName, 2, false, ResourceURL.Instance.FlowerDetailCache, false, owner, callback, false);
    }

    /// <summary>
    /// Shares the PhotoPicCache folder with AddPhotoPicTask, so a file with the same name
    /// downloaded by either is found on disk by the other, though their cache keys differ by url.
    /// </summary>
    public void AddFbPhotoPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.PhotoPicCache;
        string url = ResourceURL.Instance.FBPhotoUrl;
        AddTask(url, picName, 2, true, localPath, false, owner, callback, false);
    }
    public void AddSubmitPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + ".jpg";

        string localPath = ResourceURL.Instance.SubmitCache;

        // The cache path also serves as the url. Only this and the Facebook photo (encoded again
        // for its upload) ask for a readable texture.
        AddTask(localPath, picName, 2, true, localPath, false, owner, callback);
    }
    /// <summary>
    /// The "_icon" and "_body" suffixes keep the two pictures of an article apart in the same
    /// folder.
    /// </summary>
    public void AddArticlesPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + "_icon.jpg";

        string localPath = ResourceURL.Instance.ArticlesPicCache;
        string url = ResourceURL.Instance.ArticlesPicUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }

    public void AddArticlesInfoPicTask(string picName, GameObject owner, Action<Texture2D> callback)
    {
        picName = picName + "_body.jpg";

        string localPath = ResourceURL.Instance.ArticlesPicCache;
        string url = ResourceURL.Instance.ArticlesPicUrl;
        AddTask(url, picName, 2, false, localPath, false, owner, callback);
    }
}
