using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using XLua;

/// <summary>
/// Client of the game's server. Every request posts a SendBean to serverInfo + "/" + action and
/// hands the BackBean to its callback on the main thread. A kick, a ban, a server that is down or a
/// failed request shows a popup and goes back to Login instead of calling back.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class NetWork : MonoBehaviour
{
    private static NetWork instance;
    public static NetWork Instance
    {
        get
        {
            // Created on first use on its own object that survives scene loads.
            if (instance == null)
            {
                GameObject go = new GameObject("NetWork");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<NetWork>();
            }
            return instance;
        }
    }

    public string session;
    public int sessionId;
    public string version;
    public int startErrorId;
    public bool debugEncode = PlayerPrefs.GetString("DebugInfo").EndsWith(":1");    //kept only: no cipher is applied
    public string Order;        //pending purchase "type:goodsId:orderId", from the last answer
    public int Error902Num;     //failed check_update requests
    public int Error904Num;     //failed system_post requests

    private string server = Setting();
    private long serverTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    private Stopwatch sinceAnswer = Stopwatch.StartNew();
    private bool leaving;

    public bool isDebug { get { return PlayerPrefs.HasKey("debugMall"); } }

    /// <summary>
    /// The server address. A bare host name (DebugTool's list) is not called: the setting is kept.
    /// </summary>
    public string serverInfo
    {
        get { return server; }
        set
        {
            server = value != null && value.Contains("://") ? value.TrimEnd('/') : Setting();
            print("server: " + value + " -> " + server);
        }
    }

    // Server time in ms since epoch, advanced by real time since the last answer.
    public long Timestamp { get { return serverTime + sinceAnswer.ElapsedMilliseconds; } }
    public DateTime SystemTime { get { return DateTimeOffset.FromUnixTimeMilliseconds(Timestamp).LocalDateTime; } }
    public DateTime USATime { get { return TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(Timestamp), UsZone()).DateTime; } }
    public int NowDay { get { return (int)(USATime.Date - new DateTime(1970, 1, 1)).TotalDays; } }

    private static string Setting()
    {
        string env = Environment.GetEnvironmentVariable("GAME_SERVER");
        return string.IsNullOrEmpty(env) ? "http://127.0.0.1:5080" : env.TrimEnd('/');
    }

    private static TimeZoneInfo usZone;
    private static TimeZoneInfo UsZone()
    {
        // US Eastern, where the daily reset happens; a fixed UTC-5 when the system has no zone data.
        if (usZone == null)
        {
            try
            {
                usZone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
            catch (Exception)
            {
                usZone = TimeZoneInfo.CreateCustomTimeZone("US-5", TimeSpan.FromHours(-5), "US-5", "US-5");
            }
        }
        return usZone;
    }

    public void Clean()
    {
        Order = null;
        startErrorId = 0;
        leaving = false;
    }

    public void NetWortRequest(string action, string json, Action<BackBean> callback)
    {
        StartCoroutine(Post(action, json, callback, false));
    }

    /// <summary>
    /// For polling: a failed request is dropped silently; kick, ban and server down still apply.
    /// </summary>
    public void SendMsgNoReturn(string action, string json, Action<BackBean> callback)
    {
        StartCoroutine(Post(action, json, callback, true));
    }

    public void SendMsg(string msg, int value = 0)
    {
        StartCoroutine(Post("send_msg", JsonUtility.ToJson(new NormalInfoSend { msg = msg, value = value }), null, true));
    }

    public void SendError(int id, string msg, int level = 0)
    {
        StartCoroutine(Post("send_error", JsonUtility.ToJson(new ErrorSend { id = id, msg = msg, level = level }), null, true));
    }

    public void SendDeviceInfo()
    {
        DeviceSend send = new DeviceSend { device = SystemInfo.deviceModel, memory = SystemInfo.systemMemorySize, startErrorId = startErrorId };
        StartCoroutine(Post("device_info", JsonUtility.ToJson(send), null, true));
    }

    private IEnumerator Post(string action, string json, Action<BackBean> callback, bool quiet)
    {
        SendBean bean = new SendBean
        {
            plat = 0,
            userId = PlayerData.Instance.UserId,
            send = json,
            face = action,
            device = SystemInfo.deviceModel,
            session = session,
            sessionId = sessionId.ToString(),
            version = version
        };
        UnityWebRequest request = new UnityWebRequest(server + "/" + action, "POST");
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(bean)));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        request.SendWebRequest();
        // As in Unity, the answer is handed on from the next frame at the earliest.
        do
        {
            yield return null;
        }
        while (!request.isDone);

        BackBean back = null;
        if (string.IsNullOrEmpty(request.error))
        {
            try
            {
                back = JsonUtility.FromJson<BackBean>(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                print(action + ": " + e.Message);
            }
        }
        else
        {
            print(action + ": " + request.error);
        }
        request.Dispose();

        if (back == null)
        {
            if (action == "check_update") Error902Num++;
            if (action == "system_post") Error904Num++;
            if (!quiet) Leave(13066, 13067);
            yield break;
        }
        if (back.time > 0)
        {
            serverTime = back.time;
            sinceAnswer = Stopwatch.StartNew();
        }
        Order = back.order;
        HandOn(back);
        // -1 kicked, -2 banned, 2 server down: communication stops and the player goes back to Login.
        if (back.state == -1 || back.state == -2 || back.state == 2)
        {
            Leave(13151, 13152);
        }
        else if (callback != null)
        {
            callback(back);
        }
    }

    /// <summary>
    /// Every answer carries the player's red-dot state; PlayerData's setters pass it on to the screens.
    /// </summary>
    private void HandOn(BackBean back)
    {
        PlayerData data = PlayerData.Instance;
        data.MailCount = back.mail;
        data.FlowerRed = back.flower;
        data.MsgTime = back.notice;
        data.NewsTime = back.feed;
        data.noticeTempTime = back.post;
        if (!string.IsNullOrEmpty(back.honor)) data.CollectionRed = back.honor;
        if (!string.IsNullOrEmpty(back.pass)) data.PassRed = back.pass;
        if (back.pieces != null && back.pieces.Count > 0) data.FlowerFragment = back.pieces;
    }

    /// <summary>
    /// Shows one popup (the first failure wins) whose button goes back to the Login scene.
    /// </summary>
    private void Leave(int titleId, int infoId)
    {
        if (leaving)
        {
            return;
        }
        leaving = true;
        if (CommonPopupMgr.Instance != null)
        {
            CommonPopupMgr.Instance.ShowPopup(titleId, infoId, 12001, () => SceneManager.LoadSceneAsync("Login"));
        }
        else
        {
            SceneManager.LoadSceneAsync("Login");
        }
    }

    [Serializable]
    private class ErrorSend
    {
        public int id;
        public string msg;
        public int level;
    }

    [Serializable]
    private class DeviceSend
    {
        public string device;
        public int memory;
        public int startErrorId;
    }
}
