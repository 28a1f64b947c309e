// Stand-in for the game's servers: a plain console program on 127.0.0.1 (see README).
// HTTP (CDN and address look-up), the login server, one game server for every game-server type,
// the community server. Ports: SERVERS_HTTP_PORT (18080), SERVERS_LOGIN_PORT (10000),
// SERVERS_GAME_PORT (10001), SERVERS_COMM_PORT (10002); data: SERVERS_DATA_DIR (002_Tutorial/Data).
using System;
using System.IO;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            string data = Environment.GetEnvironmentVariable("SERVERS_DATA_DIR") ?? Find("002_Tutorial/Data");
            if (data == null)
            {
                Console.Error.WriteLine("servers: 002_Tutorial/Data not found (set SERVERS_DATA_DIR)");
                return 1;
            }
            // --resources: writes the text assets that Resources loads as bytes from their JSON.
            if (args.Length > 0 && args[0] == "--resources")
            {
                string res = Path.Combine(data, "..", "Resources");
                File.WriteAllBytes(Path.Combine(res, "LocalizedStringTable_Logo.bytes"),
                    Bundles.Table(File.ReadAllBytes(Path.Combine(data, "strings", "LocalizedStringTable.json"))));
                return 0;
            }

            Store.Load(data);
            Data.Load(data);
            Store.GamePort = Port("SERVERS_GAME_PORT", 10001);
            Store.CommPort = Port("SERVERS_COMM_PORT", 10002);
            new HttpServer(Port("SERVERS_HTTP_PORT", 18080), new Bundles(data)).Start();
            Login.Server(Port("SERVERS_LOGIN_PORT", 10000)).Start();
            Game.Server(Store.GamePort).Start();
            Comm.Server(Store.CommPort).Start();
            Console.WriteLine("servers stand-in ready (data: {0})", Path.GetFullPath(data));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static int Port(string name, int port)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? port : int.Parse(v);
        }

        static string Find(string rel)
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, rel)))
                        return Path.Combine(d.FullName, rel);
            return null;
        }
    }
}
