/*
 * Downloads one file over HTTP into a given folder, with resume. init derives the final path and a
 * .temp path from the URL's file name. If the final file exists, it calls the callback at once;
 * otherwise it opens a GET and appends to an existing .temp file with a range request.
 * StartDownload runs a coroutine that copies up to 200 KB per frame, then renames the file and
 * calls back. EndDown stops it and closes the response and both streams, and the getters report
 * from the shared length fields.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Net;
using System.IO;

public class HttpDownloadItem : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake; FirstLoad reaches the downloader through it.
    /// </summary>
    public static HttpDownloadItem instance;

    /// <summary> 请求对象 </summary>
    private HttpWebRequest request;
    /// <summary> 文件流 </summary>
    private FileStream fileStream;
    /// <summary> 响应对象 </summary>
    private HttpWebResponse response;
    /// <summary> 响应流 </summary>
    private Stream stream;

    /// <summary> 临时文件后缀 </summary>
    private string m_tempFileExt = ".temp";

    /// <summary> 源文件URL </summary>
    private string m_srcUrl;
    /// <summary> 下载文件的保存路径 </summary>
    private string m_savePath;
    /// <summary> 下载文件名(不包含扩展名) </summary>
    private string m_fileNameWithoutExt;
    /// <summary> 下载文件扩展名 </summary>
    private string m_fileExt;
    /// <summary> 下载文件保存到本地的路径 </summary>
    private string m_saveFilePath;
    /// <summary> 下载文件长度 </summary>
    private long m_fileLength;
    /// <summary> 当前下载长度 </summary>
    private long m_currentLength;
    /// <summary> 是否开始下载 </summary>
    public bool m_isStartDownload;
    /// <summary> 临时文件保存路径 </summary>
    private string m_tempSaveFilePath;

    private long SaveLehth;
    /// <summary>
    /// Lets Download record its baseline only on its first run, so progress keeps counting from
    /// that point across restarts.
    /// </summary>
    private bool isFirst;

    

    void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        SaveLehth = 0;
        isFirst = true;
    }
    
    /// <summary>
    /// Counts frames in a row in which the response stream could not be read.
    /// </summary>
    private int jishi;
    /// <summary>
    /// Full file size: the remaining content length plus the bytes already saved.
    /// </summary>
    private long ZongLength;
    /// <summary>
    /// Bytes on disk when Download first ran; progress and sizes are measured from here.
    /// </summary>
    private long m_NowCurrentLength ;
    /// <summary>
    /// Bytes read since the last GetSpeed call.
    /// </summary>
    public int m_speed ;//速度

    public void init(string url, string path, Action callback = null)
    {
        m_srcUrl = url;
        m_savePath = path;
        m_isStartDownload = false;

        m_fileNameWithoutExt = Path.GetFileNameWithoutExtension(m_srcUrl);
        m_fileExt = Path.GetExtension(m_srcUrl);
        m_saveFilePath = string.Format("{0}/{1}{2}", m_savePath, m_fileNameWithoutExt, m_fileExt);
        m_tempSaveFilePath = string.Format("{0}/{1}{2}", m_savePath, m_fileNameWithoutExt, m_tempFileExt);
        // Paths are built before this check; with an empty URL or folder, init stops with
        // m_isStartDownload false.
        if (string.IsNullOrEmpty(m_srcUrl) || string.IsNullOrEmpty(m_savePath))
        {
            return;
        }
        if (!File.Exists(m_savePath))
        {
            Directory.CreateDirectory(m_savePath);
        }
        // A finished file from an earlier run counts as done: the callback runs synchronously and
        // no request is made.
        if (File.Exists(m_saveFilePath))
        {
            if (callback != null) callback.Invoke();
            return;
        }

        request = WebRequest.Create(m_srcUrl) as HttpWebRequest;
        request.Method = "GET";
        request.Timeout = 15000;
        request.ReadWriteTimeout = 300000;
     
        // Resume: writing moves to the end of the partial file and the range asks for the rest, so
        // ContentLength is the remainder. With 10 MB saved of 30 MB, m_fileLength is 20 MB and
        // ZongLength 30 MB.
        if (File.Exists(m_tempSaveFilePath))
        {
            fileStream = File.OpenWrite(m_tempSaveFilePath);
            m_currentLength = fileStream.Length;
            fileStream.Seek(m_currentLength, SeekOrigin.Current);
            request.AddRange((int)m_currentLength);
        }
        else
        {
            fileStream = new FileStream(m_tempSaveFilePath, FileMode.Create, FileAccess.Write);
            m_currentLength = 0;
        }
        // GetResponse blocks, and it throws a WebException on network or HTTP errors, which the
        // callers in FirstLoad catch.
        response = request.GetResponse() as HttpWebResponse;
        stream = response.GetResponseStream();
        m_fileLength = response.ContentLength;
        m_isStartDownload = true;
        ZongLength = m_fileLength + m_currentLength;
    }

    public void StartDownload(Action callback = null)
    {
        StartCoroutine(Download(callback));
    }

    IEnumerator Download(Action callback = null)
    {
        if (isFirst)
        {
            m_NowCurrentLength = m_currentLength;
            isFirst = false;
        }
        jishi = 0;
        int bufferMaxLength = 200 * 1024;
        while (m_currentLength < ZongLength)
        {
            if (m_isStartDownload && Application.internetReachability != NetworkReachability.NotReachable)
            {
                jishi = 0;
                byte[] buffer = new byte[bufferMaxLength];
                if (stream.CanRead)
                {
                    int lengthOnce = stream.Read(buffer, 0, buffer.Length);
                    // A read of zero or less ends the download without renaming the file or
                    // calling back.
                    if (lengthOnce <= 0)
                    {
                        EndDown();
                        yield break;
                    }
                    m_currentLength += lengthOnce;
                    m_speed += lengthOnce;
                    fileStream.Write(buffer, 0, lengthOnce);
                    
                }
                else
                {
                    // Six unreadable frames in a row end the download.
                    jishi++;
                    if (jishi> 5)
                    {
                        EndDown();
                        yield break;
                    }
                }
                yield return null;
            }
            else
            {
                EndDown();
                yield break;
            }
        }
        // Closing the file stream first releases the .temp file so File.Move can rename it.
        EndDown();
        File.Move(m_tempSaveFilePath, m_saveFilePath);
        if (callback != null)
        {
            callback();
        }
    }
    
    /// <summary> 结束下载 </summary>
    public void EndDown()
    {
        StopAllCoroutines();
        m_isStartDownload = false;
        if (response != null)
        {
            response.Close();
        }
        if (stream != null)
        {
            stream.Close();
        }
        if (fileStream != null)
        {
            fileStream.Close();
        }
    }

    /// <summary> 是否开始下载 </summary>
    public bool isStartDownload
    {
        get { return m_isStartDownload; }
    }

    /// <summary> 获取下载速度(KB/s) </summary>
    public int GetSpeed()
    {       
        // Integer KB since the previous call, e.g. 150000 bytes gives 146; the counter then
        // restarts at 0.
        int num = m_speed / 1024;
        m_speed = 0;
        return num;
    }

    public float GetProcess()
    {
        if (m_fileLength > 0)
        {
            // Counts only bytes since the baseline: resumed at 10 MB of 30, after 5 MB more it
            // returns 5 / 20 = 0.25.
            float process = (m_currentLength - m_NowCurrentLength) /(float)(ZongLength - m_NowCurrentLength);
            return process;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary> 下载进度 </summary>
    public string DownloadMin()
    {
        float a = 1024 * 1024;
        return ((m_currentLength - m_NowCurrentLength) /a).ToString("#0.00") + "MB";
    }

    public string DownloadMax()
    {
        float a = 1024 * 1024;
        // The format keeps a space before the unit, e.g. "20.00 MB".
        return ((ZongLength - m_NowCurrentLength) / a).ToString("#0.00 ") + "MB";
    }

    /// <summary> 获取剩余文件大小 </summary>
    public float GetCurrentLength()
    {
        // Megabytes still to download.
        float f = (ZongLength - m_currentLength) / 1024f / 1024f;
        return f;
    }
    

    /// <summary> 获取文件大小 </summary>
    public string GetLength()
    {
        // m_fileLength is the response length, so after a resume this is only the remaining part.
        return (m_fileLength / 1024f / 1024f).ToString("#0.00 ") + "MB";
    }


    /// <summary> 获取下载文件的本地路径(包含文件名和扩展名) </summary>
    public string GetFilePath
    {
        get { return m_saveFilePath; }
    }
}
