// Stands in for the game's server: starts GameServer.Server from the command line (--port N --data DIR).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string data = ".";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            var server = new Server();
            server.Start(port, data);
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + server.Port + "/ with data " + server.DataDir);
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            quit.Wait();
            server.Stop();
            return 0;
        }
    }
}
