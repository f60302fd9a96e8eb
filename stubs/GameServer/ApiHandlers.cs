// Stand-in for the game API's endpoints (index.php/<route>): each answer comes from the request's
// fields, the state earlier requests stored and the content files. Codes follow the client's
// HttpConnecter: 211/212/214 name errors, 311-316 room errors, 401 no such user, 414/415 daily
// limits, 421 no life, 441 no ad, 462/463 transfer errors, 464 data moved to another device,
// 201 unknown user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ApiHandlers
    {
        const int FRIEND_NONE = 0, FRIEND_APPLY = 5, FRIEND_APPLIED = 6, FRIEND_REACH = 10, FRIEND_SELF = 99;
        const int TRIGGER_QUESTIONNAIRE = 4;
        const int NAME_LENGTH = 6;

        /// <summary>Routes whose errors the client ignores or never reads: they always answer 200.</summary>
        static readonly HashSet<string> Quiet = new HashSet<string>
        {
            "room/set_com", "room/play", "room/status", "room/start", "room/set_player", "report/error",
            "user/pushconf", "user/gicon", "user/resume", "boot/top"
        };

        /// <summary>Routes that a client without an account may call.</summary>
        static readonly HashSet<string> Open = new HashSet<string>
        {
            "master/get", "master/res", "user/create", "transfer/put", "boot/top", "report/error", "user/resume", "user/pushconf"
        };

        public static JsonObject Dispatch(ApiRequest q)
        {
            try
            {
                return Route(q);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[GameServer] " + q.route + ": " + e);
                return Api.Status(Quiet.Contains(q.route) ? Api.OK : 400);
            }
        }

        static JsonObject Route(ApiRequest q)
        {
            int userId = q.Int("userid");
            ApiUser me = userId > 0 ? ApiState.User(userId) : null;
            if (!Quiet.Contains(q.route))
            {
                if (userId > 0 && me == null) return Api.Status(201);
                if (me == null && !Open.Contains(q.route)) return Api.Status(201);
                if (me != null && q.Int("tc") < me.transferCount) return Api.Status(464);
            }

            switch (q.route)
            {
                case "master/get": return MasterGet(q);
                case "master/res": return ResourceGet(q);
                case "boot/top":
                case "user/resume": return me == null ? Api.Status(Api.OK) : WithTicket(Api.Status(Api.OK), me);
                case "user/create": return UserCreate(q);
                case "user/status": return UserPackage(Api.Status(Api.OK), me);
                case "user/modify": return UserModify(q, me);
                case "user/init": return UserInit(me);
                case "user/gamestart": return UserGameStart(q, me);
                case "user/good": return UserGood(q, me);
                case "user/grecord": return UserRecord(q, me);
                case "user/iicon": return IconInit(me);
                case "user/cicon": return IconSet(q, me);
                case "user/gicon":
                case "user/pushconf":
                case "room/status":
                case "room/start":
                case "room/set_player":
                case "report/error":
                case "dev/devlog": return Api.Status(Api.OK);
                case "room/set_com":
                case "room/play": return RoomLog(q, me);
                case "room/create": return RoomCreate(q, me);
                case "room/enter": return RoomEnter(q, me);
                case "room/join": return RoomJoin(q, me);
                case "room/cancel": return RoomLeave(q, me, false);
                case "room/exit": return RoomLeave(q, me, q.Int("close") > 0);
                case "room/result": return RoomResult(q, me);
                case "friend/list": return FriendList(me);
                case "friend/apply": return FriendApply(q, me);
                case "friend/cancel": return FriendCancel(q, me);
                case "friend/block": return FriendBlock(q, me, true);
                case "friend/unblock": return FriendBlock(q, me, false);
                case "friend/info": return FriendInfo(q, me);
                case "report/rnews": return ReadNews(q, me);
                case "report/rnotice": return ReadNotice(q, me);
                case "report/rgift": return ReadGift(q, me);
                case "trigger/extr": return TriggerExec(q, me);
                case "pp/top": return PurchasePrepare(q, me);
                case "pc/top": return PurchaseResult(q, me, false);
                case "pr/top": return PurchaseResult(q, me, true);
                case "transfer/get": return TransferGet(me);
                case "transfer/put": return TransferPut(q);
                case "ad/start": return AdStart(me);
                case "ad/end": return AdEnd(me);
                case "ranking/get": return RankingGet(q, me);
                case "dev/heal": return DevHeal(q, me);
                case "dev/del_trigger": return DevTriggerInit(q, me);
                case "dev/ctrl_record": return DevRecordControl(q, me);
            }
            Console.Error.WriteLine("[GameServer] unknown route " + q.route);
            return Api.Status(Api.OK);
        }

        // ---------------------------------------------------------------- master and resources

        static JsonObject MasterGet(ApiRequest q)
        {
            JsonObject reply = Api.Status(Api.OK);
            reply["master"] = ApiContent.MasterBlock(q);
            return reply;
        }

        static JsonObject ResourceGet(ApiRequest q)
        {
            var (version, names) = ApiContent.Bundles();
            var list = new JsonArray();
            if (q.Int("resver") != version)
                foreach (string name in names) list.Add(name);
            JsonObject reply = Api.Status(Api.OK);
            reply["resource"] = new JsonObject
            {
                ["baseurl"] = q.baseUrl + Api.BundlePath,
                ["resver"] = version,
                ["list"] = list
            };
            return reply;
        }

        // ---------------------------------------------------------------- users

        /// <summary>211 empty, 212 too long, 214 holding an NG word, else 200.</summary>
        static int CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return 211;
            if (new StringInfo(name).LengthInTextElements > NAME_LENGTH) return 212;
            foreach (var (word, status) in ApiContent.NgWords())
                if (status > 0 && !string.IsNullOrEmpty(word) && name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) return 214;
            return Api.OK;
        }

        static JsonObject UserCreate(ApiRequest q)
        {
            string name = q.Text("nickname");
            int check = CheckName(name);
            if (check != Api.OK) return Api.Status(check);
            ApiUser user = ApiState.NewUser();
            user.termid = q.Text("termid");
            user.nickname = name;
            user.osver = q.Text("osver");
            user.device = q.Text("device");
            user.lives = MaxLives;
            user.livesBase = ApiState.Now;
            return UserPackage(Api.Status(Api.OK), user);
        }

        static JsonObject UserModify(ApiRequest q, ApiUser me)
        {
            string name = q.Text("nickname");
            int check = CheckName(name);
            if (check != Api.OK) return Api.Status(check);
            DateTime today = ApiState.Now.Date;
            int limit = ApiContent.Define("name_chg_day");
            if (name != me.nickname)
            {
                if (limit > 0 && me.nameChanges.Count(d => d.Date == today) >= limit) return Api.Status(414);
                me.nameChanges.Add(ApiState.Now);
                me.nickname = name;
                me.nameStatus = 10;
            }
            JsonObject reply = Api.Status(Api.OK);
            reply["user"] = UserBlock(me);
            return reply;
        }

        /// <summary>The account is deleted with everything that refers to it.</summary>
        static JsonObject UserInit(ApiUser me)
        {
            foreach (ApiUser other in ApiState.users.Values)
            {
                other.friendStatus.Remove(me.id);
                other.blocking.Remove(me.id);
            }
            foreach (ApiRoom room in ApiState.rooms.Values) room.members.Remove(me.id);
            ApiState.users.Remove(me.id);
            return Api.Status(Api.OK);
        }

        static JsonObject UserGameStart(ApiRequest q, ApiUser me)
        {
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room != null && !room.closed)
            {
                room.started = true;
                if (!room.members.ContainsKey(me.id)) room.members[me.id] = 0;
                me.joinRoom = room.id;
                me.joinLobby = room.lobby;
                if (!FreePlay(room.lobby)) UseLives(me, ApiContent.Define("tc_use"));
            }
            return WithTicket(Api.Status(Api.OK), me);
        }

        static JsonObject UserGood(ApiRequest q, ApiUser me)
        {
            ApiUser target = ApiState.User(q.Int("targetid"));
            if (target != null && target != me)
            {
                target.goodReceived++;
                me.goodGiven++;
            }
            JsonObject reply = Api.Status(Api.OK);
            reply["param"] = ParamList(me);
            return reply;
        }

        static JsonObject UserRecord(ApiRequest q, ApiUser me)
        {
            ApiUser target = me;
            if (q.Has("targetid"))
            {
                target = ApiState.User(q.Int("targetid"));
                if (target == null) return Api.Status(401);
            }
            JsonObject reply = Api.Status(Api.OK);
            reply["param"] = ParamList(target);
            reply["score"] = ScoreList(target);
            reply["record"] = RecordList(target);
            return reply;
        }

        static JsonObject IconInit(ApiUser me)
        {
            me.icon = null;
            me.iconStatus = 0;
            me.iconVersion++;
            JsonObject reply = Api.Status(Api.OK);
            reply["user"] = UserBlock(me);
            return reply;
        }

        static JsonObject IconSet(ApiRequest q, ApiUser me)
        {
            byte[] icon;
            try
            {
                icon = Convert.FromBase64String(q.Text("icon"));
            }
            catch (FormatException)
            {
                return Api.Status(400);
            }
            if (icon.Length == 0) return Api.Status(400);
            DateTime today = ApiState.Now.Date;
            int limit = ApiContent.Define("icon_chg_day");
            if (limit > 0 && me.iconChanges.Count(d => d.Date == today) >= limit) return Api.Status(415);
            me.iconChanges.Add(ApiState.Now);
            me.icon = icon;
            me.iconStatus = 10;
            me.iconVersion++;
            JsonObject reply = Api.Status(Api.OK);
            reply["user"] = UserBlock(me);
            return reply;
        }

        static JsonObject TransferGet(ApiUser me)
        {
            JsonObject reply = Api.Status(Api.OK);
            reply["transfer"] = new JsonObject { ["code"] = me.transferCode, ["count"] = me.transferCount };
            return reply;
        }

        /// <summary>
        /// The account moves to the asking device: the transfer count goes up, so the device that
        /// had it gets 464 from now on, and a new customer code replaces the used one.
        /// </summary>
        static JsonObject TransferPut(ApiRequest q)
        {
            string code = q.Text("code").Trim().ToUpperInvariant();
            ApiUser user = code.Length == 0 ? null : ApiState.users.Values.FirstOrDefault(u => u.transferCode == code);
            if (user == null) return Api.Status(462);
            if (user.nickname != q.Text("name")) return Api.Status(463);
            user.transferCount++;
            user.termid = q.Text("appid");
            user.osver = q.Text("osver");
            user.device = q.Text("device");
            user.transferCode = ApiState.NewTransferCode();
            JsonObject reply = UserPackage(Api.Status(Api.OK), user);
            reply["transfer"] = new JsonObject { ["code"] = user.transferCode, ["count"] = user.transferCount };
            return reply;
        }

        /// <summary>Everything a device learns about its own account at start.</summary>
        static JsonObject UserPackage(JsonObject reply, ApiUser me)
        {
            reply["user"] = UserBlock(me);
            WithTicket(reply, me);
            reply["param"] = ParamList(me);
            reply["score"] = ScoreList(me);
            reply["record"] = RecordList(me);
            reply["character"] = CharacterBlock(me);
            reply["trigger"] = TriggerBlock(me);
            var news = new JsonArray();
            foreach (JsonObject n in ApiContent.ContentList("news"))
                if (!me.readNews.Contains((int)n["id"])) news.Add(n.DeepClone());
            reply["news"] = new JsonObject { ["list"] = news };
            var notices = new JsonArray();
            foreach (JsonObject n in ApiContent.ContentList("notices"))
                if (!me.readNotices.Contains((int)n["id"])) notices.Add(n.DeepClone());
            reply["notice"] = new JsonObject { ["list"] = notices };
            var gifts = new JsonArray();
            foreach (JsonObject n in ApiContent.ContentList("gifts"))
                if (!me.readGifts.Contains((int)n["id"])) gifts.Add(n.DeepClone());
            reply["gift"] = new JsonObject { ["list"] = gifts };
            reply["admovie"] = AdMovieBlock(me);
            return reply;
        }

        static JsonObject UserBlock(ApiUser me)
        {
            var block = new JsonObject
            {
                ["user_id"] = me.id,
                ["user_status"] = me.userStatus,
                ["friend_id"] = me.friendCode,
                ["nickname"] = me.nickname,
                ["icon_status"] = (int)me.iconStatus,
                ["name_status"] = (int)me.nameStatus
            };
            ApiRoom room = ApiState.Room(me.joinRoom);
            if (room != null && room.started && !room.closed && room.members.ContainsKey(me.id))
            {
                block["join_room"] = room.id;
                block["join_lobby"] = room.lobby;
            }
            return block;
        }

        // ---------------------------------------------------------------- lives

        static int MaxLives
        {
            get
            {
                int max = ApiContent.Define("tc_max");
                return max > 0 ? max : 5;
            }
        }

        /// <summary>With the daily heal type, the lives are full again on a new day.</summary>
        static void RefreshLives(ApiUser me)
        {
            if (me.lives < MaxLives && ApiContent.Define("tc_healtype") != 1 && me.livesBase.Date != ApiState.Now.Date)
            {
                me.lives = MaxLives;
                me.livesBase = ApiState.Now;
            }
        }

        static bool HasLives(ApiUser me, int lobby)
        {
            RefreshLives(me);
            return FreePlay(lobby) || me.lives >= ApiContent.Define("tc_use");
        }

        static void UseLives(ApiUser me, int count)
        {
            RefreshLives(me);
            if (count <= 0) return;
            me.lives = Math.Max(0, me.lives - count);
            me.livesBase = ApiState.Now;
        }

        /// <summary>A FREEPLAY event (type 1) covering the lobby's mode now: p_1 bits 1 world, 2 friend list, 4 keyword.</summary>
        static bool FreePlay(int lobby)
        {
            int bit = lobby == 1 ? 1 : lobby == 11 ? 2 : lobby == 12 ? 4 : lobby == 21 ? 8 : 0;
            if (bit == 0) return false;
            DateTime now = ApiState.Now;
            foreach (JsonNode e in ApiContent.Rows("mst_event"))
            {
                if ((int)e["e_tp"] != 1 || ((int)e["p_1"] & bit) == 0) continue;
                if (DateTime.TryParse((string)e["sdate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime start) &&
                    DateTime.TryParse((string)e["edate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end) &&
                    start <= now && now <= end) return true;
            }
            return false;
        }

        static JsonObject WithTicket(JsonObject reply, ApiUser me)
        {
            RefreshLives(me);
            reply["ticket"] = new JsonObject
            {
                ["num_current"] = me.lives,
                ["num_max"] = MaxLives,
                ["status_vip"] = 0,
                ["date_limit_vip"] = "0000-00-00 00:00:00",
                ["date_base"] = ApiState.DateText(me.livesBase),
                ["date_check"] = ApiState.DateText(ApiState.Now),
                ["span"] = 86400
            };
            return reply;
        }

        static JsonObject AdMovieBlock(ApiUser me)
        {
            return new JsonObject
            {
                ["enable"] = AdAllowed(me) ? 1 : 0,
                ["result_date"] = me.adLast == default ? "0" : ApiState.DateText(me.adLast)
            };
        }

        /// <summary>An ad may be watched for a life while lives are below ad_lmt_tc, ad_day times a day, ad_interval seconds apart.</summary>
        static bool AdAllowed(ApiUser me)
        {
            RefreshLives(me);
            int daily = ApiContent.Define("ad_day");
            if (daily > 0 && me.adViews.Count(d => d.Date == ApiState.Now.Date) >= daily) return false;
            return true;
        }

        static JsonObject AdStart(ApiUser me)
        {
            RefreshLives(me);
            if (!AdAllowed(me) || me.lives >= ApiContent.Define("ad_lmt_tc")) return Api.Status(441);
            if (me.adLast != default && (ApiState.Now - me.adLast).TotalSeconds < ApiContent.Define("ad_interval")) return Api.Status(441);
            me.adStarted = ApiState.Now;
            return WithTicket(Api.Status(Api.OK), me);
        }

        static JsonObject AdEnd(ApiUser me)
        {
            if (me.adStarted == default) return Api.Status(441);
            me.adStarted = default;
            me.adLast = ApiState.Now;
            me.adViews.Add(ApiState.Now);
            RefreshLives(me);
            me.lives++;
            JsonObject reply = WithTicket(Api.Status(Api.OK), me);
            reply["admovie"] = AdMovieBlock(me);
            return reply;
        }

        static JsonObject DevHeal(ApiRequest q, ApiUser me)
        {
            me.lives = q.Has("count") ? Math.Max(0, q.Int("count")) : MaxLives;
            me.livesBase = ApiState.Now;
            return WithTicket(Api.Status(Api.OK), me);
        }

        // ---------------------------------------------------------------- params, records, scores

        static JsonArray ParamList(ApiUser u)
        {
            string now = ApiState.DateText(ApiState.Now);
            var list = new JsonArray();
            void Add(int ty, int n) { list.Add(new JsonObject { ["ty"] = ty, ["n"] = n, ["d"] = now, ["te"] = "" }); }
            DateTime today = ApiState.Now.Date;
            var world = u.scores.Where(s => s.gametype == 1).ToList();
            Add(11, world.Where(s => s.date.Date == today).Sum(s => s.points));
            Add(12, world.Where(s => s.date.Year == today.Year && s.date.Month == today.Month).Sum(s => s.points));
            Add(13, world.Sum(s => s.points));
            Add(21, u.goodReceived);
            Add(22, u.goodGiven);
            if (u.roleSet) Add(31, 1);
            return list;
        }

        static JsonArray ScoreList(ApiUser u)
        {
            var list = new JsonArray();
            foreach (int type in new[] { 1, 11, 12 })
                list.Add(new JsonObject { ["ty"] = type, ["n"] = u.scores.Where(s => s.gametype == type).Sum(s => s.points) });
            return list;
        }

        static JsonArray RecordList(ApiUser u)
        {
            var list = new JsonArray();
            foreach (var entry in u.records.OrderBy(e => e.Key.gametype).ThenBy(e => e.Key.group))
            {
                ApiRecord r = entry.Value;
                list.Add(new JsonObject
                {
                    ["gametype"] = entry.Key.gametype,
                    ["group_id"] = entry.Key.group,
                    ["num_play"] = r.play,
                    ["num_win"] = r.win,
                    ["num_lose"] = r.lose,
                    ["num_dead"] = r.dead,
                    ["num_dead_vote"] = r.deadVote,
                    ["num_dead_wolf"] = r.deadWolf,
                    ["num_alive"] = r.alive,
                    ["max_joinnum"] = r.maxJoin,
                    ["max_playtime"] = r.maxPlayTime,
                    ["avg_playtime"] = r.play > 0 ? r.totalPlayTime / r.play : 0
                });
            }
            return list;
        }

        /// <summary>Clears the records; "for_review" (the option's review reset) then leaves the
        /// pn_qua_op online plays that the questionnaire waits for.</summary>
        static JsonObject DevRecordControl(ApiRequest q, ApiUser me)
        {
            me.records.Clear();
            me.scores.Clear();
            if (q.Text("type") == "for_review")
                me.records[(1, 1)] = new ApiRecord { play = ApiContent.Define("pn_qua_op") };
            return UserRecordReply(me);
        }

        static JsonObject UserRecordReply(ApiUser me)
        {
            JsonObject reply = Api.Status(Api.OK);
            reply["param"] = ParamList(me);
            reply["score"] = ScoreList(me);
            reply["record"] = RecordList(me);
            return reply;
        }

        // ---------------------------------------------------------------- rooms

        static JsonObject RoomBlock(ApiRoom room)
        {
            return new JsonObject
            {
                ["room_id"] = room.id,
                ["room_name"] = room.name,
                ["owner_user_id"] = room.owner,
                ["rule_player_num"] = room.playerNum,
                ["rule_chara"] = room.charas
            };
        }

        static void LeaveRooms(ApiUser me)
        {
            foreach (ApiRoom room in ApiState.rooms.Values.Where(r => !r.closed && r.members.ContainsKey(me.id)).ToList())
                Leave(room, me, room.owner == me.id && !room.started);
        }

        static void Leave(ApiRoom room, ApiUser me, bool close)
        {
            room.members.Remove(me.id);
            if (me.joinRoom == room.id)
            {
                me.joinRoom = 0;
                me.joinLobby = 0;
            }
            if (close || room.members.Count == 0) Close(room);
        }

        static void Close(ApiRoom room)
        {
            room.closed = true;
            foreach (int id in room.members.Keys)
            {
                ApiUser u = ApiState.User(id);
                if (u != null && u.joinRoom == room.id)
                {
                    u.joinRoom = 0;
                    u.joinLobby = 0;
                }
            }
        }

        static JsonObject RoomCreate(ApiRequest q, ApiUser me)
        {
            int lobby = q.Int("lobby");
            int playerId = q.Int("playerid");
            List<int> charas = q.Ints("rule_chara");
            int playerNum = q.Int("rule_player_num");
            if (playerId > 0 && !OwnIcon(playerId, lobby) && !ApiContent.PlayerEnabled(playerId)) return Api.Status(315);
            if (lobby != 1 && lobby != 11 && lobby != 12) return Api.Status(301);
            if (playerNum < 4 || playerNum > 20 || charas.Count == 0 || charas.Any(c => !ApiContent.CharacterExists(c))) return Api.Status(301);
            if (!HasLives(me, lobby)) return WithTicket(Api.Status(421), me);
            LeaveRooms(me);
            ApiRoom room = ApiState.NewRoom();
            room.name = q.Text("room_name");
            room.owner = me.id;
            room.lobby = lobby;
            room.playerNum = playerNum;
            room.playTime = q.Int("rule_play_time");
            room.charas = string.Join(",", charas);
            room.rules = q.Text("rule_other");
            room.members[me.id] = playerId;
            room.entered.Add(me.id);
            me.joinRoom = room.id;
            me.joinLobby = lobby;
            JsonObject reply = WithTicket(Api.Status(Api.OK), me);
            reply["room"] = RoomBlock(room);
            return reply;
        }

        /// <summary>In friend-list rooms everyone plays as their own icon, the guest player 1001, shared by all.</summary>
        static bool OwnIcon(int playerId, int lobby)
        {
            return playerId == 1001 && lobby == 11;
        }

        static JsonObject RoomEnter(ApiRequest q, ApiUser me)
        {
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room == null || room.closed) return Api.Status(311);
            room.entered.Add(me.id);
            return Api.Status(Api.OK);
        }

        static JsonObject RoomJoin(ApiRequest q, ApiUser me)
        {
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room == null || room.closed) return Api.Status(311);
            int playerId = q.Int("playerid");
            if (!room.members.ContainsKey(me.id))
            {
                if (room.started || room.members.Count >= room.playerNum) return Api.Status(313);
                if (playerId > 0 && !OwnIcon(playerId, room.lobby) && !ApiContent.PlayerEnabled(playerId)) return Api.Status(315);
                if (playerId > 0 && !OwnIcon(playerId, room.lobby) && room.members.Any(m => m.Key != me.id && m.Value == playerId)) return Api.Status(316);
                if (!HasLives(me, room.lobby)) return WithTicket(Api.Status(421), me);
            }
            room.members[me.id] = playerId;
            room.entered.Add(me.id);
            me.joinRoom = room.id;
            me.joinLobby = room.lobby;
            return WithTicket(Api.Status(Api.OK), me);
        }

        /// <summary>cancel and exit: the user leaves; the owner closing it (close=1), or the last one out, closes the room.</summary>
        static JsonObject RoomLeave(ApiRequest q, ApiUser me, bool close)
        {
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room != null)
            {
                room.entered.Remove(me.id);
                if (room.members.ContainsKey(me.id)) Leave(room, me, close && room.owner == me.id);
                else if (close && room.owner == me.id) Close(room);
            }
            if (me.joinRoom == q.Int("roomid"))
            {
                me.joinRoom = 0;
                me.joinLobby = 0;
            }
            return Api.Status(Api.OK);
        }

        static JsonObject RoomLog(ApiRequest q, ApiUser me)
        {
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room != null && room.log.Count < 10000)
                room.log.Add(q.route + "|" + q.Int("userid") + "|" + q.Text("day", q.Text("turnday")) + "|" + q.Text("comment", q.Text("data")));
            return Api.Status(Api.OK);
        }

        /// <summary>
        /// data: one "userId,groupId,startCharaId,playerId,deadType,gameResult,winPoint,winBonus,
        /// aliveBonus,point,addWinBonus" per player, each ended by "." (user ids are 0 in local games).
        /// Each known player's record for the game type and group, and score, grow by it.
        /// </summary>
        static JsonObject RoomResult(ApiRequest q, ApiUser me)
        {
            int gametype = q.Int("gametype");
            int joinNum = q.Int("joinnum");
            int playTime = q.Int("playtime");
            ApiState.results.Add(string.Join("|", q.form.Select(p => p.Key + "=" + p.Value)));
            if (gametype == 21)
            {
                me.localPlays++;
                return Api.Status(Api.OK);
            }
            DateTime now = ApiState.Now;
            foreach (string row in q.Text("data").Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = row.Split(',');
                if (f.Length < 10) continue;
                int[] v = f.Select(x => int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0).ToArray();
                ApiUser player = ApiState.User(v[0]);
                if (player == null) continue;
                int group = v[1], deadType = v[4], result = v[5], points = v[9];
                if (!player.records.TryGetValue((gametype, group), out ApiRecord r))
                    player.records[(gametype, group)] = r = new ApiRecord();
                r.play++;
                if (result == 1) r.win++;
                else if (result == 2) r.lose++;
                if (deadType == 0) r.alive++;
                else
                {
                    r.dead++;
                    if (deadType == 12) r.deadVote++;
                    if (deadType == 31) r.deadWolf++;
                }
                r.maxJoin = Math.Max(r.maxJoin, joinNum);
                r.maxPlayTime = Math.Max(r.maxPlayTime, playTime);
                r.totalPlayTime += playTime;
                player.scores.Add((now, gametype, points));
            }
            ApiRoom room = ApiState.Room(q.Int("roomid"));
            if (room != null) Close(room);
            return Api.Status(Api.OK);
        }

        // ---------------------------------------------------------------- friends

        static int FriendState(ApiUser me, int other)
        {
            if (other == me.id) return FRIEND_SELF;
            return me.friendStatus.TryGetValue(other, out int s) ? s : FRIEND_NONE;
        }

        /// <summary>0 none, 1 I block them, 2 they block me, 3 both.</summary>
        static int BlockState(ApiUser me, ApiUser other)
        {
            return (me.blocking.ContainsKey(other.id) ? 1 : 0) | (other.blocking.ContainsKey(me.id) ? 2 : 0);
        }

        static JsonObject FriendEntry(ApiUser me, ApiUser other, bool withRecords)
        {
            var entry = new JsonObject
            {
                ["userid"] = other.id,
                ["status"] = FriendState(me, other.id),
                ["block"] = BlockState(me, other),
                ["friendid"] = other.friendCode,
                ["nickname"] = other.nickname,
                ["device"] = other.device,
                ["icon_status"] = (int)other.iconStatus,
                ["name_status"] = (int)other.nameStatus
            };
            if (withRecords)
            {
                var records = new JsonArray();
                foreach (var g in other.records.GroupBy(e => e.Key.gametype))
                    records.Add(new JsonObject { ["num_win"] = g.Sum(e => e.Value.win), ["num_lose"] = g.Sum(e => e.Value.lose) });
                entry["record"] = records;
                entry["score"] = ScoreList(other);
            }
            return entry;
        }

        static JsonObject FriendList(ApiUser me)
        {
            var list = new JsonArray();
            foreach (ApiUser other in ApiState.users.Values.OrderBy(u => u.id))
            {
                if (other == me) continue;
                if (FriendState(me, other.id) == FRIEND_NONE && BlockState(me, other) == 0) continue;
                list.Add(FriendEntry(me, other, true));
            }
            JsonObject reply = Api.Status(Api.OK);
            reply["friend"] = new JsonObject { ["list"] = list };
            return reply;
        }

        static JsonObject FriendApply(ApiRequest q, ApiUser me)
        {
            ApiUser target = ApiState.User(q.Int("target"));
            if (target == null || target == me) return Api.Status(401);
            int state = FriendState(me, target.id);
            if (state == FRIEND_APPLIED)
            {
                me.friendStatus[target.id] = FRIEND_REACH;
                target.friendStatus[me.id] = FRIEND_REACH;
            }
            else if (state != FRIEND_APPLY && state != FRIEND_REACH)
            {
                me.friendStatus[target.id] = FRIEND_APPLY;
                target.friendStatus[me.id] = FRIEND_APPLIED;
            }
            return FriendList(me);
        }

        /// <summary>Withdraws an application, refuses one, or ends a friendship.</summary>
        static JsonObject FriendCancel(ApiRequest q, ApiUser me)
        {
            ApiUser target = ApiState.User(q.Int("target"));
            if (target == null || target == me) return Api.Status(401);
            me.friendStatus.Remove(target.id);
            target.friendStatus.Remove(me.id);
            return FriendList(me);
        }

        static JsonObject FriendBlock(ApiRequest q, ApiUser me, bool block)
        {
            ApiUser target = ApiState.User(q.Int("target"));
            if (target == null || target == me) return Api.Status(401);
            if (block) me.blocking[target.id] = q.Int("reason", 99);
            else me.blocking.Remove(target.id);
            return FriendList(me);
        }

        static JsonObject FriendInfo(ApiRequest q, ApiUser me)
        {
            ApiUser target = ApiState.UserByFriendCode(q.Text("friendid"));
            if (target == null) return Api.Status(401);
            JsonObject reply = Api.Status(Api.OK);
            reply["friend"] = new JsonObject { ["info"] = FriendEntry(me, target, false) };
            return reply;
        }

        // ---------------------------------------------------------------- rankings

        /// <summary>rtype 1 all time, 11 this month, 12 last month; vtype 1 everyone, 2 me and my friends; scores of world games.</summary>
        static JsonObject RankingGet(ApiRequest q, ApiUser me)
        {
            int term = q.Int("rtype", 1);
            int view = q.Int("vtype", 1);
            int count = Math.Max(1, q.Int("rnum", 100));
            DateTime now = ApiState.Now;
            DateTime month = new DateTime(now.Year, now.Month, 1);
            Func<DateTime, bool> inTerm = term == 11 ? (d => d >= month)
                : term == 12 ? (d => d >= month.AddMonths(-1) && d < month)
                : (Func<DateTime, bool>)(d => true);

            var ranked = new List<(ApiUser user, int score)>();
            foreach (ApiUser u in ApiState.users.Values)
            {
                if (view == 2 && u != me && FriendState(me, u.id) != FRIEND_REACH) continue;
                var scores = u.scores.Where(s => s.gametype == 1 && inTerm(s.date)).ToList();
                if (scores.Count == 0) continue;
                ranked.Add((u, scores.Sum(s => s.points)));
            }
            ranked = ranked.OrderByDescending(r => r.score).ThenBy(r => r.user.id).ToList();

            var list = new JsonArray();
            int selfRank = 0, selfScore = 0, rank = 0, previous = int.MinValue;
            for (int i = 0; i < ranked.Count; i++)
            {
                if (ranked[i].score != previous) rank = i + 1;
                previous = ranked[i].score;
                ApiUser u = ranked[i].user;
                if (u == me)
                {
                    selfRank = rank;
                    selfScore = ranked[i].score;
                }
                if (i >= count) continue;
                list.Add(new JsonObject
                {
                    ["user_id"] = u.id,
                    ["user_name"] = u.nickname,
                    ["device"] = u.device,
                    ["rank"] = rank,
                    ["score"] = ranked[i].score,
                    ["name_status"] = (int)u.nameStatus,
                    ["icon_status"] = (int)u.iconStatus,
                    ["fstat"] = FriendState(me, u.id),
                    ["bstat"] = BlockState(me, u)
                });
            }
            JsonObject reply = Api.Status(Api.OK);
            reply["ranking"] = new JsonObject
            {
                ["self_rank"] = selfRank,
                ["self_score"] = selfScore,
                ["exec_date"] = ApiState.DateText(now),
                ["exec_usernum"] = ranked.Count,
                ["list"] = list
            };
            return reply;
        }

        // ---------------------------------------------------------------- news, gifts, triggers

        static JsonObject ReadNews(ApiRequest q, ApiUser me)
        {
            me.readNews.Add(q.Int("newsid"));
            return Api.Status(Api.OK);
        }

        static JsonObject ReadNotice(ApiRequest q, ApiUser me)
        {
            me.readNotices.Add(q.Int("noticeid"));
            return Api.Status(Api.OK);
        }

        /// <summary>Each gift item "kind:value": 1 lives, 9 a role (character id), 10 the role set.</summary>
        static JsonObject ReadGift(ApiRequest q, ApiUser me)
        {
            bool all = q.Text("giftid") == "all";
            int giftId = q.Int("giftid");
            foreach (JsonObject gift in ApiContent.ContentList("gifts"))
            {
                int id = (int)gift["id"];
                if (me.readGifts.Contains(id) || (!all && id != giftId)) continue;
                me.readGifts.Add(id);
                foreach (JsonNode item in gift["gf"] as JsonArray ?? new JsonArray())
                {
                    string[] part = item.ToString().Split(':');
                    if (part.Length != 2 || !int.TryParse(part[0], out int kind) || !int.TryParse(part[1], out int value)) continue;
                    if (kind == 1) me.lives += value;
                    else if (kind == 9 && ApiContent.CharacterExists(value)) me.characters.Add(value);
                    else if (kind == 10) GrantRoleSet(me);
                }
            }
            JsonObject reply = WithTicket(Api.Status(Api.OK), me);
            reply["character"] = CharacterBlock(me);
            reply["param"] = ParamList(me);
            return reply;
        }

        static JsonObject TriggerBlock(ApiUser me)
        {
            var list = new JsonArray();
            foreach (JsonObject t in ApiContent.ContentList("triggers"))
            {
                int id = (int)t["id"];
                var (enable, result, last) = me.triggers.TryGetValue(id, out var s) ? s : ((int?)t["enable"] ?? 1, 0, me.created);
                list.Add(new JsonObject { ["id"] = id, ["enable"] = enable, ["result"] = result, ["lastdate"] = ApiState.DateText(last) });
            }
            return new JsonObject { ["list"] = list };
        }

        /// <summary>A trigger done is off; an answered questionnaire gives tc_qua_awd lives unless rwdoff=1.</summary>
        static JsonObject TriggerExec(ApiRequest q, ApiUser me)
        {
            int id = q.Int("trgid");
            me.triggers[id] = (0, q.Int("result"), ApiState.Now);
            if (id == TRIGGER_QUESTIONNAIRE && q.Int("rwdoff") == 0) me.lives += ApiContent.Define("tc_qua_awd");
            JsonObject reply = WithTicket(Api.Status(Api.OK), me);
            reply["trigger"] = TriggerBlock(me);
            return reply;
        }

        static JsonObject DevTriggerInit(ApiRequest q, ApiUser me)
        {
            me.triggers.Remove(q.Int("trgid"));
            JsonObject reply = Api.Status(Api.OK);
            reply["trigger"] = TriggerBlock(me);
            return reply;
        }

        // ---------------------------------------------------------------- purchases

        static JsonObject CharacterBlock(ApiUser me)
        {
            var list = new JsonArray();
            foreach (int id in me.characters.OrderBy(c => c)) list.Add(new JsonObject { ["cid"] = id });
            return new JsonObject { ["list"] = list };
        }

        static void GrantRoleSet(ApiUser me)
        {
            me.roleSet = true;
            foreach (int id in ApiContent.PurchasableCharacters()) me.characters.Add(id);
        }

        static JsonObject PurchasePrepare(ApiRequest q, ApiUser me)
        {
            JsonObject article = ApiContent.Article(q.Int("articleid"));
            if (article == null) return Api.Status(342);
            JsonObject reply = Api.Status(Api.OK);
            string trid = ApiState.NewTransactionId();
            me.purchases[trid] = q.Int("articleid");
            reply["purchase"] = new JsonObject { ["trid"] = trid };
            return reply;
        }

        /// <summary>
        /// A store receipt is taken once (341 when used again, except a restore by its owner). A
        /// developer receipt (d=1) is no store receipt and is refused (340). Lives (item 1) add the
        /// article's param; a role (9) or the role set (10) is kept for good.
        /// </summary>
        static JsonObject PurchaseResult(ApiRequest q, ApiUser me, bool restore)
        {
            JsonObject article = ApiContent.Article(q.Int("articleid"));
            if (article == null) return Api.Status(344);
            string receipt = q.Text("reciept");
            if (q.Int("d") != 0 || string.IsNullOrEmpty(receipt)) return Api.Status(340);
            ApiUser owner = ApiState.users.Values.FirstOrDefault(u => u.purchases.ContainsKey("receipt:" + receipt));
            int item = (int)article["i_id"];
            if (owner != null && !(restore && owner == me && item != 1)) return Api.Status(341);
            me.purchases["receipt:" + receipt] = q.Int("articleid");
            string param = (string)article["param"] ?? "";
            if (item == 1) me.lives += int.TryParse(param, out int n) ? n : 1;
            else if (item == 9)
            {
                foreach (string p in param.Split('_'))
                    if (int.TryParse(p, out int cid) && ApiContent.CharacterExists(cid)) me.characters.Add(cid);
            }
            else if (item == 10) GrantRoleSet(me);
            JsonObject reply = WithTicket(Api.Status(Api.OK), me);
            reply["character"] = CharacterBlock(me);
            reply["param"] = ParamList(me);
            string trid = q.Text("trid");
            reply["purchase"] = new JsonObject { ["trid"] = trid };
            return reply;
        }
    }
}
