// The online lobby jobs through the player: each player process is one Photon client, and two meet
// on the GameServer stand-in that the test starts. A host runs as a LivePlayer, fed `wait 1` while
// the other player's script runs, so that it keeps answering in its room.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

public class OnlineLobbyTests
{
    const string Row = "LobbyController/roomlistController/root/roomView/root/ofs_scroll/prefab_object(Clone)/";

    /// <summary>From the title to the lobby of a mode, past the notices: world is the first one
    /// shown, the arrows turn to the keyword (right) or friend (left) one.</summary>
    internal static string ToLobby(string mode)
    {
        return "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_network\nwait 2\n"
            + (mode == "world" ? "tap TitleController/btn_network_world\nwait 3\n"
                : "tap TitleController/btn_network_" + (mode == "keyword" ? "right" : "left") + "\nwait 2\ntap TitleController/btn_network_start\nwait 3\n")
            + "tap TitleController/dialog_mannerAttension/All/btn_close\nwait 3\n"
            + "tap TitleController/dialog_networkAttension/All/btn_close\nwait 10\n";
    }

    /// <summary>The lobby's create path with the saved roles and rules, to the host's avatar in the room.</summary>
    internal const string HostRoom = "tap LobbyController/roleController/root/btn_role_next\nwait 5\n"
        + "tap LobbyController/ruleController/root/btn_rule_next\nwait 5\n"
        + "tap LobbyController/dialogRoomDetail/All/btn_create\nwait 5\n"
        + "tap LobbyController/dialogSaveMyRule/All/btn_execB\nwait 10\n"
        + "tap RoomController/dialog_room_player_select/All/btn_decide\nwait 10\n";

    /// <summary>A new account that hosts a world room with its saved roles and rules.</summary>
    internal static string Host(string name)
    {
        return MenuScripts.NewAccount(name) + ToLobby("world") + "tap LobbyController/roomlistController/root/btn_room_create\nwait 5\n" + HostRoom;
    }

    /// <summary>The role editor set to the first preset with that many seats fewer than the
    /// default, then the create path to the host's avatar in the room.</summary>
    internal static string HostPreset(int fewerSeats)
    {
        return string.Concat(Enumerable.Repeat("tap LobbyController/roleController/root/btn_player_sub\n", fewerSeats))
            + "tap LobbyController/roleController/root/btn_role_set\nwait 3\n"
            + "tap LobbyController/roleSetController/root/roleView/root/ofs_scroll/prefab_object(Clone)/btn_setNameDecide\nwait 3\n"
            + HostRoom;
    }

    /// <summary>From the world lobby into its first listed room as a player, to the avatar chosen.</summary>
    internal const string JoinRoom = "tap " + Row + "btn_enter\nwait 3\ntap LobbyController/dialogRoomDetail/All/btn_enter\nwait 20\n"
        + "tap RoomController/dialog_room_player_select/All/btn_decide\nwait 10\n";

    // World: Alice hosts a room; Bob's lobby lists it with its tabs and refresh,
    // Bob joins as a player and cancels, then comes back to watch it.
    [Fact]
    public void BrowseJoinCancelAndWatchARoomAnotherPlayerHosts()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        using (var alice = new LivePlayer(server.url))
        {
            alice.Send(Host("Alice") + "show\n");
            alice.WaitFor("OnCreatedRoom");
            string hosted = alice.WaitFor("label RoomController/label_count_player: 参加 1/9");

            string bob = alice.While(() => PlayerProcess.Run(server.url, PlayerProcess.NewDataFolder(), MenuScripts.NewAccount("Bob") + ToLobby("world") + "show\n"
                + "tap LobbyController/roomlistController/root/tab_room_playnow\nwait 3\nshow\n"
                + "tap LobbyController/roomlistController/root/tab_room_all\nwait 3\n"
                + JoinRoom + "show\n"
                + "tap RoomController/btn_prepare_join_cancel\nwait 2\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 10\n"
                + "tap LobbyController/roomlistController/root/btn_list_reflesh\nwait 3\nshow\n"
                + "tap " + Row + "btn_enter\nwait 3\ntap LobbyController/dialogRoomDetail/All/btn_enter\nwait 20\n"
                + "tap RoomController/dialog_room_player_select/All/btn_watch\nwait 3\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 10\nshow\n"));
            string[] shows = Shows(bob);
            Assert.Contains("label " + Row + "ownerName: Alice", shows[0]);
            Assert.Contains("label " + Row + "playerCountValueForEnter: 1/9", shows[0]);
            Assert.Contains("label " + Row + "matchingRateValue: 100%", shows[0]);
            Assert.DoesNotContain("ownerName: Alice", shows[1]);
            Assert.Contains("label RoomController/label_count_player: 参加 2/9", shows[2]);
            Assert.Contains("viewname: ベル", shows[2]);
            Assert.Contains("ROOM_JOIN_CANCEL=>200", bob);
            Assert.Contains("label " + Row + "playerCountValueForEnter: 1/9", shows[3]);
            Assert.Contains("label RoomController/label_count_watcher: 観戦 1人", shows[4]);
            Assert.Contains("label RoomController/label_count_player: 参加 1/9", shows[4]);

            Assert.Contains("viewname: アラン", hosted);
            alice.Send("show\n");
            alice.WaitFor("label RoomController/label_count_watcher: 観戦 1人");
        }
        server.Stop();
    }

    // Lives: the server refuses the room when the lives are gone (421, back to the lobby);
    // the client, now told so, opens the life-lack dialog at the next create. The
    // dialog opened again by a room's enter runs that path, so the ad's life enters Alice's room.
    [Fact]
    public void HostingWithoutLivesIsRefused()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        using (var alice = new LivePlayer(server.url))
        using (var mia = new LivePlayer(server.url))
        {
            alice.Send(Host("Alice"));
            alice.WaitFor("OnCreatedRoom");
            string entered = alice.While(() =>
            {
                mia.Send(MenuScripts.NewAccount("Mia") + ToLobby("world") + "show\n");
                mia.WaitFor("label LobbyController/roomlistController/root/text_life:");
                lock (GameServer.ApiState.Lock)
                {
                    GameServer.ApiUser user = GameServer.ApiState.users.Values.Last(u => u.nickname == "Mia");
                    user.lives = 0;
                    user.livesBase = GameServer.ApiState.Now;
                }
                mia.Send("tap LobbyController/roomlistController/root/btn_room_create\nwait 5\n" + HostRoom + "show\n");
                mia.WaitFor("ROOM_CREATE=>421");
                Assert.Contains("label ForwardDialog/dialog/dialog_text: ライフが不足しています", mia.WaitFor("> show"));
                mia.Send("tap ForwardDialog/btn_Two/btn_Two_Positive\nwait 10\ntap LobbyController/roomlistController/root/btn_room_create\nwait 5\nshow\n");
                mia.WaitFor("> tap LobbyController/roomlistController/root/btn_room_create");
                string lack = mia.WaitFor("button LobbyController/dialogLobbyLifeLack/All/btn_dev_heal");
                Assert.Contains("label LobbyController/roomlistController/root/text_life: 0/5", lack);
                Assert.DoesNotContain("dialogLobbyLifeLack/All/btn_watch", lack);
                Assert.DoesNotContain("roleController/root/btn_role_next", lack);

                mia.Send("tap LobbyController/dialogLobbyLifeLack/All/btn_close\nwait 2\ntap " + Row + "btn_enter\nwait 3\ntap LobbyController/dialogRoomDetail/All/btn_enter\nwait 3\n"
                    + "tap LobbyController/dialogLobbyLifeLack/All/rewardArticle/btn_exec\nwait 10\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 20\nshow\n");
                mia.WaitFor("REWARD_END=>200");
                return mia.WaitFor("> show");
            });
            Assert.Contains("ROOM_ENTER=>200", entered);
            Assert.Contains("label RoomController/label_count_player: 参加 1/9", entered);
        }
        server.Stop();
    }

    // Keyword: a keyword with no room offers to create one, and Alice hosts it;
    // Bob's search with the same keyword finds that room and offers to enter it.
    [Fact]
    public void KeywordSearchOffersARoomOrFindsIt()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        const string keyword = "moon";
        using (var alice = new LivePlayer(server.url))
        {
            alice.Send(MenuScripts.NewAccount("Alice") + ToLobby("keyword") + "tap LobbyController/keywordController/root/btn_input\ntype " + keyword + "\nwait 5\nshow\n"
                + "tap LobbyController/dialog_keywordRoomCreate/All/btn_create\nwait 5\n" + HostRoom + "show\n");
            Assert.Contains("label LobbyController/dialog_keywordRoomCreate/All/label_text: 合言葉 / 「" + keyword + "」 / の屋敷が見つかりません。", alice.WaitFor("> tap LobbyController/dialog_keywordRoomCreate"));
            alice.WaitFor("label RoomController/label_count_player: 参加 1/9");

            string bob = alice.While(() => PlayerProcess.Run(server.url, PlayerProcess.NewDataFolder(), MenuScripts.NewAccount("Bob") + ToLobby("keyword")
                + "tap LobbyController/keywordController/root/btn_search\nwait 3\nshow\n"
                + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\ntap LobbyController/keywordController/root/btn_input\ntype " + keyword + "\nwait 5\nshow\n"));
            string[] shows = Shows(bob);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 最低1文字以上の合言葉を / 設定してください", shows[0]);
            Assert.Contains("label LobbyController/keywordController/root/label_input: " + keyword, shows[1]);
            Assert.Contains("label LobbyController/dialogRoomDetail/All/label_playerCount: 1/9", shows[1]);
            Assert.Contains("button LobbyController/dialogRoomDetail/All/btn_enter", shows[1]);
            Assert.DoesNotContain("dialog_keywordRoomCreate/All/btn_create", shows[1]);
        }
        server.Stop();
    }

    // Friend list: with fewer than three friends no room can be made; with five, the
    // list shows them all selected, fewer than three selected is refused, and all selected go on to
    // the role editor and the room.
    [Fact]
    public void FriendRoomNeedsThreeFriends()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        using (var nora = new LivePlayer(server.url))
        {
            nora.Send(MenuScripts.NewAccount("Nora") + ToLobby("friend") + "tap LobbyController/roomlistController/root/btn_room_create\nwait 3\nshow\n");
            string refused = nora.WaitFor("> show");
            lock (GameServer.ApiState.Lock)
            {
                GameServer.ApiUser me = GameServer.ApiState.users.Values.Last(u => u.nickname == "Nora");
                foreach (string name in new[] { "Ann", "Ben", "Cid", "Dot", "Eve" })
                {
                    GameServer.ApiUser friend = GameServer.ApiState.NewUser();
                    friend.nickname = name;
                    friend.friendStatus[me.id] = 10;
                    me.friendStatus[friend.id] = 10;
                }
            }
            nora.Send("tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\ntap LobbyController/roomlistController/root/btn_room_back\nwait 10\n"
                + "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_network\nwait 2\ntap TitleController/btn_network_start\nwait 10\n"
                + "tap LobbyController/roomlistController/root/btn_room_create\nwait 5\nshow\n"
                + "tap LobbyController/friendController/root/btn_friend_allRelease\nwait 1\ntap LobbyController/friendController/root/btn_friend_next\nwait 3\nshow\n"
                + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\ntap LobbyController/friendController/root/btn_friend_allSelect\nwait 1\n"
                + "tap LobbyController/friendController/root/btn_friend_next\nwait 5\n" + HostRoom + "show\n");
            string list = nora.WaitFor("> show");
            string fewer = nora.WaitFor("> show");
            string room = nora.WaitFor("label RoomController/label_count_player:");
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 屋敷を作るには4人以上の", refused);
            Assert.DoesNotContain("btn_friend_next", refused);
            Assert.Contains("labelPlayerName: Eve", list);
            Assert.Contains("label LobbyController/friendController/root/selectCount: 5/5", list);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 最低3人のフレンドを選択してください", fewer);
            Assert.Contains("label LobbyController/friendController/root/selectCount: 0/5", fewer);
            Assert.Contains("ROOM_CREATE=>200", room);
            Assert.Contains("viewname: Nora", room);
        }
        server.Stop();
    }

    // The invite dialog's share and mail calls carry the friend code (friends screen) and
    // the keyword (keyword lobby).
    [Fact]
    public void InvitesShareTheFriendCodeAndTheKeyword()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        const string keyword = "moon";
        string output = PlayerProcess.Run(server.url, PlayerProcess.NewDataFolder(), MenuScripts.NewAccount("Iris")
            + "tap TitleController/btn_friend\nwait 10\ntap FriendController/btn_invite\nwait 2\ntap FriendController/dialog_inviteFriend/All/btn_twitter\nwait 2\n"
            + "tap FriendController/dialog_inviteFriend/All/btn_close\nwait 1\ntap FriendController/btn_back\nwait 10\n" + ToLobby("keyword")
            + "tap LobbyController/keywordController/root/btn_input\ntype " + keyword + "\nwait 5\ntap LobbyController/dialog_keywordRoomCreate/All/btn_close\nwait 2\n"
            + "tap LobbyController/keywordController/root/btn_invite\nwait 2\ntap LobbyController/keywordController/root/dialog_invite/All/btn_line\nwait 2\n"
            + "tap LobbyController/keywordController/root/dialog_invite/All/btn_mail\nwait 2\n");
        string code;
        lock (GameServer.ApiState.Lock) code = GameServer.ApiState.users.Values.Last(u => u.nickname == "Iris").friendCode;
        string twitter = PlayerProcess.After(output, "tap FriendController/dialog_inviteFriend/All/btn_twitter");
        Assert.Contains("[PluginUtility] Share title=【人狼】で遊ぼう！ text=https://twitter.com/share?text=【人狼】で遊ぼう！", twitter);
        Assert.Contains("ID:「 " + code + " 」で友達検索してね", twitter);
        string line = PlayerProcess.After(output, "tap LobbyController/keywordController/root/dialog_invite/All/btn_line");
        Assert.Contains("text=http://line.me/R/msg/text/?【人狼】で遊ぼう！ / 【合言葉対戦】モードで部屋をつくって待ってるよ。 / 合言葉は「 " + keyword + " 」だよ", line);
        Assert.Contains("[Application] OpenURL mailto:?subject=" + Uri.EscapeDataString("【人狼】で遊ぼう！") + "&body=",
            PlayerProcess.After(output, "tap LobbyController/keywordController/root/dialog_invite/All/btn_mail"));
        server.Stop();
    }

    // Bob leaves a started game by closing the app; at the next start the title finds the
    // game and takes him back into the room. Once the room is gone, the next start cancels the join.
    [Fact]
    public void AnInterruptedGameIsRejoinedOrCancelled()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string bobData = PlayerProcess.NewDataFolder();
        const string Start = "wait 60\nshow\n";
        string back;
        using (var alice = new LivePlayer(server.url))
        {
            alice.Send(Host("Alice"));
            alice.WaitFor("OnCreatedRoom");
            using (var bob = new LivePlayer(server.url, bobData))
            {
                bob.Send(MenuScripts.NewAccount("Bob") + ToLobby("world") + JoinRoom);
                alice.While(() => bob.WaitFor("ROOM_JOIN=>200"));
                alice.Send("tap RoomController/btn_menu\nwait 2\ntap RoomController/dialog_room_menu/All/btn_devComJoin\nwait 10\n");
                bob.While(() => alice.WaitFor("USER_GAMESTART=>200"));
                alice.While(() => bob.WaitFor("USER_GAMESTART=>200"));
            }
            back = alice.While(() => PlayerProcess.Run(server.url, bobData, Start));
        }
        string gone = PlayerProcess.Run(server.url, bobData, Start);
        server.Stop();
        Assert.Contains("[PHOTON]OnJoinedRoom", back);
        Assert.Contains("viewname: ベル", PlayerProcess.After(back, "show"));
        Assert.Contains("sprite RoomController/roleCard/label_role: txt_yk_", PlayerProcess.After(back, "show"));
        Assert.Contains("OnPhotonJoinRoomFailed code=32758", gone);
        Assert.Contains("ROOM_JOIN_CANCEL=>200", gone);
        Assert.Contains("label TitleController/label_userName: Bob", PlayerProcess.After(gone, "show"));
        Assert.DoesNotContain("RoomController", PlayerProcess.After(gone, "show"));
    }

    static string[] Shows(string output)
    {
        return output.Split("> show").Skip(1).ToArray();
    }
}

/// <summary>A player process that stays up: scripts go in as they come; while waiting for its output
/// it is kept running with `wait 1` (one ahead of what it has read), so its frames run at full speed
/// and it answers the other players.</summary>
sealed class LivePlayer : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    int seen;
    int sent;
    int echoed;

    public LivePlayer(string serverUrl, string data = null)
    {
        process = Process.Start(PlayerProcess.StartInfo(serverUrl, data ?? PlayerProcess.NewDataFolder()));
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null) return;
            lock (output)
            {
                output.AppendLine(e.Data);
                if (e.Data.StartsWith("> ")) echoed++;
            }
        };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Send(string script)
    {
        sent += script.Split('\n').Count(l => l.Trim().Length > 0);
        process.StandardInput.Write(script);
        process.StandardInput.Flush();
    }

    /// <summary>Keeps this player running while the other work runs (another player's script).</summary>
    public T While<T>(Func<T> work)
    {
        var task = System.Threading.Tasks.Task.Run(work);
        WaitFor(null, 300, () => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Runs frames until the output after the last match holds the text; returns that part,
    /// to the end of the command that printed it.</summary>
    public string WaitFor(string text, double seconds = 120, Func<bool> done = null)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            if (done != null && done()) return null;
            string all = text == null ? "" : Output;
            int at = text == null ? -1 : all.IndexOf(text, seen, StringComparison.Ordinal);
            int end = at < 0 ? -1 : all.IndexOf("\n> ", at, StringComparison.Ordinal);
            if (end >= 0)
            {
                string part = all.Substring(seen, end - seen);
                seen = at + text.Length;
                return part;
            }
            Assert.False(process.HasExited || clock.Elapsed.TotalSeconds > seconds, "no \"" + text + "\" in:\n" + Output.Substring(seen));
            if (Volatile.Read(ref echoed) >= sent - 1) Send("wait 1\n");
            Thread.Sleep(text == null ? 1 : 5);
        }
    }

    public void Dispose()
    {
        try
        {
            Send("quit\n");
            process.StandardInput.Close();
            if (!process.WaitForExit(30000)) process.Kill(true);
        }
        catch (Exception) { if (!process.HasExited) process.Kill(true); }
        process.Dispose();
    }
}
