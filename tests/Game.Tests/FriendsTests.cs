using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

public class FriendsTests
{
    const string Dialog = "FriendController/dialog_friend/All/";
    const string Row = "FriendController/friendView/root/ofs_scroll/prefab_object(Clone)";
    const string ToFriends = "tap TitleController/btn_friend\nwait 5\n";

    static string Search(string code)
    {
        return "tap FriendController/btn_search\nwait 2\ntap FriendController/dialog_searchFriend/All/btn_input_code\n"
            + "type " + code + "\ntap FriendController/dialog_searchFriend/All/btn_search_code\nwait 2\nshow\n";
    }

    static string Value(string output, string pattern)
    {
        Match m = Regex.Match(output, pattern);
        Assert.True(m.Success, "not found: " + pattern);
        return m.Groups[1].Value;
    }

    /// <summary>The texts of the message dialog, in the order the shows printed them.</summary>
    static List<string> Messages(string output)
    {
        var texts = new List<string>();
        foreach (Match m in Regex.Matches(output, @"^label ForwardDialog/dialog/dialog_text: (.*?)\s*$", RegexOptions.Multiline))
            if (texts.Count == 0 || texts[texts.Count - 1] != m.Groups[1].Value) texts.Add(m.Groups[1].Value);
        return texts;
    }

    static void InOrder(List<string> texts, params string[] expected)
    {
        int at = 0;
        foreach (string text in texts)
            if (at < expected.Length && text == expected[at]) at++;
        Assert.True(at == expected.Length, "missing \"" + (at < expected.Length ? expected[at] : "") + "\" in " + string.Join(" | ", texts));
    }

    const string ShowOk = "show\n" + MenuScripts.Ok;

    // With two accounts on one server: a short code and an unknown code are refused; Ben
    // finds Ann by her code, applies, withdraws and applies again; Ann gets the request on opening
    // the screen and accepts; then she blocks Ben, finds him on the block tab, and unblocks him.
    [Fact]
    public void FriendsAreFoundAppliedAcceptedBlockedAndUnblocked()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string ann = PlayerProcess.NewDataFolder(), ben = PlayerProcess.NewDataFolder();
        try
        {
            string annCode = Value(PlayerProcess.Run(server.url, ann, MenuScripts.NewAccount("Ann")), "\"friend_id\":\"(\\d+)\"");

            string output = PlayerProcess.Run(server.url, ben, MenuScripts.NewAccount("Ben") + ToFriends
                + Search("12345") + MenuScripts.Ok + Search("000000000") + MenuScripts.Ok + Search(annCode)
                + "tap " + Dialog + "btn_execA\nwait 2\n" + ShowOk + "tap " + Row + "\nwait 2\nshow\n"
                + "tap " + Dialog + "btn_execA\nwait 2\n" + ShowOk
                + "tap FriendController/btn_search\nwait 2\ntap FriendController/dialog_searchFriend/All/btn_search_code\nwait 2\n"
                + "tap " + Dialog + "btn_execA\nwait 2\n" + ShowOk);
            Assert.Contains("FRIEND_SEARCH=>401", output);
            string found = MenuScripts.ShownAfter(output, "type " + annCode);
            Assert.Contains("label " + Dialog + "label_main: 以下のプレイヤーが見つかりました", found);
            Assert.Contains("label " + Dialog + "label_name: Ann", found);
            Assert.Contains("label " + Dialog + "label_main: 以下のプレイヤーの承認待ちです", MenuScripts.ShownAfter(output, "tap " + Row));
            InOrder(Messages(output), "フレンドコードが短すぎます", "対象のユーザーが存在しませんでした",
                "フレンド申請しました", "フレンド申請を取り消しました", "フレンド申請しました");

            output = PlayerProcess.Run(server.url, ann, PlayerProcess.ToTitle + ToFriends + "show\n"
                + "tap " + Dialog + "btn_execA\nwait 2\n" + ShowOk + "show\n"
                + "tap " + Row + "\nwait 2\ntap " + Dialog + "btn_execB\nwait 2\ntap FriendController/dialog_block/All/btn_block\nwait 2\n"
                + MenuScripts.Yes + ShowOk + "show\ntap FriendController/tab_block\nwait 2\nshow\n"
                + "tap " + Row + "\nwait 2\ntap " + Dialog + "btn_execB\nwait 2\n"
                + MenuScripts.Yes + ShowOk + "tap FriendController/tab_friend\nwait 2\nshow\n");
            string request = MenuScripts.ShownAfter(output, "tap TitleController/btn_friend");
            Assert.Contains("label " + Dialog + "label_main: 以下のプレイヤーから / 友達申請が届いています", request);
            Assert.Contains("label " + Dialog + "label_name: Ben", request);
            InOrder(Messages(output), "フレンド申請を承認しました", "ブロックしました / 解除はブロックリストから行えます", "ブロックを解除しました");
            Assert.Contains("label FriendController/label_noDatas: 友達がいません", output);
            Assert.Contains("label " + Row + "/viewname: Ben", MenuScripts.ShownAfter(output, "tap FriendController/tab_block"));
            Assert.Contains("label " + Row + "/viewname: Ben", PlayerProcess.After(output, "tap FriendController/tab_friend"));
        }
        finally
        {
            MenuScripts.Clean(server, ann, ben);
        }
    }
}

/// <summary>
/// Ann and Ben are friends, Cat is not; then one world game is recorded by the server from the
/// result the room's owner posts at the end (room/result, in the client's form). No player path
/// plays an online game to its end yet, so the fixture posts it through the server's endpoint.
/// </summary>
public sealed class RecordedGame : IDisposable
{
    public readonly GameServer.Server server = GameServer.Server.Start(0);
    public readonly string ann = PlayerProcess.NewDataFolder(), ben = PlayerProcess.NewDataFolder(), cat = PlayerProcess.NewDataFolder();

    public RecordedGame()
    {
        string annOut = PlayerProcess.Run(server.url, ann, MenuScripts.NewAccount("Ann"));
        string benOut = PlayerProcess.Run(server.url, ben, MenuScripts.NewAccount("Ben") + "tap TitleController/btn_friend\nwait 5\n"
            + "tap FriendController/btn_search\nwait 2\ntap FriendController/dialog_searchFriend/All/btn_input_code\n"
            + "type " + Regex.Match(annOut, "\"friend_id\":\"(\\d+)\"").Groups[1].Value + "\n"
            + "tap FriendController/dialog_searchFriend/All/btn_search_code\nwait 2\ntap FriendController/dialog_friend/All/btn_execA\nwait 2\n");
        string catOut = PlayerProcess.Run(server.url, cat, MenuScripts.NewAccount("Cat"));
        PlayerProcess.Run(server.url, ann, PlayerProcess.ToTitle + "tap TitleController/btn_friend\nwait 5\ntap FriendController/dialog_friend/All/btn_execA\nwait 2\n");

        string a = UserId(annOut), b = UserId(benOut), c = UserId(catOut);
        // Per player: user, group, role, avatar, death (0 alive, 12 executed, 31 raided), result (1 win, 2 lose), bonuses, points.
        var form = new Dictionary<string, string>
        {
            ["userid"] = a, ["tc"] = "0", ["gametype"] = "1", ["roomid"] = "0", ["ownerid"] = a, ["joinnum"] = "3", ["wingrp"] = "1",
            ["awids"] = "", ["turnday"] = "3", ["playtime"] = "600",
            ["data"] = a + ",1,1,1001,0,1,10,5,3,18,0." + b + ",2,2,1002,12,2,0,0,0,0,0." + c + ",1,3,1003,31,1,10,5,0,30,0."
        };
        using (var http = new HttpClient())
        {
            string reply = http.PostAsync(server.url + "/index.php/room/result", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"status\":200", reply);
        }
    }

    static string UserId(string output)
    {
        return Regex.Match(output, "\"user_id\":(\\d+)").Groups[1].Value;
    }

    public void Dispose()
    {
        MenuScripts.Clean(server, ann, ben, cat);
    }
}

public class RecordsAndRankingsTests : IClassFixture<RecordedGame>
{
    readonly RecordedGame game;

    public RecordsAndRankingsTests(RecordedGame game)
    {
        this.game = game;
    }

    // Ann's own record shows the recorded win and its points, and the friends' side shows
    // her friend Ben's loss; Cat, who is no friend, is not there.
    [Fact]
    public void RecordsShowTheRecordedGameForSelfAndFriends()
    {
        string output = PlayerProcess.Run(game.server.url, game.ann, PlayerProcess.ToTitle
            + "tap TitleController/btn_record\nwait 5\nshow\ntap RecordController/btn_change\nwait 2\nshow\n");
        string own = MenuScripts.ShownAfter(output, "tap TitleController/btn_record");
        Assert.Contains("label RecordController/ownRecordCount: 1勝0敗", own);
        Assert.Contains("label RecordController/ownRecordPointWorld: 18pt", own);
        string friends = PlayerProcess.After(output, "tap RecordController/btn_change");
        Assert.Contains("label RecordController/btn_change/labelText: 戦績", friends);
        Assert.Contains("prefab_friendRecordObject(Clone)/userName: Ben", friends);
        Assert.Contains("prefab_friendRecordObject(Clone)/totalWinCount: 0勝1敗", friends);
        Assert.DoesNotContain("prefab_friendRecordObject(Clone)/userName: Cat", friends);
    }

    // This month's ranking of everyone puts Cat above Ann with the recorded points; the
    // friends' ranking holds only Ann and Ben; the total has the same figures, last month none;
    // a row opens that user's record.
    [Fact]
    public void RankingsComeFromTheRecordedGame()
    {
        using (var player = new PlayerSession(game.server.url, game.ann))
        {
            string month = player.Do(PlayerProcess.ToTitle + "tap TitleController/btn_ranking\nwait 5\nshow\n");
            Assert.Contains("label RankingController/label_ranking_title: フリールール " + DateTime.Now.Month + "月", month);
            var all = Rows(month);
            Assert.Contains(all, r => r.name == "Ann" && r.points == 18);
            Assert.Contains(all, r => r.name == "Cat" && r.points == 30 && r.rank < all.Find(x => x.name == "Ann").rank);

            Assert.Equal(new[] { ("Ann", 1, 18), ("Ben", 2, 0) }, Rows(player.Do("tap RankingController/tab_friend\nwait 3\nshow\n")));
            string total = player.Do("tap RankingController/btn_term_total\nwait 3\nshow\n");
            Assert.Contains("label RankingController/label_ranking_title: フリールール 通算", total);
            Assert.Equal(new[] { ("Ann", 1, 18), ("Ben", 2, 0) }, Rows(total));

            // Rows are listed in the order of the scene, which the list's reuse of rows decides.
            int ben = Regex.Matches(total, @"/label_name: (\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList().IndexOf("Ben");
            string detail = player.Do("tap RankingController/rankingView/root/ofs_scroll/prefab_object(Clone)" + (ben > 0 ? "#" + (ben + 1) : "") + "\nwait 3\nshow\n");
            Assert.Contains("USER_RECORD_OTHER=>200", detail);
            Assert.Contains("label RankingController/dialog_ranking_detail/All/ownUserName: Ben", detail);
            Assert.Contains("label RankingController/label_message: ランキングデータは集計中 / もしくは存在していません",
                player.Do("tap RankingController/dialog_ranking_detail/All/btn_close\nwait 2\ntap RankingController/btn_term_month_prev\nwait 3\nshow\n"));
        }
    }

    static List<(string name, int rank, int points)> Rows(string shown)
    {
        var rows = new List<(string name, int rank, int points)>();
        foreach (Match m in Regex.Matches(shown, @"/label_name: (\w+)\s*\n(?:.*\n)*?.*/label_rankNum: (\d+)\s*\n(?:.*\n)*?.*/label_pointNum: (\d+)"))
            rows.Add((m.Groups[1].Value, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)));
        return rows.OrderBy(r => r.rank).ToList();
    }
}
