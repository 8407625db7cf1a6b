// Stands in for the game's server: answers each POSTed action with a BackBean built from the data folder, and serves DIR/files/ for downloads.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Loopback HTTP server. POST /action answers {"state":S,"time":T,"back":"&lt;text of DIR/action.json, else {}&gt;"};
    /// DIR/action.state gives S (else 0), DIR/action.time gives T in ms (else now), DIR/action.envelope.json more envelope fields; DIR/action.txt is answered as it is, without the envelope. Every request is
    /// logged to stdout and appended to DIR/requests.log as "action\tbody".
    /// GET/HEAD /files/path serve DIR/files/path with Range support.
    /// </summary>
    public class Server
    {
        private HttpListener listener;
        private Thread thread;
        private readonly object logLock = new object();

        public int Port { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port).</summary>
        public void Start(int port, string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }

        private void Loop()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
                string method = ctx.Request.HttpMethod;
                if (path.Contains("..") || path.Length == 0)
                    Answer(ctx, 404, null);
                else if (method == "POST")
                    Action(ctx, path);
                else if ((method == "GET" || method == "HEAD") && path.StartsWith("files/", StringComparison.Ordinal))
                    ServeFile(ctx, Path.Combine(DataDir, path));
                else
                    Answer(ctx, 404, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer error: " + e.Message);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }

        private void Action(HttpListenerContext ctx, string action)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string line = action + "\t" + body.Replace("\r", " ").Replace("\n", " ");
            lock (logLock)
            {
                Console.WriteLine(line);
                File.AppendAllText(Path.Combine(DataDir, "requests.log"), line + "\n");
            }
            string file = Path.Combine(DataDir, action);
            // DIR/action.txt is a plain answer, as the picture upload endpoints give ("true").
            if (File.Exists(file + ".txt"))
            {
                Answer(ctx, 200, File.ReadAllBytes(file + ".txt"));
                return;
            }
            string back = File.Exists(file + ".json") ? File.ReadAllText(file + ".json") : "{}";
            int state = File.Exists(file + ".state") ? int.Parse(File.ReadAllText(file + ".state").Trim(), CultureInfo.InvariantCulture) : 0;
            long time = File.Exists(file + ".time") ? long.Parse(File.ReadAllText(file + ".time").Trim(), CultureInfo.InvariantCulture)
                : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // DIR/action.envelope.json adds its fields (order, mail, honor, pieces...) to the envelope beside back.
            string envelope = File.Exists(file + ".envelope.json") ? File.ReadAllText(file + ".envelope.json").Trim().TrimStart('{').TrimEnd('}').Trim() : "";
            string answer = "{\"state\":" + state + ",\"time\":" + time + (envelope.Length > 0 ? "," + envelope : "") + ",\"back\":" + JsonSerializer.Serialize(back, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }) + "}";
            ctx.Response.ContentType = "application/json";
            Answer(ctx, 200, Encoding.UTF8.GetBytes(answer));
        }

        private void ServeFile(HttpListenerContext ctx, string file)
        {
            if (!File.Exists(file))
            {
                Answer(ctx, 404, null);
                return;
            }
            byte[] all = File.ReadAllBytes(file);
            long start = 0, end = all.Length - 1;
            string range = ctx.Request.Headers["Range"];
            int status = 200;
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                string[] parts = range.Substring(6).Split(',')[0].Split('-');
                if (parts[0].Length == 0)
                    start = Math.Max(0, all.Length - long.Parse(parts[1], CultureInfo.InvariantCulture));
                else
                {
                    start = long.Parse(parts[0], CultureInfo.InvariantCulture);
                    if (parts[1].Length > 0) end = Math.Min(end, long.Parse(parts[1], CultureInfo.InvariantCulture));
                }
                if (start >= all.Length || start > end)
                {
                    ctx.Response.Headers["Content-Range"] = "bytes */" + all.Length;
                    Answer(ctx, 416, null);
                    return;
                }
                status = 206;
                ctx.Response.Headers["Content-Range"] = "bytes " + start + "-" + end + "/" + all.Length;
            }
            ctx.Response.Headers["Accept-Ranges"] = "bytes";
            ctx.Response.ContentType = "application/octet-stream";
            byte[] part = new byte[end - start + 1];
            Array.Copy(all, start, part, 0, part.Length);
            Answer(ctx, status, part);
        }

        private static void Answer(HttpListenerContext ctx, int status, byte[] data)
        {
            var res = ctx.Response;
            res.StatusCode = status;
            data = data ?? new byte[0];
            res.ContentLength64 = data.Length;
            if (ctx.Request.HttpMethod != "HEAD")
                res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
