// Stand-in for the transport of Photon's client library: one WebSocket to the Photon part of the
// GameServer stand-in (ws://HOST:PORT/photon, from NetworkSettings.serverUrl), carrying JSON
// messages. Values keep their kinds on the wire; what arrives is handed to the main thread. While
// the connection opens, closes, an operation waits for the server's answer or an RPC to the master
// client waits for one back, frames wait for it (EngineLoop.BeginIO), so simulated time does not
// run past a reply on its way.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>One connection. Every event it reports (open, message, close) runs on the main thread
/// during a frame, in the order it happened.</summary>
internal sealed class PhotonConnection
{
    readonly ClientWebSocket socket = new ClientWebSocket();
    readonly Channel<string> outbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
    readonly Action<PhotonConnection> opened;
    readonly Action<PhotonConnection, JsonObject> received;
    readonly Action<PhotonConnection, bool, string> closed;
    volatile bool closeRequested;
    int awaiting;
    bool closingIO, ended;
    readonly System.Collections.Generic.List<object> questions = new System.Collections.Generic.List<object>();
    const int QuestionWait = 3000;

    /// <summary>The events that answer an operation sent with Request.</summary>
    static readonly System.Collections.Generic.HashSet<string> replies = new System.Collections.Generic.HashSet<string>
    {
        "joinedLobby", "leftLobby", "joined", "createFailed", "joinFailed", "randomFailed", "left",
    };

    public PhotonConnection(Action<PhotonConnection> opened, Action<PhotonConnection, JsonObject> received, Action<PhotonConnection, bool, string> closed)
    {
        this.opened = opened;
        this.received = received;
        this.closed = closed;
    }

    /// <summary>The WebSocket address for the server setting, e.g. http://127.0.0.1:5123 -> ws://127.0.0.1:5123/photon.</summary>
    public static Uri Address(string serverUrl, string gameVersion)
    {
        var b = new UriBuilder(serverUrl);
        b.Scheme = b.Scheme == "https" ? "wss" : "ws";
        b.Path = "/photon";
        b.Query = "v=" + Uri.EscapeDataString(gameVersion ?? string.Empty);
        return b.Uri;
    }

    public void Open(Uri address)
    {
        EngineLoop.BeginIO();
        bool opening = true;
        Task.Run(async () =>
        {
            bool wasOpen = false;
            string reason = null;
            try
            {
                await socket.ConnectAsync(address, CancellationToken.None);
                wasOpen = true;
                EngineLoop.RunOnMainThread(() => opened(this));
                opening = false;
                EngineLoop.EndIO();
                Task sending = SendLoop();
                await ReceiveLoop();
                await sending;
            }
            catch (Exception e)
            {
                reason = e.GetType().Name + ": " + e.Message;
            }
            bool open = wasOpen;
            string why = reason;
            EngineLoop.RunOnMainThread(() => closed(this, open, why));
            if (opening) EngineLoop.EndIO();
            lock (this)
            {
                ended = true;
                for (; awaiting > 0; awaiting--) EngineLoop.EndIO();
                for (; questions.Count > 0; questions.RemoveAt(0)) EngineLoop.EndIO();
                if (closingIO) EngineLoop.EndIO();
                closingIO = false;
            }
        });
    }

    /// <summary>Sends an operation that the server answers; frames wait for the answer.</summary>
    public void Request(JsonObject message)
    {
        lock (this)
        {
            if (!ended)
            {
                awaiting++;
                EngineLoop.BeginIO();
            }
        }
        Send(message);
    }

    /// <summary>Sends an RPC that another player answers with an RPC; frames wait for the first RPC
    /// that comes back, or QuestionWait milliseconds.</summary>
    public void Ask(JsonObject message)
    {
        var question = new object();
        lock (this)
        {
            if (!ended)
            {
                questions.Add(question);
                EngineLoop.BeginIO();
                Task.Delay(QuestionWait).ContinueWith(_ => Answered(question));
            }
        }
        Send(message);
    }

    /// <summary>The question is done with (null: the oldest one, an RPC came).</summary>
    void Answered(object question)
    {
        lock (this)
        {
            int i = question == null ? 0 : questions.IndexOf(question);
            if (i < 0 || i >= questions.Count) return;
            questions.RemoveAt(i);
            EngineLoop.EndIO();
        }
    }

    void Release()
    {
        lock (this)
        {
            if (awaiting <= 0) return;
            awaiting--;
            EngineLoop.EndIO();
        }
    }

    public void Send(JsonObject message)
    {
        outbox.Writer.TryWrite(message.ToJsonString());
    }

    /// <summary>Sends what is queued, then closes the socket.</summary>
    public void Close()
    {
        lock (this)
        {
            if (!closeRequested && !ended)
            {
                closingIO = true;
                EngineLoop.BeginIO();
            }
        }
        closeRequested = true;
        outbox.Writer.TryComplete();
    }

    public bool closing { get { return closeRequested; } }

    async Task SendLoop()
    {
        try
        {
            await foreach (string text in outbox.Reader.ReadAllAsync())
                await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "disconnect", CancellationToken.None);
        }
        catch (Exception)
        {
            socket.Abort();
        }
    }

    async Task ReceiveLoop()
    {
        var buffer = new byte[16384];
        var text = new StringBuilder();
        var decoder = Encoding.UTF8.GetDecoder();
        var chars = new char[buffer.Length];
        try
        {
            while (true)
            {
                WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                int n = decoder.GetChars(buffer, 0, r.Count, chars, 0, r.EndOfMessage);
                text.Append(chars, 0, n);
                if (!r.EndOfMessage) continue;
                JsonObject message = JsonNode.Parse(text.ToString()) as JsonObject;
                text.Clear();
                if (message == null) continue;
                EngineLoop.RunOnMainThread(() => received(this, message));
                if (message["ev"] is JsonValue ev && ev.TryGetValue(out string name))
                {
                    if (replies.Contains(name)) Release();
                    else if (name == "rpc") Answered(null);
                }
            }
        }
        finally
        {
            outbox.Writer.TryComplete();
        }
    }
}

/// <summary>How values travel: each one is an object whose single key names its kind
/// ({"i":5}, {"s":"x"}, {"ia":[1,2]} ...), null is null, and an enum goes as its int.</summary>
internal static class PhotonWire
{
    public static JsonNode Encode(object value)
    {
        switch (value)
        {
            case null: return null;
            case Enum e: return Kind("i", JsonValue.Create(Convert.ToInt32(e)));
            case int i: return Kind("i", JsonValue.Create(i));
            case string s: return Kind("s", JsonValue.Create(s));
            case bool b: return Kind("b", JsonValue.Create(b));
            case byte y: return Kind("y", JsonValue.Create(y));
            case short h: return Kind("h", JsonValue.Create(h));
            case long l: return Kind("l", JsonValue.Create(l));
            case float f: return Kind("f", JsonValue.Create(f));
            case double d: return Kind("d", JsonValue.Create(d));
            case int[] ia:
            {
                var a = new JsonArray();
                foreach (int x in ia) a.Add(x);
                return Kind("ia", a);
            }
            case string[] sa:
            {
                var a = new JsonArray();
                foreach (string x in sa) a.Add(x == null ? null : JsonValue.Create(x));
                return Kind("sa", a);
            }
            case object[] oa:
            {
                var a = new JsonArray();
                foreach (object x in oa) a.Add(Encode(x));
                return Kind("oa", a);
            }
            // A nested Hashtable goes through EncodeProperties, so it loses every key that is not
            // a string (an int key is dropped, for example). Photon's protocol keeps keys of any
            // type it can send inside a Hashtable value.
            case Hashtable t: return Kind("ht", EncodeProperties(t));
        }
        // Only the kinds listed above can travel here; any other value throws. Photon's own
        // protocol also carries byte arrays, dictionaries and the custom types PUN registers, such
        // as Vector3, Quaternion and PhotonPlayer.
        throw new ArgumentException("cannot serialize(): " + value.GetType());
    }

    static JsonObject Kind(string kind, JsonNode value)
    {
        return new JsonObject { [kind] = value };
    }

    public static object Decode(JsonNode node)
    {
        if (node == null) return null;
        var o = (JsonObject)node;
        foreach (var kv in o)
        {
            JsonNode v = kv.Value;
            switch (kv.Key)
            {
                case "i": return v.GetValue<int>();
                case "s": return v.GetValue<string>();
                case "b": return v.GetValue<bool>();
                case "y": return v.GetValue<byte>();
                case "h": return v.GetValue<short>();
                case "l": return v.GetValue<long>();
                case "f": return v.GetValue<float>();
                case "d": return v.GetValue<double>();
                case "ia":
                {
                    JsonArray a = v.AsArray();
                    var r = new int[a.Count];
                    for (int i = 0; i < r.Length; i++) r[i] = a[i].GetValue<int>();
                    return r;
                }
                case "sa":
                {
                    JsonArray a = v.AsArray();
                    var r = new string[a.Count];
                    for (int i = 0; i < r.Length; i++) r[i] = a[i]?.GetValue<string>();
                    return r;
                }
                case "oa":
                {
                    JsonArray a = v.AsArray();
                    var r = new object[a.Count];
                    for (int i = 0; i < r.Length; i++) r[i] = Decode(a[i]);
                    return r;
                }
                // Every key of a decoded table is a string, because JSON object keys are strings
                // and only string keys are sent.
                case "ht": return DecodeProperties(v.AsObject());
            }
        }
        throw new ArgumentException("unknown value on the wire: " + node.ToJsonString());
    }

    /// <summary>Custom properties have string keys; others are left out, as Photon does.</summary>
    public static JsonObject EncodeProperties(Hashtable properties)
    {
        var o = new JsonObject();
        if (properties == null) return o;
        foreach (var kv in properties)
            if (kv.Key is string key) o[key] = Encode(kv.Value);
        return o;
    }

    public static Hashtable DecodeProperties(JsonObject o)
    {
        var t = new Hashtable();
        if (o == null) return t;
        foreach (var kv in o) t[kv.Key] = Decode(kv.Value);
        return t;
    }

    public static JsonArray EncodeArguments(object[] args)
    {
        var a = new JsonArray();
        if (args != null) foreach (object x in args) a.Add(Encode(x));
        return a;
    }

    public static object[] DecodeArguments(JsonArray a)
    {
        if (a == null) return new object[0];
        var r = new object[a.Count];
        for (int i = 0; i < r.Length; i++) r[i] = Decode(a[i]);
        return r;
    }
}
