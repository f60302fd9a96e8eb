// Stand-in for the Photon server: each client's WebSocket at /photon is one peer. Its JSON
// messages are worked one at a time against its server's lobbies and rooms (PhotonRooms.cs); what the peer
// is sent goes out in order through its own queue.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
    public static class PhotonServer
    {
        internal static async Task Accept(HttpListenerContext context, PhotonRooms rooms)
        {
            HttpListenerWebSocketContext ws = await context.AcceptWebSocketAsync(null);
            // Each peer here is one WebSocket that carries JSON text, and the game version comes
            // from the v query parameter. Photon's own clients use its binary protocol and move
            // from a master server to a separate game server to play in a room.
            var peer = new PhotonPeer(ws.WebSocket, context.Request.QueryString["v"] ?? string.Empty, rooms);
            await peer.Run();
        }
    }

    /// <summary>One connected client.</summary>
    internal sealed class PhotonPeer
    {
        static int lastId;

        readonly WebSocket socket;
        readonly PhotonRooms rooms;
        readonly Channel<string> outbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });

        public readonly int id = Interlocked.Increment(ref lastId);
        /// <summary>The client's game version: clients of other versions do not meet.</summary>
        public readonly string version;
        /// <summary>The lobby the peer is in, or null.</summary>
        public string lobby;
        public PhotonRoom room;
        public PhotonActor actor;

        public PhotonPeer(WebSocket socket, string version, PhotonRooms rooms)
        {
            this.socket = socket;
            this.version = version;
            this.rooms = rooms;
        }

        public void Send(JsonObject message)
        {
            outbox.Writer.TryWrite(message.ToJsonString());
        }

        public async Task Run()
        {
            lock (rooms.gate) rooms.Connected(this);
            Task sending = SendLoop();
            try
            {
                var buffer = new byte[16384];
                var text = new StringBuilder();
                var decoder = Encoding.UTF8.GetDecoder();
                var chars = new char[buffer.Length];
                while (true)
                {
                    WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    int n = decoder.GetChars(buffer, 0, r.Count, chars, 0, r.EndOfMessage);
                    text.Append(chars, 0, n);
                    if (!r.EndOfMessage) continue;
                    string message = text.ToString();
                    text.Clear();
                    JsonObject m;
                    try { m = JsonNode.Parse(message) as JsonObject; }
                    catch (Exception) { m = null; }
                    if (m == null)
                    {
                        Console.Error.WriteLine("[Photon] peer " + id + ": not a message: " + message);
                        continue;
                    }
                    lock (rooms.gate)
                    {
                        try { rooms.Handle(this, m); }
                        catch (Exception e) { Console.Error.WriteLine("[Photon] peer " + id + ": " + message + ": " + e); }
                    }
                }
            }
            catch (Exception)
            {
                // The client went away without closing.
            }
            finally
            {
                lock (rooms.gate) rooms.Disconnected(this);
                outbox.Writer.TryComplete();
            }
            await sending;
        }

        async Task SendLoop()
        {
            try
            {
                await foreach (string text in outbox.Reader.ReadAllAsync())
                    await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }
            catch (Exception)
            {
                socket.Abort();
            }
        }
    }
}
