// Stand-in for the game's servers: the HTTP side (CDN and server-address look-up). The engine's
// WWW sends every URL to $GAME_HTTP_BASE/<host>/<path>?<query>; this serves them by path.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Servers
{
    public class HttpServer
    {
        readonly int _port;
        readonly Bundles _bundles;

        public HttpServer(int port, Bundles bundles)
        {
            _port = port;
            _bundles = bundles;
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", _port));
            listener.Start();
            Console.WriteLine("HTTP (CDN, address look-up) on http://127.0.0.1:{0}/", _port);
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string file = path.Substring(path.LastIndexOf('/') + 1);
            byte[] body = Answer(file);
            ctx.Response.StatusCode = body == null ? 404 : 200;
            if (body == null) Console.WriteLine("HTTP: {0} not found", path);
            if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        byte[] Answer(string file)
        {
            string version = Store.GameVersion;
            switch (file)
            {
                // Hive.CheckSubMissionVersion: not a review build, so the servers come from the look-up.
                case "version.gvs":
                    return Text("{\"DeviceType\":\"AD\",\"kind\":\"live\",\"version\":\"" + version + "\",\"ServerUrl\":\"127.0.0.1\"}");
                // Hive.GetServerUrl: this machine is the login server and the CDN; with SERVERS_LOOKUP=off, no server
                // for the device's country (the title offers its regions).
                case "mcc_check_v2.php":
                    if (Environment.GetEnvironmentVariable("SERVERS_LOOKUP") == "off")
                        return Text("<mcc><result_value>0</result_value><result_msg>no server for this country</result_msg></mcc>");
                    return Text("<mcc><result_value>1</result_value><result_msg>OK</result_msg><conn_ip>127.0.0.1</conn_ip>"
                        + "<language>en</language><cloud_url>127.0.0.1</cloud_url>"
                        + string.Format("<cdn_url>http://127.0.0.1:{0}/</cdn_url></mcc>", _port));
                // LogoController.processGetServerAddress: the patch number of this app version.
                case "patch.ver":
                    return Text("{\"" + version + "\":\"1\"}");
            }
            return _bundles.Get(file);
        }

        static byte[] Text(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
