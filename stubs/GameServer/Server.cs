// Stand-in for the game's servers: one HttpListener on 127.0.0.1 that answers the HTTP API and
// takes the Photon clients' WebSocket connections at /photon.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GameServer
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly PhotonRooms photon = new PhotonRooms();

        public string url { get; private set; }

        public static Server Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new Server { url = "http://127.0.0.1:" + port };
            server.listener.Prefixes.Add(server.url + "/");
            server.listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context, photon));
            }
        }

        static async Task Serve(HttpListenerContext context, PhotonRooms photon)
        {
            try
            {
                if (context.Request.IsWebSocketRequest && context.Request.Url.AbsolutePath == "/photon")
                    await PhotonServer.Accept(context, photon);
                else
                    await Api.Handle(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[GameServer] " + context.Request.Url + ": " + e);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }
    }
}
