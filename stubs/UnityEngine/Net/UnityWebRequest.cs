// Stand-in for UnityEngine.Networking.UnityWebRequest with its upload/download handlers and async operation.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Transfer m_Transfer;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value)
        {
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            m_Headers[name] = value;
        }

        // http(s) runs on a background task, so isDone also turns true while the main thread waits in a loop.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; a request can only be sent once");
            DownloadHandler dh = downloadHandler;
            m_Transfer = new Transfer(method, url, uploadHandler?.m_Data, m_Headers, dh != null, t => dh?.Receive(t.data));
            var op = new UnityWebRequestAsyncOperation(this);
            NetPump.Watch(op.Poll);
            return op;
        }

        public bool isDone => m_Transfer != null && m_Transfer.done;
        public long responseCode => isDone ? m_Transfer.responseCode : 0;

        // As in Unity: null on success, the status line for an HTTP error status, else what failed.
        public string error => !isDone ? null : m_Transfer.networkError ? m_Transfer.error : m_Transfer.responseCode >= 400 ? m_Transfer.statusLine : null;

        // Stops a transfer still running.
        public void Dispose() => m_Transfer?.Abort();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { m_Request = request; }

        // Reading isDone after the transfer ended finishes the operation (and runs completed) on the reading thread.
        public new bool isDone => Poll();

        internal bool Poll()
        {
            if (!base.isDone && m_Request.isDone) Finish();
            return base.isDone;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public string text => m_Data == null ? null : Transfer.Text(m_Data);
        internal void Receive(byte[] bytes) => m_Data = bytes;
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
