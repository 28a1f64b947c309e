// Stand-in for the game's login server: any id logs in (a new id is a new account), and the
// answer names this machine's game server (for every game-server type) and community server.
using System;
using System.Collections.Generic;
using System.Linq;
using obritia.Common;
using obritia.Login;

namespace Servers
{
    public static class Login
    {
        public static TcpServer Server(int port)
        {
            var server = new TcpServer("login", port);
            server.On<LoginReq>((s, req) => Answer(Store.Login(string.IsNullOrEmpty(req.id) ? req.uid : req.id)));
            return server;
        }

        public static LoginAns Answer(Account a)
        {
            var servers = new List<ServerItem>();
            foreach (GameServerType t in Enum.GetValues(typeof(GameServerType)).Cast<GameServerType>().Distinct())
                servers.Add(Answers.Msg<ServerItem>(new { serverType = "G", gameServerType = t, ip = "127.0.0.1", port = Store.GamePort, serverNo = 1, maxUser = 1000, curUser = 1 }));
            servers.Add(Answers.Msg<ServerItem>(new { serverType = "C", ip = "127.0.0.1", port = Store.CommPort, serverNo = 1, maxUser = 1000, curUser = 1 }));
            var ans = Answers.Msg<LoginAns>(new
            {
                id = a.Id, usn = a.Usn, key = a.Key, accessToken = a.Key.ToString(), userName = a.Id, newUser = a.NewUser,
                serverId = "1", serverNo = 1, availSlotNo = 5, availStage = 45, availLevel = 60,
                supportLangs = new[] { Lang.e_En, Lang.e_Ko },
                // Two servers to change between, both this machine (the second by its name, localhost).
                selectServerList = new[] { new { region = "server_local", domain = "127.0.0.1" }, new { region = "server_localhost", domain = "localhost" } },
            });
            Answers.Set(ans.serverList, new { servers });
            return ans;
        }
    }
}
