// Stand-in for the Photon server's lobbies and rooms, one set per server: typed lobbies with their
// room lists, the room registry (a room goes when its last player leaves, or after its empty-room TTL), room and player
// properties, the master client, and the relay of RPCs and property changes between the players
// of a room. Values stay as the client encoded them; matching compares them as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    internal sealed class PhotonRoom
    {
        public string version;
        public string name;
        public string lobby;
        public JsonObject props = new JsonObject();
        public HashSet<string> lobbyProps = new HashSet<string>();
        public int maxPlayers;
        public bool open = true;
        public bool visible = true;
        public int ttl;
        public int master;
        public int nextActor = 1;
        public readonly List<PhotonActor> actors = new List<PhotonActor>();

        public bool full { get { return maxPlayers > 0 && actors.Count >= maxPlayers; } }

        public PhotonActor Actor(int id) { return actors.FirstOrDefault(a => a.id == id); }
    }

    internal sealed class PhotonActor
    {
        public int id;
        public PhotonPeer peer;
        public string name;
        public JsonObject props = new JsonObject();
    }

    internal sealed class PhotonRooms
    {
        /// <summary>Held while a message is worked; all state below is read and written under it.</summary>
        public readonly object gate = new object();

        // Photon's error codes, as the client reports them.
        const int OperationNotAllowedInCurrentState = -3;
        const int GameIdAlreadyExists = 32766;
        const int GameFull = 32765;
        const int GameClosed = 32764;
        const int NoRandomMatchFound = 32760;
        const int GameDoesNotExist = 32758;

        readonly List<PhotonPeer> peers = new List<PhotonPeer>();
        readonly List<PhotonRoom> rooms = new List<PhotonRoom>();

        public void Connected(PhotonPeer peer)
        {
            peers.Add(peer);
        }

        public void Disconnected(PhotonPeer peer)
        {
            if (peer.room != null) Leave(peer);
            peer.lobby = null;
            peers.Remove(peer);
        }

        public void Handle(PhotonPeer peer, JsonObject m)
        {
            switch ((string)m["op"])
            {
                case "joinLobby":
                    if (peer.room != null) return;
                    peer.lobby = LobbyKey(m["lobby"]);
                    peer.Send(Event("joinedLobby"));
                    peer.Send(RoomList(peer.version, peer.lobby));
                    break;
                case "leaveLobby":
                    peer.lobby = null;
                    peer.Send(Event("leftLobby"));
                    break;
                case "create": Create(peer, m); break;
                case "join": Join(peer, m); break;
                case "joinRandom": JoinRandom(peer, m); break;
                case "leave":
                    if (peer.room != null) Leave(peer);
                    peer.Send(Event("left"));
                    break;
                case "roomProps": SetRoomProperties(peer, m["props"].AsObject()); break;
                case "playerProps": SetPlayerProperties(peer, (int)m["id"], m["props"].AsObject()); break;
                case "playerName":
                    if (peer.room == null) return;
                    peer.actor.name = (string)m["name"];
                    ToOthers(peer, Event("playerName", new JsonObject { ["id"] = peer.actor.id, ["name"] = peer.actor.name }));
                    break;
                case "rpc": Relay(peer, m); break;
                default:
                    Console.Error.WriteLine("[Photon] unknown operation: " + m.ToJsonString());
                    break;
            }
        }

        static string LobbyKey(JsonNode lobby)
        {
            if (lobby == null) return "/0";
            return (string)lobby["name"] + "/" + (int)lobby["type"];
        }

        static JsonObject Event(string name, JsonObject body = null)
        {
            body = body ?? new JsonObject();
            body["ev"] = name;
            return body;
        }

        static JsonObject Failure(string name, int code, string message)
        {
            return Event(name, new JsonObject { ["code"] = code, ["msg"] = message });
        }

        PhotonRoom Find(string version, string name)
        {
            return rooms.FirstOrDefault(r => r.version == version && r.name == name);
        }

        void Create(PhotonPeer peer, JsonObject m)
        {
            if (peer.room != null)
            {
                peer.Send(Failure("createFailed", OperationNotAllowedInCurrentState, "Already in a room."));
                return;
            }
            string name = (string)m["name"];
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
            if (Find(peer.version, name) != null)
            {
                peer.Send(Failure("createFailed", GameIdAlreadyExists, "A game with the specified id already exist."));
                return;
            }
            var room = new PhotonRoom
            {
                version = peer.version,
                name = name,
                lobby = m["lobby"] != null ? LobbyKey(m["lobby"]) : peer.lobby ?? LobbyKey(null),
                props = (JsonObject)m["props"].DeepClone(),
                lobbyProps = new HashSet<string>(m["lobbyProps"].AsArray().Select(k => (string)k)),
                maxPlayers = (int)m["maxPlayers"],
                open = (bool)m["open"],
                visible = (bool)m["visible"],
                ttl = (int)m["ttl"],
            };
            rooms.Add(room);
            Console.WriteLine("[Photon] room " + name + " created in lobby " + room.lobby);
            Enter(peer, room, m["player"].AsObject(), true);
        }

        void Join(PhotonPeer peer, JsonObject m)
        {
            PhotonRoom room = Find(peer.version, (string)m["name"]);
            if (peer.room != null) peer.Send(Failure("joinFailed", OperationNotAllowedInCurrentState, "Already in a room."));
            else if (room == null) peer.Send(Failure("joinFailed", GameDoesNotExist, "Game does not exist"));
            else if (!room.open) peer.Send(Failure("joinFailed", GameClosed, "Game closed"));
            else if (room.full) peer.Send(Failure("joinFailed", GameFull, "Game full"));
            else Enter(peer, room, m["player"].AsObject(), false);
        }

        /// <summary>The first open, visible room of the peer's lobby, oldest first, whose
        /// lobby-listed properties hold every expected value.</summary>
        void JoinRandom(PhotonPeer peer, JsonObject m)
        {
            if (peer.room != null)
            {
                peer.Send(Failure("randomFailed", OperationNotAllowedInCurrentState, "Already in a room."));
                return;
            }
            string lobby = m["lobby"] != null ? LobbyKey(m["lobby"]) : peer.lobby ?? LobbyKey(null);
            int maxPlayers = (int)m["maxPlayers"];
            JsonObject expected = m["expected"].AsObject();
            PhotonRoom room = rooms.FirstOrDefault(r =>
                r.version == peer.version && r.lobby == lobby && r.open && r.visible && !r.full
                && (maxPlayers == 0 || r.maxPlayers == maxPlayers)
                && expected.All(kv => r.lobbyProps.Contains(kv.Key) && r.props.ContainsKey(kv.Key) && JsonNode.DeepEquals(r.props[kv.Key], kv.Value)));
            if (room == null) peer.Send(Failure("randomFailed", NoRandomMatchFound, "No match found"));
            else Enter(peer, room, m["player"].AsObject(), false);
        }

        void Enter(PhotonPeer peer, PhotonRoom room, JsonObject player, bool created)
        {
            var actor = new PhotonActor
            {
                id = room.nextActor++,
                peer = peer,
                name = (string)player["name"] ?? string.Empty,
                props = (JsonObject)player["props"].DeepClone(),
            };
            room.actors.Add(actor);
            if (room.master == 0) room.master = actor.id;
            peer.room = room;
            peer.actor = actor;
            peer.lobby = null;
            peer.Send(Event("joined", new JsonObject
            {
                ["created"] = created,
                ["actor"] = actor.id,
                ["room"] = new JsonObject
                {
                    ["name"] = room.name,
                    ["props"] = room.props.DeepClone(),
                    ["master"] = room.master,
                    ["players"] = new JsonArray(room.actors.Select(a => (JsonNode)ActorNode(a)).ToArray()),
                },
            }));
            ToOthers(peer, Event("playerJoined", new JsonObject { ["player"] = ActorNode(actor) }));
            ListChanged(room);
        }

        static JsonObject ActorNode(PhotonActor a)
        {
            return new JsonObject { ["id"] = a.id, ["name"] = a.name, ["props"] = a.props.DeepClone() };
        }

        void Leave(PhotonPeer peer)
        {
            PhotonRoom room = peer.room;
            PhotonActor actor = peer.actor;
            room.actors.Remove(actor);
            peer.room = null;
            peer.actor = null;
            if (room.actors.Count == 0)
            {
                room.master = 0;
                if (room.ttl <= 0) Remove(room);
                else Task.Delay(room.ttl).ContinueWith(_ => { lock (gate) if (room.actors.Count == 0 && rooms.Contains(room)) Remove(room); });
                return;
            }
            if (room.master == actor.id) room.master = room.actors.Min(a => a.id);
            foreach (PhotonActor other in room.actors)
                other.peer.Send(Event("playerLeft", new JsonObject { ["id"] = actor.id, ["master"] = room.master }));
            ListChanged(room);
        }

        void Remove(PhotonRoom room)
        {
            rooms.Remove(room);
            Console.WriteLine("[Photon] room " + room.name + " removed");
            ListChanged(room);
        }

        /// <summary>
        /// Only custom properties change here: room.open, visible and maxPlayers keep their values
        /// from create. Photon also lets a client change IsOpen, IsVisible and MaxPlayers after the
        /// room exists.
        /// </summary>
        void SetRoomProperties(PhotonPeer peer, JsonObject props)
        {
            PhotonRoom room = peer.room;
            if (room == null) return;
            bool listed = false;
            foreach (var kv in props)
            {
                room.props[kv.Key] = kv.Value?.DeepClone();
                listed |= room.lobbyProps.Contains(kv.Key);
            }
            ToOthers(peer, Event("roomProps", new JsonObject { ["props"] = props.DeepClone() }));
            if (listed) ListChanged(room);
        }

        static void SetPlayerProperties(PhotonPeer peer, int actorId, JsonObject props)
        {
            PhotonActor target = peer.room?.Actor(actorId);
            if (target == null) return;
            foreach (var kv in props) target.props[kv.Key] = kv.Value?.DeepClone();
            ToOthers(peer, Event("playerProps", new JsonObject { ["id"] = actorId, ["props"] = props.DeepClone() }));
        }

        /// <summary>Sends an RPC to the players it names: "others", "master" or one actor ID.</summary>
        static void Relay(PhotonPeer peer, JsonObject m)
        {
            PhotonRoom room = peer.room;
            if (room == null) return;
            var message = Event("rpc", new JsonObject
            {
                ["sender"] = peer.actor.id,
                ["view"] = m["view"].DeepClone(),
                ["method"] = m["method"].DeepClone(),
                ["args"] = m["args"].DeepClone(),
            });
            JsonNode to = m["to"];
            IEnumerable<PhotonActor> targets;
            // Here "to" is either a string or one actor id. Any string other than "master" goes to
            // every other player. Photon's RaiseEvent can also take a list of target actors, or a
            // receiver group that includes the sender.
            if (to is JsonValue v && v.TryGetValue(out string name))
                targets = name == "master" ? room.actors.Where(a => a.id == room.master) : room.actors.Where(a => a != peer.actor);
            else
                targets = room.actors.Where(a => a.id == (int)to);
            foreach (PhotonActor a in targets) a.peer.Send((JsonObject)message.DeepClone());
        }

        static void ToOthers(PhotonPeer peer, JsonObject message)
        {
            if (peer.room == null) return;
            foreach (PhotonActor a in peer.room.actors)
                if (a.peer != peer) a.peer.Send((JsonObject)message.DeepClone());
        }

        /// <summary>Sends the room list again to every peer in the room's lobby.</summary>
        void ListChanged(PhotonRoom room)
        {
            // This sends the whole room list again on every change. Photon sends the full game
            // list once, on joining a lobby, and after that sends updates that carry only the
            // rooms that changed or were removed.
            foreach (PhotonPeer p in peers)
                if (p.lobby == room.lobby && p.version == room.version) p.Send(RoomList(p.version, p.lobby));
        }

        /// <summary>The visible rooms of a lobby, each with its lobby-listed properties.</summary>
        JsonObject RoomList(string version, string lobby)
        {
            var list = new JsonArray();
            foreach (PhotonRoom r in rooms)
            {
                if (r.version != version || r.lobby != lobby || !r.visible) continue;
                var props = new JsonObject();
                foreach (var kv in r.props)
                    if (r.lobbyProps.Contains(kv.Key)) props[kv.Key] = kv.Value?.DeepClone();
                list.Add(new JsonObject
                {
                    ["name"] = r.name,
                    ["props"] = props,
                    ["players"] = r.actors.Count,
                    ["maxPlayers"] = r.maxPlayers,
                    ["open"] = r.open,
                });
            }
            return Event("roomList", new JsonObject { ["rooms"] = list });
        }
    }
}
