// Stand-in for UnityEngine.WWW and WWWForm: a GET or form POST that runs in the background; files are read at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly Transfer m_Transfer;
        AssetBundle m_Bundle;

        public WWW(string url) { m_Transfer = new Transfer("GET", url, null, null, true); }

        public WWW(string url, WWWForm form)
        {
            m_Transfer = new Transfer("POST", url, form.data, form.headers, true);
        }

        // Polled by the engine's coroutine runner (and by busy loops) from the main thread.
        public bool isDone => m_Transfer.done;
        public float progress => m_Transfer.progress;
        public int bytesDownloaded => (int)m_Transfer.received;
        public string error => m_Transfer.done ? m_Transfer.error : null;
        public byte[] bytes => m_Transfer.done ? m_Transfer.data : Array.Empty<byte>();
        public string text => Transfer.Text(bytes);

        // A new texture on each call, as in Unity; data that is no PNG/JPEG gives Unity's 8x8 placeholder size.
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }

        public Texture2D textureNonReadable => texture;

        public AssetBundle assetBundle => m_Bundle ??= (m_Transfer.done && m_Transfer.error == null ? AssetBundle.FromBytes(m_Transfer.data) : null);

        public void Dispose() => m_Transfer.Abort();
    }

    // Builds the body Unity would send: url-encoded fields, or multipart/form-data once binary data is added.
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Parts = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----form" + Guid.NewGuid().ToString("N").Substring(0, 24);
        bool m_Multipart;

        public void AddField(string fieldName, string value) => m_Parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Parts.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (!m_Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_Parts.Select(p => Uri.EscapeDataString(p.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(p.data)))));
                var o = new MemoryStream();
                void Put(string s) { byte[] b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); }
                foreach (var p in m_Parts)
                {
                    Put("--" + m_Boundary + "\r\n");
                    if (p.fileName == null)
                        Put($"Content-Disposition: form-data; name=\"{p.name}\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n");
                    else
                        Put($"Content-Disposition: form-data; name=\"{p.name}\"; filename=\"{p.fileName}\"\r\nContent-Type: {p.mime}\r\n\r\n");
                    o.Write(p.data, 0, p.data.Length);
                    Put("\r\n");
                }
                Put("--" + m_Boundary + "--\r\n");
                return o.ToArray();
            }
        }
    }
}
