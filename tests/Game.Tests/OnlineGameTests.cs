// The online game jobs through the player: Alice hosts a four-player room, Bob joins from a second
// player process, Alice fills the room with the code's debug players and the game runs to a
// winning side, each player answering what its screen asks. The phase clocks are the device's,
// so the day is shortened by the players' own time shortcut. The same game is played in a world
// and in a friend room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

public class OnlineGame : IDisposable
{
    const string Room = "RoomController/";
    const string Member = Room + "ofs_members/prefab_memberObject(Clone)";
    // The village elder, the host, Bob and the two debug players, as the room lists them.
    static readonly string[] Members = { "", "#2", "#3", "#4", "#5" };

    public readonly GameServer.Server server = GameServer.Server.Start(0);
    public readonly string alice, bob;
    public readonly Dictionary<string, string> shown = new Dictionary<string, string>();

    public OnlineGame() : this("world")
    {
    }

    /// <summary>The game in the lobby of that mode. A friend game's host has Bob and two more as
    /// friends, and the game ends at her record screen.</summary>
    protected OnlineGame(string mode)
    {
        using (var a = new LivePlayer(server.url))
        using (var b = new LivePlayer(server.url))
        {
            a.Send(MenuScripts.NewAccount("Alice"));
            b.Send(MenuScripts.NewAccount("Bob"));
            if (mode == "friend")
            {
                a.WaitFor("USER_CREATE=>200");
                b.WaitFor("USER_CREATE=>200");
                lock (GameServer.ApiState.Lock)
                {
                    GameServer.ApiUser host = GameServer.ApiState.users.Values.Last(u => u.nickname == "Alice");
                    foreach (GameServer.ApiUser friend in new[] { GameServer.ApiState.users.Values.Last(u => u.nickname == "Bob"), GameServer.ApiState.NewUser(), GameServer.ApiState.NewUser() })
                    {
                        friend.friendStatus[host.id] = 10;
                        host.friendStatus[friend.id] = 10;
                    }
                }
            }
            a.Send(OnlineLobbyTests.ToLobby(mode) + "tap LobbyController/roomlistController/root/btn_room_create\nwait 5\n"
                + (mode == "friend" ? "tap LobbyController/friendController/root/btn_friend_next\nwait 5\n" : "")
                + OnlineLobbyTests.HostPreset(5));
            a.WaitFor("OnCreatedRoom");
            b.Send(OnlineLobbyTests.ToLobby(mode) + OnlineLobbyTests.JoinRoom);
            a.While(() => b.WaitFor("ROOM_JOIN=>200"));
            b.While(() => Until(a, "参加 2/4"));
            a.Send("tap " + Room + "btn_menu\nwait 2\ntap " + Room + "dialog_room_menu/All/btn_devComJoin\nwait 2\n");
            Task.WaitAll(Task.Run(() => Play(a, "alice", true)), Task.Run(() => Play(b, "bob", false)));

            Until(a, "button " + Room + "btn_command_result");
            shown["alice result"] = Show(a, "tap " + Room + "btn_command_result\nwait 3\n");
            if (mode == "friend")
            {
                shown["alice record"] = Show(a, "tap " + Room + "dialog_room_result/All/btn_progress\nwait 3\n");
                return;
            }
            shown["alice liked"] = Show(a, "tap " + Room + "dialog_room_result/All/root_resultObject/prefab_resultObject(Clone)/btn_good\nwait 3\n");
            a.Send("tap " + Room + "dialog_room_result/All/root_resultObject/prefab_resultObject(Clone)/btn_block\nwait 2\n"
                + "tap " + Room + "dialog_room_result/dialog_block/All/btn_block\nwait 2\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 3\n");
            shown["alice blocked"] = Show(a, "");
            shown["alice lobby"] = Show(a, "tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\ntap " + Room + "dialog_room_result/All/btn_progress\nwait 10\n");
            shown["alice ranking"] = Show(a, "tap LobbyController/roomlistController/root/btn_room_back\nwait 5\ntap TitleController/btn_ranking\nwait 5\n");
            Until(b, "button " + Room + "btn_command_result");
            shown["bob result"] = Show(b, "tap " + Room + "btn_command_result\nwait 3\n");
            shown["bob recent"] = Show(b, "tap " + Room + "dialog_room_result/All/btn_progress\nwait 10\n"
                + "tap LobbyController/roomlistController/root/btn_room_back\nwait 5\ntap TitleController/btn_friend\nwait 5\ntap FriendController/btn_search\nwait 2\n");
            shown["bob record"] = Show(b, "tap FriendController/dialog_searchFriend/All/btn_close\nwait 1\ntap FriendController/btn_back\nwait 5\n"
                + "tap TitleController/btn_record\nwait 5\n");
            alice = a.Output;
            bob = b.Output;
        }
    }

    /// <summary>Runs the script, then prints the screen; returns what the show printed.</summary>
    internal static string Show(LivePlayer p, string script)
    {
        p.Send(script + "show\n");
        return PlayerProcess.After(p.WaitFor("> show"), "show");
    }

    /// <summary>Shows the screen until it holds the text.</summary>
    internal static string Until(LivePlayer p, string text)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (string s = ""; ; s = Show(p, "wait 1\n"))
        {
            if (s.Contains(text)) return s;
            Assert.True(clock.Elapsed.TotalSeconds < 120, "never shown: " + text);
        }
    }

    readonly HashSet<string> ended = new HashSet<string>();

    /// <summary>Answers what the screen asks until the game has ended: targets at night (the host
    /// also for its debug players), the vote in the evening, and the day's talk. A player whose
    /// game has ended keeps running until the other's has too.</summary>
    void Play(LivePlayer p, string name, bool host)
    {
        string asked = null, talkedOn = null;
        int pick = 0;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            Assert.True(clock.Elapsed.TotalSeconds < 600, name + " never saw the game end");
            string s = Show(p, "wait 1\n");
            string state = Regex.Match(s, "csg=(\\w+)").Groups[1].Value;
            if (state == "END")
            {
                lock (ended)
                {
                    ended.Add(name);
                    if (ended.Count == 2) return;
                }
                continue;
            }
            if (s.Contains("button " + Room + "dialog_room_targetplayer_select/All/btn_decide"))
            {
                p.Send("tap " + Room + "dialog_room_targetplayer_select/All/btn_decide\nwait 1\n");
                continue;
            }
            string day = Regex.Matches(s, "viewtext: (\\d+日目)").Select(m => m.Groups[1].Value).LastOrDefault();
            if (state == "DAY" && talkedOn != day && s.Contains("button " + Room + "count_time_org/btn_shortcut"))
            {
                if (host ? Talk(p, s) : BobsDay(p)) talkedOn = day;
                continue;
            }
            string ask = Regex.Match(s, host ? "dialog_system/All/dialog_text: \\[DEV\\].*|board_warning_system/label: .*選んでください" : "board_warning_system/label: .*選んでください").Value;
            if (ask.Length == 0) continue;
            if (state == "EVENING")
            {
                p.Send("tap " + Member + "#4\nwait 1\n");
                continue;
            }
            if (ask != asked) pick = 0;
            asked = ask;
            p.Send("tap " + Member + Members[pick++ % Members.Length] + "\nwait 1\n");
        }
    }

    /// <summary>Alice talks once Bob has asked for more time, and asks for the day to end.</summary>
    bool Talk(LivePlayer p, string s)
    {
        if (!s.Contains("時間が120秒延長されました")) return false;
        p.Send("tap " + Room + "btn_change_comment\nwait 1\ntype アリスです\nwait 2\ntap " + Room + "count_time_org/btn_shortcut\nwait 2\n");
        return true;
    }

    /// <summary>Bob's first day: a bubble style, a comment, a stamp and a claim, his log filtered
    /// to himself, the stamp history, and more time.</summary>
    bool BobsDay(LivePlayer p)
    {
        if (shown.ContainsKey("bob talk")) return true;
        shown["bob talk"] = Show(p, "tap " + Room + "btn_openFukidashi\nwait 1\ntap " + Room + "fukidashiController/selectRoot/prefabFukidashi(Clone)#2\nwait 1\n"
            + "tap " + Room + "btn_change_comment\nwait 1\ntype ベルです\nwait 2\n"
            + "tap " + Room + "btn_openStamp\nwait 1\ntap " + Room + "stampController/selectRoot/prefabStamp(Clone)\nwait 2\n"
            + "tap " + Room + "btn_openCO\nwait 1\ntap " + Room + "coController/selectRoot/prefabCO(Clone)\nwait 3\n");
        string filtering = Show(p, "tap " + Room + "btn_filter_comment\nwait 1\n");
        shown["bob filtered"] = Show(p, "tap " + MemberNamed(filtering, "ベル") + "\nwait 3\n");
        shown["bob history"] = Show(p, "tap " + Room + "btn_filter_comment_cancel\nwait 3\ntap " + Room + "btn_openStamp\nwait 1\n"
            + "tap " + Room + "stampController/groupRoot/prefabGroup(Clone)#2\nwait 1\n");
        p.Send("tap " + Room + "stampController/btn_close\nwait 1\ntap " + Room + "count_time_org/btn_extent\nwait 2\n");
        return false;
    }

    /// <summary>The member button of the player with that name: buttons and names come in the same order.</summary>
    static string MemberNamed(string show, string name)
    {
        int index = Regex.Matches(show, "ofs_members/prefab_memberObject\\(Clone\\)/viewname: (.*)").Select(m => m.Groups[1].Value.Trim()).ToList().IndexOf(name);
        Assert.True(index >= 0, "no member " + name + " in " + show);
        return Member + (index == 0 ? "" : "#" + (index + 1));
    }

    public void Dispose()
    {
        server.Stop();
    }
}

public class OnlineGameTests : IClassFixture<OnlineGame>
{
    readonly OnlineGame game;

    public OnlineGameTests(OnlineGame game)
    {
        this.game = game;
    }

    /// <summary>The players the result screen marks as winners.</summary>
    static string[] Winners(string result)
    {
        return Regex.Matches(result, "orn_result_bar_win\\n(?:(?!.*orn_result_bar).*\\n)*?.*playerName: (.*)").Select(m => m.Groups[1].Value.Trim()).ToArray();
    }

    static string Log(string output)
    {
        return string.Join("\n", Regex.Matches(output, "viewtext: (.*)").Select(m => m.Groups[1].Value).Distinct());
    }

    // The room fills with the debug players and starts; both players get a role card and
    // see the same roles announced and the prologue.
    [Fact]
    public void TheFullRoomStartsDealsRolesAndPlaysThePrologue()
    {
        foreach (string output in new[] { game.alice, game.bob })
        {
            Assert.Contains("USER_GAMESTART=>200", output);
            Assert.Matches("sprite RoomController/roleCard/label_role: txt_yk_(shimin|jinro|uranaishi)", output);
            Assert.Contains("～～～～ ゲーム開始 ～～～～ / 市民:2名 / 人狼:1名 / 占い師:1名", Log(output));
            Assert.Contains("では、また明日", Log(output));
        }
    }

    // Bob's comment in his chosen bubble, his stamp and his claim reach Alice's log; his
    // stamp history keeps the stamp.
    [Fact]
    public void CommentsStampsAndClaimsReachTheOtherPlayer()
    {
        string talk = game.shown["bob talk"];
        Assert.Contains("sprite RoomController/btn_openFukidashi/mark: txt_hukidashi_toge", talk);
        foreach (string line in new[] { "ベルです", "よろしく", "占い師CO", "ベルが占い師だと正体を明かしました" })
        {
            Assert.Contains(line, Log(talk));
            Assert.Contains(line, Log(game.alice));
        }
        Assert.Contains("label RoomController/stampController/selectRoot/prefabStamp(Clone)/text: よろしく", game.shown["bob history"]);
        Assert.DoesNotContain("prefabStamp(Clone)/text: おはよう", game.shown["bob history"]);
    }

    // The night attack, Bob's and Alice's votes executing the player they chose, and the
    // side that won, the same on both screens.
    [Fact]
    public void VotesExecuteAndNightAbilitiesResolve()
    {
        foreach (string output in new[] { game.alice, game.bob })
        {
            Assert.Contains("～～ 1日目 【襲撃】 ～～ / 村長が襲撃されました", Log(output));
            Assert.Contains("カイは処刑されました /  / カイ 2票", Log(output));
        }
        Assert.NotEmpty(Winners(game.shown["alice result"]));
        Assert.Equal(Winners(game.shown["alice result"]), Winners(game.shown["bob result"]));
    }

    // Bob's extension and Alice's shortcut, each carried by the majority; Bob's log
    // filtered to himself leaves the other players' lines out.
    [Fact]
    public void TimeIsExtendedAndShortenedAndTheLogFiltered()
    {
        Assert.Contains("時間が120秒延長されました", Log(game.alice));
        Assert.Contains("時短成立！", Log(game.bob));
        string filtered = game.shown["bob filtered"];
        Assert.Contains("フィルターモード（ベルを選択中）", filtered);
        Assert.Contains("ベルです", Log(filtered));
        Assert.DoesNotContain("僕は人狼じゃない！", Log(filtered));
    }

    // The result lists every player with points; Alice likes and
    // blocks Bob and goes back to the lobby; Bob's record and Alice's ranking at the title hold the
    // game the server recorded.
    [Fact]
    public void TheResultIsShownLikedBlockedAndRecorded()
    {
        Assert.Contains("prefab_resultObject(Clone)/userNameLabel: Bob", game.shown["alice result"]);
        Assert.Contains("USER_GOOD=>200", game.alice);
        Assert.Contains("btn_good/baseSprite: btn_iinesumi", game.shown["alice liked"]);
        Assert.Contains("label ForwardDialog/dialog/dialog_text: ブロックしました", game.shown["alice blocked"]);
        Assert.Contains("label LobbyController/roomlistController/root/text_life:", game.shown["alice lobby"]);
        Assert.Contains("ROOM_RESULT=>200", game.alice);

        Match bob = Regex.Match(game.shown["bob result"], "(orn_result_bar\\w*)\\n(?:(?!.*orn_result_bar).*\\n)*?.*playerName: ベル\\n.*scoreValue: (\\d+)pt");
        Assert.True(bob.Success, game.shown["bob result"]);
        string count = bob.Groups[1].Value == "orn_result_bar_win" ? "1勝0敗" : "0勝1敗";
        Assert.Contains("label RecordController/ownRecordCount: " + count, game.shown["bob record"]);
        Assert.Contains("label RecordController/ownRecordPointWorld: " + bob.Groups[2].Value + "pt", game.shown["bob record"]);
        // Alice's ranking lists each of them who scored, with the points of the result.
        foreach (Match row in Regex.Matches(game.shown["alice result"], "scoreValue: (\\d+)pt\\n.*userNameLabel: (Alice|Bob)"))
            if (row.Groups[1].Value != "0")
                Assert.Matches("label_name: " + row.Groups[2].Value + "\\n(?:.*\\n)*?.*label_pointNum: " + row.Groups[1].Value + "\\n", game.shown["alice ranking"]);
    }
    // Recent opponents: after the game Bob's friend search lists Alice, whom he
    // played against.
    [Fact]
    public void TheOpponentsOfTheGameAreListedAsRecent()
    {
        Assert.Contains("dialog_searchFriend/All/recentView/root/ofs_scroll/prefab_object(Clone)/viewname: Alice", game.shown["bob recent"]);
    }
}

public class FriendGame : OnlineGame
{
    public FriendGame() : base("friend")
    {
    }
}

public class FriendGameTests : IClassFixture<FriendGame>
{
    readonly FriendGame game;

    public FriendGameTests(FriendGame game)
    {
        this.game = game;
    }

    // The friend game's record: the host's record screen lists each player with the game
    // added, a win or a loss as the result screen marked it, and the points it gave.
    [Fact]
    public void TheRecordScreenCountsTheGame()
    {
        MatchCollection rows = Regex.Matches(game.shown["alice result"], "(orn_result_bar\\w*)\\n(?:(?!.*orn_result_bar).*\\n)*?.*scoreValue: (\\d+)pt\\n(?:(?!.*orn_result_bar).*\\n)*?.*userNameLabel: (Alice|Bob)\\n");
        Assert.Equal(2, rows.Count);
        foreach (Match row in rows)
        {
            string count = row.Groups[1].Value == "orn_result_bar_win" ? "1勝0敗" : "0勝1敗";
            Assert.Matches("userName: " + row.Groups[3].Value + "\\n.*totalCount: " + count + "\\n(?:(?!.*userName:).*\\n)*?.*totalScoreNetwork: " + row.Groups[2].Value + "pt\\n", game.shown["alice record"]);
        }
    }
}

public class OnlineStartTests
{
    const string Room = "RoomController/";

    // Below the rule's count: three players join Alice's six-seat room, and her start
    // button appears at 4/6; it asks first, いいえ keeps the room matching and はい deals the
    // roles to all four.
    [Fact]
    public void TheHostStartsBelowTheRuleCountAfterAsking()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        using (var alice = new LivePlayer(server.url))
        using (var bob = new LivePlayer(server.url))
        using (var carol = new LivePlayer(server.url))
        using (var dave = new LivePlayer(server.url))
        {
            var joiners = new[] { (bob, "Bob"), (carol, "Carol"), (dave, "Dave") };
            alice.Send(MenuScripts.NewAccount("Alice") + OnlineLobbyTests.ToLobby("world") + "tap LobbyController/roomlistController/root/btn_room_create\nwait 5\n"
                + OnlineLobbyTests.HostPreset(3));
            foreach (var (p, name) in joiners) p.Send(MenuScripts.NewAccount(name));
            alice.WaitFor("OnCreatedRoom");
            foreach (var (p, name) in joiners) alice.While(() => { p.Send(OnlineLobbyTests.ToLobby("world") + OnlineLobbyTests.JoinRoom); return p.WaitFor("ROOM_JOIN=>200"); });

            Assert.Contains("button " + Room + "btn_play_start", OnlineGame.Until(alice, "参加 4/6"));
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 設定した人数がそろっていませんが、 / 開始しますか？", OnlineGame.Show(alice, "tap " + Room + "btn_play_start\nwait 2\n"));
            string kept = OnlineGame.Show(alice, "tap ForwardDialog/btn_Two/btn_Two_Negative\nwait 3\n");
            Assert.Contains("csg=MATCHING", kept);
            Assert.Contains("button " + Room + "btn_play_start", kept);
            alice.Send("tap " + Room + "btn_play_start\nwait 2\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 10\n");
            // All four run at once until each shows its role card.
            string[] dealt = Task.WhenAll(new[] { alice, bob, carol, dave }.Select(p => Task.Run(() => OnlineGame.Until(p, "sprite " + Room + "roleCard/label_role: txt_yk_") + p.Output))).Result;
            Assert.All(dealt, output => Assert.Contains("USER_GAMESTART=>200", output));
        }
        server.Stop();
    }
}


public class RoomMenuTests
{
    const string Room = "RoomController/";
    const string Menu = "tap " + Room + "btn_menu\nwait 1\ntap " + Room + "dialog_room_menu/All/";

    // In her room Alice reads the rules, turns both volumes down and vibration off, looks a
    // word up in the glossary, and leaves, which deletes the room she made.
    [Fact]
    public void TheRoomMenuShowsRulesSettingsAndGlossaryAndLeaves()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        const string Config = Room + "dialog_room_config/All/unitsViewRoot/";
        string output = PlayerProcess.Run(server.url, PlayerProcess.NewDataFolder(), OnlineLobbyTests.Host("Alice")
            + "tap " + Room + "btn_rule\nwait 2\nshow\ntap " + Room + "dialog_room_rule/All/btn_close\nwait 1\n"
            + Menu + "btn_config\nwait 2\ntap " + Config + "prefab_NumButton(Clone)/btn_negative\ntap " + Config + "prefab_NumButton(Clone)/btn_negative#2\n"
            + "tap " + Config + "prefab_TwoButton(Clone)/btn_change_negative\nwait 1\nshow\ntap " + Room + "dialog_room_config/All/btn_close\nwait 1\n"
            + Menu + "btn_glossary\nwait 2\nshow\ntap " + Room + "dialog_room_glossary/All/btn_close\nwait 1\n"
            + Menu + "btn_leaveRoom\nwait 2\nshow\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 5\nshow\n");
        server.Stop();
        string rules = MenuScripts.ShownAfter(output, "tap " + Room + "btn_rule");
        Assert.Contains("dialog_room_rule/All/ruleView/label_title: 昼の時間", rules);
        Assert.Contains("dialog_room_rule/All/label_groupCount: 市民陣営 6人 / 狼陣営 3人 / その他 0人", rules);
        string config = MenuScripts.ShownAfter(output, "tap " + Config + "prefab_TwoButton(Clone)/btn_change_negative");
        Assert.Equal(2, Regex.Matches(config, "prefab_NumButton\\(Clone\\)/label_value: 4\\n").Count);
        Assert.Contains("button " + Config + "prefab_TwoButton(Clone)/btn_change_positive", config);
        Assert.DoesNotContain("button " + Config + "prefab_TwoButton(Clone)/btn_change_negative", config);
        Assert.Contains("dialog_room_glossary/All/label_desc: 人に化けて夜に人を襲う者。", MenuScripts.ShownAfter(output, "tap " + Room + "dialog_room_menu/All/btn_glossary"));
        Assert.Contains("label ForwardDialog/dialog/dialog_text: 屋敷を削除しますか？", MenuScripts.ShownAfter(output, "tap " + Room + "dialog_room_menu/All/btn_leaveRoom"));
        Assert.Contains("ROOM_JOIN_CANCEL=>200", output);
        Assert.Contains("LobbyController/roomlistController/root/text_life:", PlayerProcess.After(output, "show"));
    }

    // Alice closes her room with Bob in it: she goes back to the title, and Bob is told, may
    // block her from the notice, and returns to the lobby.
    [Fact]
    public void TheHostClosesTheRoomAndTheOtherPlayerIsSentBack()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        using (var alice = new LivePlayer(server.url))
        using (var bob = new LivePlayer(server.url))
        {
            alice.Send(OnlineLobbyTests.Host("Alice"));
            alice.WaitFor("OnCreatedRoom");
            bob.Send(MenuScripts.NewAccount("Bob") + OnlineLobbyTests.ToLobby("world") + OnlineLobbyTests.JoinRoom);
            alice.While(() => bob.WaitFor("ROOM_JOIN=>200"));
            alice.Send("wait 5\n" + Menu + "btn_deleteRoom\nwait 2\ntap " + Room + "dialog_roomClose/All/btn_delete\nwait 5\n");
            Assert.Contains("&close=1", bob.While(() => alice.WaitFor("ROOM_EXIT=>200")));
            bob.While(() => OnlineGame.Until(alice, "label TitleController/label_userName: Alice"));

            bob.Send("wait 5\nshow\ntap " + Room + "dialog_roomClosed/All/btn_block\nwait 2\ntap " + Room + "dialog_block/All/btn_block\nwait 2\n"
                + "tap ForwardDialog/btn_Two/btn_Two_Positive\nwait 3\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 2\n"
                + "tap " + Room + "dialog_roomClosed/All/btn_close\nwait 10\nshow\n");
            string notice = bob.WaitFor("dialog_roomClosed/All/label_username");
            Assert.Contains("dialog_roomClosed/All/label_username: Alice", notice);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: ブロックしました", bob.WaitFor("ブロックしました"));
            Assert.Contains("FRIEND_BLOCK=>200", bob.Output);
            bob.WaitFor("LobbyController/roomlistController/root/text_life:");
        }
        server.Stop();
    }
}
