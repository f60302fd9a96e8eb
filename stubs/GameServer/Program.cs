// Runs the game server stand-in alone, so that several players can share it:
// dotnet run --project stubs/GameServer [--port N]
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            Server server = Server.Start(port);
            Console.WriteLine("[GameServer] listening on " + server.url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
