/*
 * Runs a Unity client's hot update. It reads the local Project.manifest and compares its
 * major.minor version with the compiled code version. It then asks the server through
 * "check_update" whether a big, small or no update applies, and either reports the big update,
 * downloads changed files into a cache folder, or goes straight on to script execution. Control
 * passes through coroutines and callbacks: StartUpdate, LoadingLocalVerFile, CompareCodeAndMeta,
 * SendCheckUpdate and BackCheckUpdate, then for a small update UpdateFile, LoadingServerPro,
 * CreateDownloadList, DownloadFile, SaveFile and updateOneFrame, and finally StartMD5Check and
 * UpdateFinishOrNone, which runs the Script/ assets in the Lua environment. Shared fields hold
 * both manifests, the base URL chosen by the CDN probe, the total sizes and report strings that
 * keep growing. The caller sees progress only through the three events, and must call
 * StartMD5FileDownload itself after MD5_DOWNLOAD_TIP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Unity.IO.Compression;
using UnityEngine;
using XLua;

    /// <summary>
    /// 下载状态
    /// </summary>
    public enum UpdateStatus
    {
        //进度信息
        INFO,

        ///错误
        ERROR,
        ///大版本
        BIG,
        ///小版本
        SMALL,
        ///解压
        UNZIP,
        ///更新结束
        NONE,
        ///需强制更新
        MUST,
        ///提示需md5下载
        MD5_DOWNLOAD_TIP,
        ///重新检查更新
        RESTART
    }

    /// <summary>
    /// 热更新管理器
    /// </summary>
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    [XLua.ReflectionUse]
    public class UpdateMgr : MonoBehaviour
    {
        /// <summary>
        /// 检查更新回调
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="Info"></param>
        public delegate void CallbackStatus(UpdateStatus Status, string Info);
        /// <summary>
        /// Every raise is guarded by a null check. Without a subscriber, the stages that end the
        /// flow (ERROR, MD5_DOWNLOAD_TIP, RESTART, BIG) just stop silently.
        /// </summary>
        public event CallbackStatus UpdateStatusEvent;

        ///<summary>
        ///下载进度回调
        ///</summary>
        ///<param name="DownFileSize"></param>
        ///<param name="AllDownFileSize"></param>
        public delegate void CallbackPace(float DownFileSize, float AllDownFileSize);
        /// <summary>
        /// Receives the downloaded amount accumulated by CountDownPaceAndSpeed, together with the
        /// total that the downloading coroutine passed in.
        /// </summary>
        public event CallbackPace UpdateDataPaceEvent;

        ///<summary>
        ///下载速度回调
        ///</summary>
        ///<param name="DownFileSpeed"></param>
        public delegate void CallbackSpeed(float DownFileSpeed);
        /// <summary>
        /// Receives the part of the current file covered since the previous sample, divided by the
        /// seconds elapsed since that sample.
        /// </summary>
        public event CallbackSpeed UpdateDataSpeedEvent;

        #region 参数

        /// <summary>
        /// 热更代码版本号
        /// </summary>
        private const string CodeVer = "1.17.0";

        /// <summary>
        /// 文件下载主目录
        /// </summary>
        private string UpdatePathBase = UpdateBase() + "Update{0}/StreamingAssets/";
        /// <summary>
        /// Uses the same template shape as UpdatePathBase. The {0} slot is filled with the server
        /// version with its dots removed, so "1.17.3" gives ".../Update1173/StreamingAssets/".
        /// CheckCDNNetwork probes this base first.
        /// </summary>
        private string UpdatePathBase2 = UpdateBase() + "Update{0}/StreamingAssets/";
        /// <summary>
        /// This template replaces whichever base is chosen whenever PlayerPrefs holds the key
        /// "debugMall".
        /// </summary>
        private string UpdatePathDebugBase = UpdateBase() + "UpdateTest{0}/StreamingAssets/";

        // The update files come from this machine for a run: GAME_UPDATE_BASE, else GAME_SERVER + "/files/".
        private static string UpdateBase()
        {
            // The field initializers call this, so the environment is read once per instance.
            // GAME_UPDATE_BASE is used untrimmed, so it must end with '/' for "Update{0}" to
            // become its own path segment.
            string env = Environment.GetEnvironmentVariable("GAME_UPDATE_BASE");
            return !string.IsNullOrEmpty(env) ? env : (Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:5080").TrimEnd('/') + "/files/";
        }
        /// <summary>
        /// The base template actually in use. StartUpdate sets it to UpdatePathBase2 until the CDN
        /// probe has run. After that, CheckCDNNetwork, MD5_CDN or the parse-failure retry in
        /// LoadingServerPro may switch it to UpdatePathBase.
        /// </summary>
        private string UpdatePathUrl;

        /// <summary>
        /// 文件下载目录
        /// </summary>
        private string UpdateProjectPath;

        /// <summary>
        /// 服务器项目版本号
        /// </summary>
        private string ServerVer;

        /// <summary>
        /// 下载路径
        /// </summary>
        private string UpdateDataPath;

        /// <summary>
        /// 缓存目录
        /// </summary>
        private string CacheDataPath;

        /// <summary>
        /// 本地Meta表
        /// </summary>
        private ProjectManifest LocalProJson;

        /// <summary>
        /// 服务器Meta表
        /// </summary>
        private ProjectManifest ServerProJson;

        /// <summary>
        /// 下载总大小
        /// </summary>
        private float AllSize;

        /// <summary>
        /// 下载总时间
        /// </summary>
        private float DownTime;

        /// <summary>
        /// 下载等待时间
        /// </summary>
        private WaitForSeconds waitTime = new WaitForSeconds(1);

        /// <summary>
        /// 是否下载压缩包
        /// </summary>
        private bool isDownloadZip = true;

        /// <summary>
        /// 需要g下载的MD5Meta文件
        /// </summary>
        private List<ManifestAsset> MD5CheckDownloadList = new List<ManifestAsset>();

        /// <summary>
        /// 错误MD5检查次数
        /// </summary>
        private int MD5CheckTimes;

        /// <summary>
        /// 需要MD5Check
        /// </summary>
        private bool isCheckMD5;

        /// <summary>
        /// MD5未通过下载大小
        /// </summary>
        private int MD5DownLoadSize;

        /// <summary>
        /// CDN已检测
        /// </summary>
        private bool isCheckedCDN;

        /// <summary>
        /// 允许CDN加速
        /// </summary>
        private bool enCDN;

        /// <summary>
        /// 允许ZIP加速
        /// </summary>
        private bool enZIP;

        /// <summary>
        /// 允许校验
        /// </summary>
        private bool enCHK;

        #endregion

        #region Error

        ///错误次数
        private int ErrorNum;

        ///上报统计
        private string str902 = string.Empty, str913 = string.Empty, str903 = string.Empty, str912 = string.Empty;

        #endregion

        #region 检查更新
        /// <summary>
        /// 开始检查更新
        /// </summary>
        public void StartUpdate(bool CheckMD5)
        {
            // The request alone is not enough: StartMD5Check runs the check only when the server's
            // enCHK flag is also true.
            this.isCheckMD5 = CheckMD5;

            // Only ErrorNum is reset here. The str9xx report strings keep every earlier entry, so
            // repeated runs on one instance send ever longer strings.
            ErrorNum = 0;

            // Merged update files end up under UpdateAssets. Downloads go to CacheAssets first,
            // and updateOneFrame copies them across and then deletes the cache.
            UpdateDataPath = Application.persistentDataPath + "/UpdateAssets";
            CacheDataPath = Application.persistentDataPath + "/CacheAssets";

            // Once the CDN probe has chosen a base, that choice survives a RESTART on this
            // instance.
            if (!isCheckedCDN)
            {
                UpdatePathUrl = UpdatePathBase2;
            }

            // The check continues asynchronously, so StartUpdate returns before any file is read.
            StartCoroutine(LoadingLocalVerFile(CompareCodeAndMeta));
        }

        /// <summary>
        /// 读取本地Meta文件表
        /// </summary>
        string[] ReadLocalMetaList()
        {
            // The empty loop spins on isDone in the current frame, so this call blocks until the
            // load completes. CheckMD5Files calls it from inside a coroutine.
            var www = GlobalTools.GetLocalAsset("MetaList.txt", true);

            while (!www.isDone) { }

            // Entries are separated by '|', so "a.txt|b.txt" yields two names, each relative to
            // "Meta/". An empty text yields one empty entry.
            return www.text.Split('|').ToArray();
        }

        /// <summary>
        /// 读取本地资源
        /// </summary>
        /// <param name="CallBack"></param>
        /// <returns></returns>
        private IEnumerator LoadingLocalVerFile(Action CallBack)
        {
            // On a load error the coroutine reports and raises ERROR without calling CallBack, so
            // the update stops there.
            WWW www = GlobalTools.GetLocalAsset("Project.manifest", true);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                ErrorNum++;
                // The whole accumulated string is sent each time, with one "|"-terminated entry
                // added per error.
                str903 = str903 + string.Format("E:0MB/0MB:0:{0}", ErrorNum) + "|";
                NetWork.Instance.SendError(903, str903);
                if (UpdateStatusEvent != null)
                {
                    UpdateStatusEvent(UpdateStatus.ERROR, "LoadingLocalVerFile " + www.error);
                }
            }
            else
            {
                // This overwrites LocalProJson on every call; CompareCodeAndMeta and the later
                // stages read it.
                LocalProJson = JsonUtility.FromJson<ProjectManifest>(www.text);
                www.Dispose();

                CallBack();
            }
        }

        /// <summary>
        /// 检查阶段：比较代码版本号与本地Meta大版本号
        /// </summary>
        private void CompareCodeAndMeta()
        {
            //清除Meta重新下载
            if (!IsBigVerEquality(CodeVer, LocalProJson.Version))
            {
                // The code version and the manifest differ in major or minor part. For example,
                // "1.17.0" against "1.16.4" lands here, while "1.17.9" does not. The downloaded
                // UpdateAssets folder is removed, then Project.manifest is read again and compared
                // again.
                if (Directory.Exists(UpdateDataPath))
                {
                    Directory.Delete(UpdateDataPath, true);
                }

                StartCoroutine(LoadingLocalVerFile(CompareCodeAndMeta));
            }
            else
            {
                // Only major and minor have to match, so the full local version, patch part
                // included, is what the server receives as clientVes.
                SendCheckUpdate(LocalProJson.Version);
            }
        }
        #endregion

        #region 检查更新回调方法
        /// <summary>
        /// 检查阶段：开始向服务器发送检查更新
        /// </summary>
        /// <param name="LocalVer"></param>
        private void SendCheckUpdate(string LocalVer)
        {
            if (UpdateStatusEvent != null)
            {
                // INFO carries the local manifest version before the request is sent.
                UpdateStatusEvent(UpdateStatus.INFO, LocalVer);
            }

            CheckInfoSend m_checkInfoSend = new CheckInfoSend()
            {
                clientVes = LocalVer
            };

            string sendString = JsonUtility.ToJson(m_checkInfoSend);
            // NetWork calls BackCheckUpdate with the response; its back field holds the JSON that
            // the callback parses.
            NetWork.Instance.NetWortRequest("check_update", sendString, BackCheckUpdate);
        }

        /// <summary>
        /// 检查阶段：开始处理服务器返回的检查更新
        /// </summary>
        /// <param name="BackInfo"></param>
        private void BackCheckUpdate(BackBean BackInfo)
        {
            CheckInfoBack m_checkInfoBack = JsonUtility.FromJson<CheckInfoBack>(BackInfo.back);

            // ServerVer names the download folder and must equal the version of any cached server
            // manifest for that cache to be reused.
            ServerVer = m_checkInfoBack.newVersion;

            // These three flags steer later stages. enCDN controls the HEAD probe, enZIP allows
            // .zip downloads of Meta files, and enCHK controls the probe and MD5 check in the
            // no-update path.
            enCDN = m_checkInfoBack.enCDN;
            enZIP = m_checkInfoBack.enZIP;
            enCHK = m_checkInfoBack.enCHK;

            // bigUpdate is tested first, so when both flags are set the big-update branch wins.
            if (m_checkInfoBack.bigUpdate)
            {
                // Report failures are swallowed so that a broken report never stops the update.
                try
                {
                    str902 = str902 + string.Format("B:{0}:{1}:{2}", LocalProJson.Version, ServerVer, NetWork.Instance.Error902Num) + "|";
                    NetWork.Instance.SendError(902, str902);
                    NetWork.Instance.SendError(911, string.Format("N:{0}", "无下载"));
                }
                catch (System.Exception)
                {

                }

                // The BIG payload joins the two response fields with '-', e.g. type 2 and apk 5
                // give "2-5".
                ChangePack(string.Format("{0}-{1}", m_checkInfoBack.type, m_checkInfoBack.apk));
            }
            else if (m_checkInfoBack.smallUpdate)
            {
                try
                {
                    str902 = str902 + string.Format("M:{0}:{1}:{2}", LocalProJson.Version, ServerVer, NetWork.Instance.Error902Num) + "|";
                    NetWork.Instance.SendError(902, str902);
                }
                catch (System.Exception)
                {

                }

                // This must run before UpdateFile, because it sets UpdateProjectPath, the base
                // that LoadingServerPro and DownloadFile download from.
                CheckCDNNetwork();

                UpdateFile();
            }
            else if (!m_checkInfoBack.smallUpdate && !m_checkInfoBack.bigUpdate)
            {
                try
                {
                    str902 = str902 + string.Format("N:{0}:{1}:{2}", LocalProJson.Version, ServerVer, NetWork.Instance.Error902Num) + "|";
                    NetWork.Instance.SendError(902, str902);
                }
                catch (System.Exception)
                {

                }

                // This sets UpdateProjectPath even when no download follows, so a later MD5 repair
                // download has a base URL.
                MD5_CDN();

                // ServerProJson is non-null here only when an earlier LoadingServerPro on this
                // instance left it set, for example after a small update and a RESTART. Its
                // version then replaces ServerVer, and its asset list is the one whose scripts
                // run.
                if (ServerProJson == null)
                {
                    if (isCheckMD5)
                    {
                        StartMD5Check();
                    }
                    else
                    {
                        // With no server manifest and no MD5 check requested, the scripts listed
                        // in the local manifest run directly.
                        StartCoroutine(UpdateFinishOrNone(LocalProJson));
                    }
                }
                else
                {
                    ServerVer = ServerProJson.Version;
                    StartMD5Check();
                }
            }
        }

        /// <summary>
        /// CDN&MD5检测
        /// </summary>
        private void MD5_CDN()
        {
            // With enCHK, CheckCDNNetwork picks the base (probing only if enCDN). Otherwise the
            // main base is used without any network probe.
            if (enCHK)
            {
                CheckCDNNetwork();
            }
            else
            {
                UpdatePathUrl = UpdatePathBase;
                // For example, server version "1.17.3" gives the main template with "1173" in
                // place of {0}, unless the debug key is present.
                UpdateProjectPath = string.Format(PlayerPrefs.HasKey("debugMall") ? UpdatePathDebugBase : UpdatePathUrl, ServerVer.Replace(".", string.Empty));
            }
        }
        #endregion

        #region MD5校验
        /// <summary>
        /// 有本地Meta时 开始md5校验
        /// </summary>
        private void StartMD5Check()
        {
            // Verification needs both the caller's request and the server's enCHK flag; either one
            // being false skips straight to running the scripts.
            if (isCheckMD5 && enCHK)
            {
                StartCoroutine(CheckMD5Files());
            }
            else
            {
                // The server manifest is preferred when one was loaded, so the scripts of the
                // newest version run.
                StartCoroutine(UpdateFinishOrNone(ServerProJson != null ? ServerProJson : LocalProJson));
            }
        }

        /// <summary>
        /// md5Check
        /// </summary>
        private IEnumerator CheckMD5Files()
        {
            // Waits one frame before the blocking ReadLocalMetaList call.
            yield return null;

            string[] m_MetaFiles = ReadLocalMetaList();

            #region 本地MetaMD5统计

            /// <summary>
            /// MD5未通过下载列表
            /// </summary>
            if (MD5CheckDownloadList == null)
            {
                MD5CheckDownloadList = new List<ManifestAsset>();
            }
            else
            {
                // Cleared rather than recreated, so StartMD5FileDownload always sees only the
                // failures from the latest check.
                MD5CheckDownloadList.Clear();
            }

            /// <summary>
            /// MD5未通过下载大小
            /// </summary>
            int m_DownloadFileSize = 0;

            /// <summary>
            /// metaList缓存
            /// </summary>
            Dictionary<string, ManifestAsset> DownloadMananote = new Dictionary<string, ManifestAsset>();

            /// <summary>
            /// 生成本地md5表
            /// </summary>
            for (int j = 0; j < LocalProJson.Assets.Length; j++)
            {
                // Keys are full manifest names including "Meta/", which is why the lookup below
                // adds that prefix. A duplicate name keeps the last entry.
                DownloadMananote[LocalProJson.Assets[j].FileName] = LocalProJson.Assets[j];
            }

            /// <summary>
            /// 将本地文件与Meta表对比
            /// </summary>
            for (int i = 0; i < m_MetaFiles.Length; i++)
            {
                // Each listed meta file is loaded through the same local loader that the rest of
                // the client uses.
                WWW m_LoadMeta = GlobalTools.GetLocalAsset("Meta/" + m_MetaFiles[i], true);

                yield return m_LoadMeta;

                using (MD5 md5Hash = MD5.Create())
                {
                    // Each byte becomes two lowercase hex digits (0xAB gives "ab"). Equals is
                    // ordinal and case-sensitive, so the manifest Md5 must be lowercase hex to
                    // match.
                    byte[] m_LocalHash = md5Hash.ComputeHash(m_LoadMeta.bytes);

                    StringBuilder m_LocalSb = new StringBuilder();

                    for (int k = 0; k < m_LocalHash.Length; k++)
                    {
                        m_LocalSb.Append(m_LocalHash[k].ToString("x2"));
                    }

                    var m_LocalFileName = "Meta/" + m_MetaFiles[i];

                    ManifestAsset m_ManifestAsset;
                    // Files listed in MetaList but absent from the manifest are skipped, because
                    // TryGetValue leaves the asset null.
                    DownloadMananote.TryGetValue(m_LocalFileName, out m_ManifestAsset);
                    if (m_ManifestAsset != null && !m_ManifestAsset.Md5.Equals(m_LocalSb.ToString()))
                    {
                        // Any downloaded copy under UpdateAssets is removed, so the mismatching
                        // file is not kept while a replacement is pending.
                        string m_LocalFilePath = Application.persistentDataPath + "/UpdateAssets/Meta/" + m_MetaFiles[i];
                        if (File.Exists(m_LocalFilePath))
                        {
                            File.Delete(m_LocalFilePath);
                        }

                        ManifestAsset tempAsset = new ManifestAsset();

                        // The name is stored without "Meta/" because DownloadMD5CheckedFile adds
                        // that prefix itself.
                        tempAsset.FileName = m_MetaFiles[i];
                        tempAsset.FileSize = m_ManifestAsset.FileSize;

                        MD5CheckDownloadList.Add(tempAsset);
                        m_DownloadFileSize += m_ManifestAsset.FileSize;
                    }
                }
            }

            // This is integer division before the float assignment, so 3000 gives 2 and any total
            // under 1024 becomes 0.
            AllSize = (m_DownloadFileSize) / 1024;

            #endregion

            if (MD5CheckDownloadList.Count > 0)
            {
                // For example, 2 mismatches out of 40 files on the first check append "E:2/40:0|";
                // MD5CheckTimes is incremented only afterwards.
                str913 = str913 + string.Format("E:{0}:{1}", (MD5CheckDownloadList.Count + "/" + m_MetaFiles.Length), MD5CheckTimes) + "|";
                NetWork.Instance.SendError(913, str913);
                MD5CheckTimes++;
                if (UpdateStatusEvent != null)
                {
                    // The flow pauses here until the caller decides to call StartMD5FileDownload.
                    UpdateStatusEvent(UpdateStatus.MD5_DOWNLOAD_TIP, string.Empty);
                }
            }
            else
            {
                str913 = str913 + string.Format("Y:{0}:{1}", (m_MetaFiles.Length + "/" + m_MetaFiles.Length), MD5CheckTimes) + "|";
                NetWork.Instance.SendError(913, str913);
                // All hashes matched, so the scripts run.
                StartCoroutine(UpdateFinishOrNone(ServerProJson != null ? ServerProJson : LocalProJson));
            }
        }

        /// <summary>
        /// 服务器下载MD5校验失败文件到本地 然后重进游戏
        /// </summary>
        public void StartMD5FileDownload()
        {
            // Downloads the list built by the most recent CheckMD5Files.
            StartCoroutine(DownloadMD5CheckedFile(MD5CheckDownloadList));
        }

        /// <summary>
        /// 下载MD5校验失败文件
        /// </summary>
        private IEnumerator DownloadMD5CheckedFile(List<ManifestAsset> DownloadList)
        {
            /// <summary>
            /// 下载资源对象
            /// </summary>
            WWW www = null;

            /// <summary>
            /// 下载进度 下载时间 本次下载量
            /// </summary>
            float AllDownSize = 0, StartTime = 0, DownFileSize = 0;

            for (int i = 0; i < DownloadList.Count; i++)
            {
                string FileName = DownloadList[i].FileName;

                // The HHmmss suffix, e.g. "?140509" at 14:05:09, makes the URL differ between
                // requests, so a response cached by URL is not reused.
                www = new WWW(UpdateProjectPath + "Meta/" + FileName + "?" + System.DateTime.Now.ToString("HHmmss"));

                StartTime = Time.time;
                // AllDownSize is the per-file progress baseline here and restarts at 0 for each
                // file. DownFileSize keeps accumulating across files.
                AllDownSize = 0;

                //添加指示剂
                while (!www.isDone)
                {
                    // Progress is sampled at most once every 0.1 seconds of game time.
                    if (Time.time - StartTime > 0.1f)
                    {
                        CountDownPaceAndSpeed(ref StartTime, ref AllDownSize, ref DownFileSize, www.progress, DownloadList[i].FileSize, this.AllSize);
                    }
                    yield return null;
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    ErrorNum++;
                    try
                    {
                        // DownTime is set only in CreateDownloadList. When no small update ran on
                        // this instance it is still 0, so the value is the time since startup.
                        str903 = str903 + string.Format("E:{0:F2}:{1}", (Time.realtimeSinceStartup - DownTime), ErrorNum) + "|";
                        NetWork.Instance.SendError(903, str903);
                    }
                    catch (System.Exception)
                    {

                    }
                    if (UpdateStatusEvent != null)
                    {
                        UpdateStatusEvent(UpdateStatus.ERROR, "DownloadFile " + DownloadList[i] + " " + www.error);
                    }
                    GlobalTools.DebugLog("---DownloadFileError---" + DownloadList[i], 1);
                    // Stops at the first failed file; files written before it stay in
                    // UpdateAssets/Meta.
                    yield break;
                }

                // A final sample adds whatever progress happened after the last timed sample.
                CountDownPaceAndSpeed(ref StartTime, ref AllDownSize, ref DownFileSize, www.progress, DownloadList[i].FileSize, this.AllSize);

                //写入本地
                string path = Application.persistentDataPath + "/UpdateAssets" + "/" + "Meta/" + DownloadList[i].FileName;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Repaired files go straight into UpdateAssets/Meta rather than through the cache
                // folder.
                File.WriteAllBytes(path, www.bytes);

                GlobalTools.DebugLog("---DownloadFile---" + (i + 1) + "/" + DownloadList.Count, 1);
            }

            if (www != null) www.Dispose();

            if (UpdateStatusEvent != null)
            {
                // RESTART asks the caller to run the update again, so the repaired files are
                // checked anew.
                UpdateStatusEvent(UpdateStatus.RESTART, string.Empty);
            }
        }
        #endregion

        #region 大版本更新
        /// <summary>
        /// Raises MUST with the server version string as its payload.
        /// </summary>
        private void MustChangePack()
        {
            if (UpdateStatusEvent != null)
            {
                UpdateStatusEvent(UpdateStatus.MUST, ServerVer);
            }
        }
        /// <summary>
        /// 报告方法,通知大版本更新
        /// </summary>
        private void ChangePack(string path)
        {
            // The payload is the "type-apk" string built in BackCheckUpdate.
            if (UpdateStatusEvent != null)
            {
                UpdateStatusEvent(UpdateStatus.BIG, path);
            }
        }
        #endregion

        #region 小版本更新
        /// <summary>
        /// 开始下载小版本文件
        /// </summary>
        void UpdateFile()
        {
            if (UpdateStatusEvent != null)
            {
                // SMALL carries the server version before the manifest is fetched.
                UpdateStatusEvent(UpdateStatus.SMALL, ServerVer);
            }

            // isUpdateFile true caches the fetched manifest in CacheAssets; isMetaFile false
            // selects Project.manifest.
            StartCoroutine(LoadingServerPro(CreateDownloadList, true, false));
        }
        #endregion

        #region 等待时间或则进入游戏状态

        /// <summary>
        /// 更新结束或则等待时间
        /// </summary>
        IEnumerator UpdateFinishOrNone(ProjectManifest ProJson)
        {
            yield return null;

            ///执行脚本
            ManifestAsset[] m_Assets = ProJson.Assets;

            for (int i = 0; i < m_Assets.Length; i++)
            {
                ManifestAsset m_Asset = m_Assets[i];

                // The match is a substring test, so any asset whose name contains "Script/"
                // anywhere is executed.
                if (m_Asset.FileName.Contains("Script/"))
                {
                    /// <summary>
                    /// 下载资源对象
                    /// </summary>
                    WWW www = GlobalTools.GetLocalAsset(m_Asset.FileName, true);

                    yield return www;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        ErrorNum++;
                        try
                        {
                            str903 = str903 + string.Format("E:0MB/0MB:0:{0}", ErrorNum) + "|";
                            NetWork.Instance.SendError(903, str903);
                        }
                        catch (System.Exception)
                        {

                        }
                        if (UpdateStatusEvent != null)
                        {
                            UpdateStatusEvent(UpdateStatus.ERROR, "UpdateFinishOrNone " + www.error);
                        }
                        yield break;
                    }
                    else
                    {
                        // Scripts run in manifest order in one shared Lua environment, so a later
                        // script can rely on globals that earlier ones define.
                        LuaGlobal.Instance.LuaEnv.DoString(www.text);
                        GlobalTools.DebugLog(www.text, 1);
                    }
                }
            }

            // MetaManager starts only after every matching script loaded and ran; any load error
            // exits before this call.
            MetaManager.Instance.Init(true);

            if (UpdateStatusEvent != null)
            {
                UpdateStatusEvent(UpdateStatus.NONE, ServerVer);
            }
        }

        #endregion

        #region 文件检查

        /// <summary>
        /// 检测CDN是否可用 并设置下载目录
        /// </summary>
        private void CheckCDNNetwork()
        {
            // Without CDN permission the main base is used, no probe runs, and isCheckedCDN stays
            // false.
            if (!enCDN)
            {
                UpdatePathUrl = UpdatePathBase;
                UpdateProjectPath = string.Format(PlayerPrefs.HasKey("debugMall") ? UpdatePathDebugBase : UpdatePathUrl, ServerVer.Replace(".", string.Empty));
            }
            else
            {
                if (isCheckedCDN)
                {
                    // The probe runs at most once per instance, and its chosen base is reused
                    // afterwards.
                    return;
                }

                string m_updateProjectPath;
                string m_updateProjectFile;

                try
                {
                    //GZPJ:CDN转换块
                    UpdateProjectPath = m_updateProjectPath = string.Format(PlayerPrefs.HasKey("debugMall") ? UpdatePathDebugBase : UpdatePathBase2, ServerVer.Replace(".", string.Empty));

                    m_updateProjectFile = m_updateProjectPath + "Project.manifest";

                    // This is a synchronous HEAD request with a 5000 ms timeout, so the calling
                    // frame can block for up to about five seconds.
                    HttpWebRequest request = WebRequest.Create(new Uri(m_updateProjectFile)) as HttpWebRequest;
                    request.Method = "HEAD";
                    request.Timeout = 5000;

                    // GetResponse throws WebException for error status codes and for timeouts, so
                    // most non-OK results land in the catch. Only a plain 200 selects
                    // UpdatePathBase2.
                    if (((HttpWebResponse)request.GetResponse()).StatusCode == HttpStatusCode.OK)
                    {
                        //GDWC:没有超时
                        UpdatePathUrl = UpdatePathBase2;
                        NetWork.Instance.SendError(911, string.Format("Y:{0}", "CDN"));
                    }
                    else
                    {
                        //GSWC:未同步
                        UpdatePathUrl = UpdatePathBase;
                        NetWork.Instance.SendError(911, string.Format("Y:{0}", "未同步"));
                    }
                    request = null;
                }
                catch
                {
                    //GCSJ:超时
                    UpdatePathUrl = UpdatePathBase;
                    NetWork.Instance.SendError(911, string.Format("Y:{0}", "超时"));
                }

                // Builds the final folder from the chosen base; the debug template still takes
                // precedence when its key is set.
                UpdateProjectPath = string.Format(PlayerPrefs.HasKey("debugMall") ? UpdatePathDebugBase : UpdatePathUrl, ServerVer.Replace(".", string.Empty));

                isCheckedCDN = true;
            }
        }
        #endregion

        #region 分析资源阶段
        /// <summary>
        /// 分析资源阶段：加载Meta资源
        /// </summary>
        /// <param name="CallBack"></param>
        /// <returns></returns>
        private IEnumerator LoadingServerPro(Action CallBack, bool isUpdateFile, bool isMetaFile)
    {
        // Cleared first so that a manifest from an earlier run never satisfies the check below by
        // accident.
        ServerProJson = null;

        var latestAssetPath = CacheDataPath + "/Project.manifest";
        // A cached manifest from an earlier attempt is reused only if it parses and its Version
        // equals ServerVer. Otherwise the whole cache folder, including any partial downloads, is
        // deleted.
        if (File.Exists(latestAssetPath))
        {
            WWW www = new WWW("file://" + latestAssetPath);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    ServerProJson = JsonUtility.FromJson<ProjectManifest>(www.text);
                }
                catch
                {
                    Directory.Delete(CacheDataPath, true);
                    ServerProJson = null;
                }

                if (ServerProJson != null && ServerProJson.Version != ServerVer)
                {
                    Directory.Delete(CacheDataPath, true);
                    ServerProJson = null;
                }
            }

            www.Dispose();
        }

        if (ServerProJson == null)
        {
            /// <summary>
            /// 下载资源对象
            /// </summary>
            WWW www = null;
            // isMetaFile selects Meta.manifest instead of Project.manifest; the only caller shown
            // passes false.
            if (isMetaFile)
            {
                www = new WWW(UpdateProjectPath + "Meta.manifest" + "?" + System.DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                www = new WWW(UpdateProjectPath + "Project.manifest" + "?" + System.DateTime.Now.ToString("HHmmss"));
            }

            // Yields each frame until the request finishes.
            while (!www.isDone)
            {
                yield return null;
            }

            // On a network error or an empty body, a new coroutine retries immediately with the
            // same arguments. There is no count limit and no delay, so an unreachable server keeps
            // retrying.
            if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
            {
                www.Dispose();

                ///GCSZ:G重试
                StartCoroutine(LoadingServerPro(CallBack, isUpdateFile, isMetaFile));
                
                yield break;
            }

            bool Success = true;

            ///GXFY:G写数据
            try
            {
                // JsonUtility throws on malformed JSON, which turns into Success false.
                ServerProJson = JsonUtility.FromJson<ProjectManifest>(www.text);
            }
            catch
            {
                Success = false;
            }


            ///解析失败时改用主目录重试
            if (!Success && string.IsNullOrEmpty(www.error) && UpdatePathUrl != UpdatePathBase)
            {
                // A parse failure while on the CDN base switches to the main base and retries once
                // there. A parse failure on the main base falls through to the error below.
                UpdatePathUrl = UpdatePathBase;

                UpdateProjectPath = string.Format(PlayerPrefs.HasKey("debugMall") ? UpdatePathDebugBase : UpdatePathUrl, ServerVer.Replace(".", string.Empty));

                www.Dispose();

                StartCoroutine(LoadingServerPro(CallBack, isUpdateFile, isMetaFile));
                
                yield break;
            }

            if (!Success || !string.IsNullOrEmpty(www.error))
            {
                ErrorNum++;
                try
                {
                    str903 = str903 + string.Format("E:0MB/0MB:0:{0}", ErrorNum) + "|";
                    NetWork.Instance.SendError(903, str903);
                }
                catch (System.Exception)
                {

                }
                if (UpdateStatusEvent != null)
                {
                    UpdateStatusEvent(UpdateStatus.ERROR, "LoadingServerPro " + www.error);
                }
                yield break;
            }

            // The text parsed successfully above, so parsing it again gives the same manifest.
            ServerProJson = JsonUtility.FromJson<ProjectManifest>(www.text);

            //写入缓存目录
            if (isUpdateFile)
            {
                // The manifest is cached only for file updates, so a rerun with the same ServerVer
                // skips fetching it again.
                Directory.CreateDirectory(Path.GetDirectoryName(latestAssetPath));
                File.WriteAllBytes(latestAssetPath, www.bytes);
            }


            GlobalTools.DebugLog(www.text, 1);

            www.Dispose();
        }

        // CallBack runs only once ServerProJson holds a manifest, whether it came from the cache
        // or from the server.
        CallBack();
    }
    #endregion

    #region 创建下载列表

    /// <summary>
    /// 创建下载列表
    /// </summary>
    void CreateDownloadList()
    {
        List<ManifestAsset> DownloadList = new List<ManifestAsset>();

        /// <summary>
        /// 下载大小
        /// </summary>
        float m_DownloadFileSize = 0;

        ///检查资源
        Dictionary<string, ManifestAsset> DownloadMananote = new Dictionary<string, ManifestAsset>();

        // Local assets are indexed by FileName; assets that exist only locally are ignored below.
        for (int j = 0; j < LocalProJson.Assets.Length; j++)
        {
            DownloadMananote[LocalProJson.Assets[j].FileName] = LocalProJson.Assets[j];
        }

        for (int i = 0; i < ServerProJson.Assets.Length; i++)
        {
            string FileName = ServerProJson.Assets[i].FileName;

            ManifestAsset m_manifestAsset;
            DownloadMananote.TryGetValue(ServerProJson.Assets[i].FileName, out m_manifestAsset);

            // A server asset is a candidate when it is new or its MD5 differs from the local
            // entry.
            if (m_manifestAsset == null || m_manifestAsset.Md5 != ServerProJson.Assets[i].Md5)
            {
                // In zip mode a download is skipped if its ".zip" name already exists in the
                // cache. Meta/ entries count FileSize2, the size used for zip downloads, and other
                // entries count FileSize.
                if (isDownloadZip && enZIP)
                {
                    if (!File.Exists(CacheDataPath + "/" + FileName.Replace(".txt", ".zip")))
                    {
                        if (ServerProJson.Assets[i].FileName.Contains("Meta/"))
                        {
                            m_DownloadFileSize += ServerProJson.Assets[i].FileSize2;
                        }
                        else
                        {
                            m_DownloadFileSize += ServerProJson.Assets[i].FileSize;
                        }
                        DownloadList.Add(ServerProJson.Assets[i]);
                    }
                }
                else
                {
                    // In plain mode a file already present in the cache from an interrupted run is
                    // not downloaded again.
                    if (!File.Exists(CacheDataPath + "/" + FileName))
                    {
                        m_DownloadFileSize += ServerProJson.Assets[i].FileSize;
                        DownloadList.Add(ServerProJson.Assets[i]);
                    }
                }
            }
        }

        // Float division, so 5120 gives 5 and 512 gives 0.5.
        m_DownloadFileSize /= 1024;

        AllSize = m_DownloadFileSize;

        // Marks the start of the download phase; the timings in the 903 reports are measured from
        // here.
        DownTime = Time.realtimeSinceStartup;

        // SaveFile is passed as the callback and runs only after every file in the list has
        // downloaded.
        StartCoroutine(DownloadFile(DownloadList, m_DownloadFileSize, SaveFile));
    }

    #endregion

    #region 下载文件
    /// <summary>
    /// 根据列表下载文件到本地
    /// </summary>
    IEnumerator DownloadFile(List<ManifestAsset> DownloadList, float AllDownSize, Action CallBack)
    {
        /// <summary>
        /// 下载资源对象
        /// </summary>
        WWW www = null;

        /// <summary>
        /// 下载进度 下载时间 下载量
        /// </summary>
        float AllDownedSize = 0, StartTime = 0, DownFileSize = 0;

        /// <summary>
        /// 当前文件是否为压缩包
        /// </summary>
        bool isZip = false;

        for (int i = 0; i < DownloadList.Count; i++)
        {
            string FileName = string.Empty;

            // Only names containing both "Meta/" and ".txt" may be fetched as archives, e.g.
            // "Meta/a.txt" becomes "Meta/a.zip".
            if (isZipPath(DownloadList[i].FileName))
            {
                if (isDownloadZip && enZIP)
                {
                    isZip = true;
                    FileName = DownloadList[i].FileName.Replace(".txt", ".zip");
                }
                else
                {
                    isZip = false;
                    FileName = DownloadList[i].FileName;
                }
            }
            else
            {
                isZip = false;
                FileName = DownloadList[i].FileName;
            }

            // The same HHmmss suffix as the repair download keeps each request URL distinct.
            www = new WWW(UpdateProjectPath + FileName + "?" + System.DateTime.Now.ToString("HHmmss"));

            StartTime = Time.time;
            AllDownedSize = 0;

            //添加指示剂
            while (!www.isDone)
            {
                if (Time.time - StartTime > 0.1f)
                {
                    // The size passed in matches what is actually transferred: FileSize2 for
                    // archives, FileSize otherwise.
                    CountDownPaceAndSpeed(ref StartTime, ref AllDownedSize, ref DownFileSize, www.progress, isZip ? DownloadList[i].FileSize2 : DownloadList[i].FileSize, AllDownSize);
                }
                yield return null;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                ErrorNum++;
                try
                {
                    // Sizes are formatted with two decimals after dividing by 1024, followed by
                    // the elapsed seconds since DownTime and the error count.
                    str903 = str903 + string.Format("E:{0:F2}MB/{1:F2}MB:{2:F2}:{3}", (DownFileSize / (1024f)), (AllDownSize / (1024f)), (Time.realtimeSinceStartup - DownTime), ErrorNum) + "|";
                    NetWork.Instance.SendError(903, str903);
                }
                catch (System.Exception)
                {

                }
                if (UpdateStatusEvent != null)
                {
                    UpdateStatusEvent(UpdateStatus.ERROR, "DownloadFile " + DownloadList[i].FileName + " " + www.error);
                }
                GlobalTools.DebugLog("---DownloadFileError---" + DownloadList[i].FileName, 1);

                // Stops at the first failed file; files already written stay in the cache, and
                // CreateDownloadList skips them on the next attempt.
                yield break;
            }

            CountDownPaceAndSpeed(ref StartTime, ref AllDownedSize, ref DownFileSize, www.progress, isZip ? DownloadList[i].FileSize2 : DownloadList[i].FileSize, AllDownSize);

            //写入本地
            string path = CacheDataPath + "/" + DownloadList[i].FileName;
            // Creates any nested folders in the asset's path before writing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            if (isZip)
            {
                // Archives are saved under their ".zip" name so UnzipFileSuccess can find and
                // expand them.
                File.WriteAllBytes(path.Replace(".txt", ".zip"), www.bytes);
            }
            else
            {
                File.WriteAllBytes(path, www.bytes);
            }

            GlobalTools.DebugLog("---DownloadFile---" + (i + 1) + "/" + DownloadList.Count, 1);
        }

        if (www != null) www.Dispose();

        // Calls SaveFile only after the whole list completed without error.
        CallBack();
    }

    #endregion

    #region 数据压缩

    /// <summary>
    /// 是否为Meta压缩文件
    /// </summary>
    /// <param name="fileName">文件名</param>
    /// <returns></returns>
    private bool isZipFile(string fileName)
    {
        // Both are substring tests, so "Meta/a.zip" gives true and "Script/a.zip" gives false.
        if (fileName.Contains("Meta/") && fileName.Contains(".zip"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 是否为可压缩下载的Meta文件
    /// </summary>
    /// <param name="fileName">文件名</param>
    /// <returns></returns>
    private bool isZipPath(string fileName)
    {
        // For example, "Meta/a.txt" gives true and "Script/a.txt" gives false.
        if (fileName.Contains("Meta/") && fileName.Contains(".txt"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gzip解压数据
    /// </summary>
    /// <param name="buffer">要解压的数据</param>
    /// <returns></returns>
    private byte[] DecompressByteToString(byte[] buffer)
    {
        try
        {
            // Decompressed bytes are gathered here in 1024-byte chunks until Read returns 0.
            MemoryStream stream = new MemoryStream();
            GZipStream stream2 = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress, true);
            int count = 0;
            byte[] data = new byte[1024];

            while ((count = stream2.Read(data, 0, data.Length)) != 0)
            {
                stream.Write(data, 0, count);
            }

            return stream.ToArray();
        }
        catch (Exception e)
        {
            // Any exception, such as data that is not gzip, yields null, which UnzipFileSuccess
            // counts as a failure.
            GlobalTools.DebugLog(e.ToString(), 1);
        }

        return null;
    }
    #endregion

    #region 计算速度与下载文件
    /// <summary>
    /// 计算下载速度与下载文件
    /// </summary>
    private void CountDownPaceAndSpeed(ref float StartTime, ref float StartProgress, ref float DownFileSize, float NowProgress, float FileSize, float AllDownSize)
    {
        // Uses game time, so both the elapsed time and the speed follow Time.time.
        float _DownTime = Time.time - StartTime;
        // Progress is a 0 to 1 fraction, so this is the share of the file completed since the last
        // sample.
        float _DownProgress = NowProgress - StartProgress;

        StartTime = Time.time;
        StartProgress = NowProgress;

        // For example, FileSize 2000 with progress moving from 0.25 to 0.75 adds 1000.
        DownFileSize += FileSize * _DownProgress;

        if (UpdateDataPaceEvent != null)
        {
            UpdateDataPaceEvent(DownFileSize, AllDownSize);
        }

        if (UpdateDataSpeedEvent != null)
        {
            // Continuing the example, 1000 over 0.5 s reports 2000 per second. If two samples fall
            // in the same frame, _DownTime is 0 and the float division gives Infinity or NaN
            // instead of throwing.
            UpdateDataSpeedEvent(FileSize * _DownProgress / _DownTime);
        }
    }
    #endregion

    #region 数据保存以及资源解压
    /// <summary>
    /// 解压并保存文件
    /// </summary>
    private void SaveFile()
    {
        if (UpdateStatusEvent != null)
        {
            // UNZIP is raised before the one-second wait, so the caller can show it first.
            UpdateStatusEvent(UpdateStatus.UNZIP, string.Empty);
        }

        StartCoroutine(updateOneFrame());
    }

    /// <summary>
    /// updateOneFrame
    /// </summary>
    private IEnumerator updateOneFrame()
    {
        // Waits one second using the shared WaitForSeconds instance.
        yield return waitTime;

        try
        {
            // Reports the total size as both the done and the total amount, followed by the
            // elapsed time and the error count.
            str903 = str903 + string.Format("Y:{0}/{1}:{2}:{3}", AllSize, AllSize, (Time.realtimeSinceStartup - DownTime), ErrorNum) + "|";
            NetWork.Instance.SendError(903, str903);
        }
        catch (System.Exception)
        {

        }

        // A Meta folder in the cache means archives may need expanding before the merge.
        if (NeedtoUnzip())
        {
            if (UnzipFileSuccess())
            {
                // Cached files overwrite those in UpdateAssets. The cache is then deleted, so the
                // next LoadingServerPro cannot reuse this manifest.
                CopyFolder(CacheDataPath, UpdateDataPath);

                //处理本地缓存路径
                Directory.Delete(CacheDataPath, true);

                // ServerVer now follows the manifest that was merged, ahead of the MD5 check and
                // the script run.
                ServerVer = ServerProJson.Version;

                StartMD5Check();
            }
            else
            {
                // After any archive fails, zip mode stays off for this instance, so the RESTART
                // downloads plain .txt files. Archives that expanded successfully remain as .txt
                // in the cache and are not fetched again.
                isDownloadZip = false;

                if (UpdateStatusEvent != null)
                {
                    UpdateStatusEvent(UpdateStatus.RESTART, string.Empty);
                }
            }
        }
        else
        {
            CopyFolder(CacheDataPath, UpdateDataPath);

            //处理本地缓存路径
            Directory.Delete(CacheDataPath, true);

            ServerVer = ServerProJson.Version;

            StartMD5Check();
        }
    }

    /// <summary>
    /// 资源需要解压
    /// </summary>
    /// <returns></returns>
    private bool NeedtoUnzip()
    {
        // Only the presence of the folder is tested, not whether it holds archives.
        if (Directory.Exists(CacheDataPath + "/Meta"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 解压Metas文件夹中所有文件
    /// </summary>
    /// <returns>是否解压成功</returns>
    private bool UnzipFileSuccess()//解压文件过程结束
    {
        if (Directory.Exists(CacheDataPath + "/Meta"))
        {
            #region 上报数据统计
            // Only the top-level files of Meta are examined.
            List<string> FileList = new List<string>(Directory.GetFiles(CacheDataPath + "/Meta"));
            //解压开始
            bool _isSuccess = true;

            // Stays false when the folder holds no archives; that case is reported with the "N"
            // entry below.
            bool _isToZip = false;

            var m_zipFailure = new List<string>();

            ///遍历所有文件
            for (int i = 0; i < FileList.Count; i++)
            {
                var FilePath = FileList[i];

                if (isZipFile(FilePath))
                {
                    _isToZip = true;

                    byte[] _Bytes = DecompressByteToString(File.ReadAllBytes(FilePath));

                    if (_Bytes != null)
                    {
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }

                        // The expanded data is written under the original ".txt" name, replacing
                        // the archive.
                        File.WriteAllBytes(FilePath.Replace(".zip", ".txt"), _Bytes);
                    }
                    else
                    {
                        //一个文件解压失败,即挂接
                        _isSuccess = false;
                        // Deleting the bad archive means the next attempt downloads it again.
                        File.Delete(FilePath);
                        // Takes the part after the last '/' and drops ".zip", so ".../Meta/a.zip"
                        // is reported as "a".
                        var path = FilePath.Substring(FilePath.LastIndexOf('/') + 1).Replace(".zip", string.Empty);
                        m_zipFailure.Add(path);
                    }
                }
            }

            if (!_isToZip)
            {
                str912 = str912 + string.Format("N:{0}:{1}", "0/0", "0") + "|";
                NetWork.Instance.SendError(912, str912);
            }
            else
            {
                try
                {
                    if (_isSuccess)
                    {
                        // Success reports every file in the folder as the numerator, counting
                        // non-archives too.
                        str912 = str912 + string.Format("Y:{0}:{1}", (FileList.Count + "/" + FileList.Count), "0") + "|";
                        NetWork.Instance.SendError(912, str912);

                    }
                    else
                    {
                        var lostMeta = string.Empty;

                        for (int i = 0; i < m_zipFailure.Count; i++)
                        {
                            if (i != m_zipFailure.Count - 1)
                            {
                                // Failed names are joined with '#', so ["a","b"] gives "a#b".
                                lostMeta = lostMeta + m_zipFailure[i] + "#";
                            }
                            else
                            {
                                lostMeta += m_zipFailure[i];
                            }
                        }

                        // For example, one failure among 12 files appends "E:1/12:a|".
                        str912 = str912 + string.Format("E:{0}:{1}", (m_zipFailure.Count + "/" + FileList.Count), lostMeta) + "|";
                        NetWork.Instance.SendError(912, str912);
                    }

                }
                catch (System.Exception)
                {

                }
            }

            return _isSuccess;
            #endregion
        }

        // With no Meta folder there is nothing to expand, so this counts as success.
        return true;
    }

    #region 沙盒中复制Meta文件夹

    /// <summary>
    /// 复制整个文件夹以及其中所有文件
    /// </summary>
    /// <param name="SourcePath">要复制的文件夹地址</param>
    /// <param name="DestPath">目标文件夹地址</param>
    private void CopyFolder(string SourcePath, string DestPath)
    {
        //如果有文件夹就继续递归
        if (Directory.Exists(SourcePath))
        {
            // Creates the destination first so that files can be copied into it.
            if (!Directory.Exists(DestPath))
            {
                //父文件夹新建一个一样名字的文件夹
                Directory.CreateDirectory(DestPath);
            }

            //获取当前文件夹中所有文件 逐一复制
            List<string> FileList = new List<string>(Directory.GetFiles(SourcePath));

            for (int i = 0; i < FileList.Count; i++)
            {
                string file = FileList[i];
                string destFile = Path.Combine(DestPath, Path.GetFileName(file));
                // Existing files with the same name are overwritten.
                File.Copy(file, destFile, true);
            }

            //获取当前文件夹中所有文件夹 递归执行
            List<string> SList = new List<string>(Directory.GetDirectories(SourcePath));
            // Recurses into each subfolder, so the copy mirrors the source tree.
            SList.ForEach(C => { string m_filepath = Path.Combine(DestPath, Path.GetFileName(C)); CopyFolder(C, m_filepath); });
        }
    }
    #endregion

    #endregion

    #region 数据转换
    /// <summary>
    /// 判断大版本 用于强制弹出下载大包
    /// </summary>
    /// <param name="Ver1"></param>
    /// <param name="Ver2"></param>
    /// <returns></returns>
    private bool IsBigVerEquality(string Ver1, string Ver2)
    {
        // Every part must be an integer and there must be at least two parts. A non-numeric part
        // throws FormatException, and a single part throws IndexOutOfRangeException at the
        // comparison.
        int[] VerArray1 = Ver1.Split('.').Select(int.Parse).ToArray();
        int[] VerArray2 = Ver2.Split('.').Select(int.Parse).ToArray();

        bool _Result = false;

        // Only major and minor are compared: "1.17.0" against "1.17.5" is equal, while "1.16.0" is
        // not.
        if (VerArray1[0] == VerArray2[0] && VerArray1[1] == VerArray2[1])
        {
            _Result = true;
        }
        else
        {
            _Result = false;
        }

        return _Result;
    }
    #endregion
}
