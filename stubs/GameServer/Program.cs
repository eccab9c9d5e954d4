// Stand-in for the game server (the studio's Treenet server): the console start.
// Usage: dotnet run --project stubs/GameServer -- [--port 7000] [--test-accounts guid,...]   (or env SPEEDRUNNING_SERVER="127.0.0.1:7000")
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 7000;
            GameServer server = new GameServer();
            string env = Environment.GetEnvironmentVariable("SPEEDRUNNING_SERVER");
            if (!string.IsNullOrEmpty(env) && env.Contains(":"))
                port = int.Parse(env.Substring(env.LastIndexOf(':') + 1));
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                if (args[i] == "--test-accounts") // player guids allowed to use the golden finger
                    server.TestAccounts.UnionWith(args[i + 1].Split(','));
            }
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
