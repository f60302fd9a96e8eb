/*
 * Drives the local pass-and-play mode through a scripted player process against an in-process test
 * server, then checks what the screens printed. Each test builds a command script of taps, typed
 * text, waits and shows, and runs it either in one PlayerProcess.Run or step by step through a
 * LivePlayer. ToPlayers feeds ToRoom, so a test can start from the player list or from a created
 * five-player room. WithServer gives each test its own server and data folder. Saved data
 * (players, roles and rules, an interrupted game) is checked by running the player again over the
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The local (pass-and-play) mode through the player, one device passed from hand to hand.</summary>
public class LocalGameTests
{
    const string Users = "LobbyController/localUserController/root/";
    /// <summary>
    /// A "#n" suffix on a tap picks the n-th object at that path and no suffix picks the first, the
    /// same form MemberNamed in the online tests builds.
    /// </summary>
    const string Row = Users + "listView/root/ofs_scroll/prefab_object(Clone)/";
    const string Roles = "LobbyController/roleController/root/";
    const string RoleRow = Roles + "roleView/root/ofs_scroll/prefab_object(Clone)/";
    const string Rules = "LobbyController/ruleController/root/";
    const string Target = "RoomController/dialog_room_targetplayer_select/All/btn_decide";
    const string Detail = "RoomController/dialog_charaDetail/All/btn_close";
    const string Navi = "RoomController/gmNarration/all/btn_progress";
    const string Member = "RoomController/ofs_members/prefab_memberObject(Clone)";
    /// <summary>
    /// This role text appears only on the wolf's role screen, so matching it tells which player
    /// holds the wolf.
    /// </summary>
    const string Wolf = "夜に仲間と相談して一人を襲撃します。";

    // From the first start to the local lobby's player list, with players added.
    static string ToPlayers(int add)
    {
        // The customer-code dialog and its message are closed first; each add taps the add-user
        // button once, so ToPlayers(5) adds five rows.
        return PlayerProcess.CreateAccount("Host") + "tap TitleController/dialog_confirmCode/All/btn_close\nwait 2\n"
            + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 5\ntap TitleController/btn_start\nwait 2\n"
            + "tap TitleController/btn_game_local\nwait 10\n" + string.Concat(Enumerable.Repeat("tap " + Users + "btn_addUser\n", add));
    }

    // Five players; the saved roles cut to a wolf, a seer and three villagers; the room is made.
    static string ToRoom()
    {
        // Three taps on the third role row's reduce button cut the saved roles to one wolf, one
        // seer and three villagers; the save dialog's first button keeps the rule, and the long
        // wait covers the room loading.
        return ToPlayers(5) + "tap " + Users + "btn_next\nwait 3\n" + string.Concat(Enumerable.Repeat("tap " + RoleRow + "btn_reduce#3\n", 3))
            + "tap " + Roles + "btn_role_next\nwait 3\ntap " + Rules + "btn_rule_next\nwait 2\n"
            + "tap LobbyController/dialogRoomDetail/All/btn_create\nwait 2\ntap LobbyController/dialogSaveMyRule/All/btn_execA\nwait 20\n";
    }

    /// <summary>
    /// Start(0) takes a free port; the folder delete ignores IOException so a failed cleanup cannot
    /// fail the test.
    /// </summary>
    static void WithServer(Action<string, string> test)
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try { test(server.url, data); }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    // The screens the script's shows printed, in order.
    static string[] Shows(string output)
    {
        // The player echoes each command after "> ", so splitting on "\n> show" and cutting each
        // piece at the next echoed command leaves one printout per show; Skip(1) drops the text
        // before the first show. For example "x\n> show\nA\n> tap y" yields "\nA".
        return output.Split("\n> show").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
    }

    // Typed names, an icon, select and unselect, delete; 3 and 21 selected are refused, also
    // after one more is added; the camera, which the device lacks, is refused.
    [Fact]
    public void LocalPlayersAreSetUpAndKept()
    {
        WithServer((url, data) =>
        {
            // Three players are below the minimum of four, so shows[0] catches the refusal before
            // OK closes it.
            var script = new StringBuilder(ToPlayers(3) + "tap " + Users + "btn_next\nwait 1\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n");
            // Eighteen more rows make 21, which next refuses as over 20 in shows[1].
            script.Append(string.Concat(Enumerable.Repeat("tap " + Users + "btn_addUser\n", 18)));
            script.Append("tap " + Row + "btn_self#21\ntap " + Users + "btn_next\nwait 1\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n");
            // A 22nd row is added and next tried again; shows[2] must still count 21 selected.
            script.Append("tap " + Users + "btn_addUser\ntap " + Users + "btn_next\nwait 1\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n");
            script.Append("tap " + Row + "btn_change_name\ntype Alice\ntap " + Row + "btn_change_icon\nwait 1\n");
            // The camera option is refused (shows[3]); after OK, shows[4] must carry no error
            // dialog.
            script.Append("tap " + Users + "dialog_confirmIconSelect/All/btn_selectCamera\nwait 1\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 1\nshow\n");
            script.Append("tap " + Row + "btn_change_icon\nwait 1\n");
            script.Append("tap " + Users + "dialog_confirmIconSelect/All/btn_selectLibrary\nwait 1\ntap " + Users + "btn_deleteUser\n");
            // Rows 2 to 17 and row 22 are marked, sixteen plus one, matching the seventeen the
            // delete confirmation removes, which leaves Alice and 参加者18-21.
            for (int i = 2; i <= 17; i++) script.Append("tap " + Row + "btn_self#" + i + "\n");
            script.Append("tap " + Row + "btn_self#22\n");
            script.Append("tap " + Users + "btn_delete_ok\nwait 1\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 1\n");
            // Unselecting Alice leaves four selected in shows[5]; back and its confirmation return
            // to the title, and reopening the lobby in shows[6] reads the list back.
            script.Append("tap " + Row + "btn_self\nwait 1\nshow\ntap " + Users + "btn_back\nwait 1\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 5\n");
            script.Append("tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_local\nwait 10\nshow\n");
            string[] shows = Shows(PlayerProcess.Run(url, data, script.ToString()));

            Assert.Contains("dialog_text: 4人以上のプレイヤーを / 選択してください", shows[0]);
            Assert.Contains("dialog_text: 人数が多すぎます / 20人以下にしてください", shows[1]);
            Assert.Contains("userCount: 21人選択", shows[1]);
            Assert.Contains("dialog_text: 人数が多すぎます / 20人以下にしてください", shows[2]);
            Assert.Contains("userCount: 21人選択", shows[2]);
            Assert.Contains("dialog_text: 起動できるカメラがありません", shows[3]);
            Assert.DoesNotContain("ErrorDialog/dialog/dialog_text", shows[4]);
            // Seventeen deleted, Alice unselected: 参加者18-21 stay selected.
            Assert.Contains("userCount: 4人選択", shows[5]);
            string names = string.Join(",", Regex.Matches(shows[6], "labelPlayerName: (.+)").Select(m => m.Groups[1].Value));
            Assert.Equal("Alice,参加者18,参加者19,参加者20,参加者21", names);
            Assert.Contains("userCount: 4人選択", shows[6]);
            // Exactly one such file anywhere under the data folder holds the kept list.
            Assert.Single(Directory.GetFiles(data, "*locic_1.bin", SearchOption.AllDirectories));
        });
    }

    // A preset, role information, adding and removing roles, a rule setting; the rule saved
    // when the room is made is the one the next game starts from.
    [Fact]
    public void RolesAndRulesAreEditedSavedAndReused()
    {
        WithServer((url, data) =>
        {
            // Six repetitions of a charastatus capture, each lazily skipping the lines before the
            // next; .NET keeps every repetition in Groups[1].Captures, so joining them gives the
            // six role statuses in screen order.
            string status = "(?:charastatus: (.+)\\n(?:.*\\n)*?.*?){6}";
            // shows[0] is taken with a role's detail open from the role check; after the edit the
            // room is made and left with back, so the later lobby visit shows only what was saved.
            string script = ToPlayers(6) + "tap " + Users + "btn_next\nwait 3\ntap " + Roles + "btn_role_set\nwait 3\n"
                + "tap LobbyController/roleSetController/root/roleView/root/ofs_scroll/prefab_object(Clone)/btn_setNameDecide#2\nwait 3\n"
                + "tap " + Roles + "btn_role_check\nwait 2\ntap " + Roles + "dialog_roleCheck/All/charaView(Clone)\nwait 2\nshow\n"
                + "tap LobbyController/dialogCharaDetail/All/btn_close\nwait 1\ntap " + Roles + "dialog_roleCheck/All/btn_close\nwait 1\n"
                + "tap " + RoleRow + "btn_add\ntap " + RoleRow + "btn_reduce#4\nwait 1\nshow\n"
                + "tap " + Roles + "btn_role_next\nwait 3\ntap " + Rules + "root_ruleObject/prefab_ruleObjectNum(Clone)/btn_right\nwait 1\n"
                + "tap " + Rules + "btn_rule_next\nwait 2\ntap LobbyController/dialogRoomDetail/All/btn_create\nwait 2\n"
                + "tap LobbyController/dialogSaveMyRule/All/btn_execA\nwait 20\ntap RoomController/gmNarration/all/btn_back\nwait 10\n"
                + "tap " + Users + "btn_next\nwait 3\nshow\ntap " + Roles + "btn_role_next\nwait 3\nshow\n";
            string[] shows = Shows(PlayerProcess.Run(url, data, script));

            Assert.Contains("label_charaSetName: 役職の多い村", shows[0]);
            Assert.Contains("label_groupPlayerCount: 市民陣営 4人 / 狼陣営 2人 / その他 0人", shows[0]);
            Assert.Contains("dialogCharaDetail/All/label_charaInfo: 特別な能力はありません。", shows[0]);
            // 霊能者 added, 狩人 removed.
            string edited = "2 / -,1 / 1,1 / 1,1 / 1,0 / 1,1 / 1";
            // Between the preset and the edit only the fourth and fifth statuses change, 0 / 1 and
            // 1 / 1 trading places.
            Assert.Equal("2 / -,1 / 1,1 / 1,0 / 1,1 / 1,1 / 1", string.Join(",", Regex.Match(shows[0], status).Groups[1].Captures));
            Assert.Equal(edited, string.Join(",", Regex.Match(shows[1], status).Groups[1].Captures));
            // shows[2] comes from the lobby after leaving the room, so it matching the edit proves
            // the saved roles were reloaded.
            Assert.Equal(edited, string.Join(",", Regex.Match(shows[2], status).Groups[1].Captures));
            // The trailing newline makes the label match exactly; the single right tap on the
            // first numeric rule must still read 6分 here.
            Assert.Contains("ruleLabel: 昼の時間\n", shows[3]);
            Assert.Contains("paramLabel: 6分", shows[3]);
        });
    }

    // Five players (a wolf, a seer, three villagers) play until a side wins, see the result
    // and the points record, play again with the same players and leave for the title.
    [Fact]
    public void AWholeLocalGameIsPlayedToTheResultAndBothExits()
    {
        WithServer((url, data) =>
        {
            using (var player = new LivePlayer(url, data))
            {
                // One live process runs both games, so the record screen can total them.
                player.Send(ToRoom());
                var totals = new Dictionary<string, int>();
                for (int game = 1; game <= 2; game++)
                {
                    string log = PlayToEnd(player, out string wolf);
                    for (int k = 1; k <= 5; k++) Assert.Contains("あなたは 参加者" + k + "さん ですか？", log);
                    Assert.Contains("label_charaInfo: 夜に一人を占い、人狼かどうかを知ります。", log);
                    foreach (string said in new[] { "初日は村長を襲撃してください", "最も疑われている人を発表します。",
                        "誰が人狼なのか、みんなで話し合ってください。", "人狼だと思う人に投票してください。", "処刑する人を選んでください" })
                        Assert.Contains(said, log);
                    // Four votes on the wolf: each of the four others votes for him, while he
                    // votes for 参加者1, or 参加者2 if he is 参加者1.
                    Assert.Matches("label_name: " + wolf + "\\n.*text_count: 4票", log);
                    // wingrp is the winning-side field of the server's room/result form, and it
                    // must be sent as 1.
                    Assert.Contains("wingrp=1&", player.Output);

                    string result = Step(player, "tap RoomController/btn_command_result\nwait 3");
                    // Each scoreValue line is paired with the userNameLabel on the next line and
                    // keyed by name; exactly five players must be listed.
                    var points = Regex.Matches(result, "scoreValue: (\\d+)pt\\n.*userNameLabel: (.+)").ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
                    Assert.Equal(5, points.Count);
                    Assert.All(points, p => Assert.True(p.Key == wolf ? p.Value == 0 : p.Value > 0, p.Key + " " + p.Value));
                    // GetValueOrDefault starts a name at 0, so a player scoring 10 and then 12
                    // must show totalScore: 22pt on the second record screen.
                    foreach (var p in points) totals[p.Key] = totals.GetValueOrDefault(p.Key) + p.Value;

                    string record = Step(player, "tap RoomController/dialog_room_result/All/btn_progress\nwait 3");
                    foreach (var t in totals) Assert.Matches("userName: " + t.Key + "\\n.*totalScore: " + t.Value + "pt", record);
                    if (game == 1)
                    {
                        // Retry returns to the lobby with the same five players; the role and rule
                        // screens are passed and the room is made again without the save dialog.
                        Assert.Contains("登録人数 5人", Step(player, "tap RoomController/dialog_room_resultRecord/All/btn_retry\nwait 10"));
                        player.Send("tap " + Roles + "btn_role_next\nwait 3\ntap " + Rules + "btn_rule_next\nwait 2\ntap LobbyController/dialogRoomDetail/All/btn_create\nwait 20\n");
                    }
                }
                Assert.Contains("label_userName: Host", Step(player, "tap RoomController/dialog_room_resultRecord/All/btn_title\nwait 10"));
            }
        });
    }

    static string Step(LivePlayer player, string commands)
    {
        // The tiny wait is only a marker: its echo follows the show's printout, so waiting for it
        // means the screen has been printed.
        player.Send(commands + "\nshow\nwait 0.001\n");
        return player.WaitFor("> wait 0.001");
    }

    // Each player in turn does what the screen asks: everyone votes for the wolf (the wolf for a
    // villager); the wolf's first attack is on the village chief.
    static string PlayToEnd(LivePlayer player, out string wolf)
    {
        var log = new StringBuilder();
        string current = null;
        wolf = null;
        string screen = Step(player, "wait 1");
        // At most 200 steps; the loop ends early once the result button is on screen.
        for (int i = 0; i < 200 && !screen.Contains("button RoomController/btn_command_result"); i++)
        {
            log.Append(screen);
            // The identity prompt names the player holding the device; screens without it keep the
            // last name, so a wolf role screen is credited to that player.
            string name = Regex.Match(screen, "text_main: あなたは (\\S+)さん ですか").Groups[1].Value;
            current = name != "" ? name : current;
            if (screen.Contains("label_charaInfo: " + Wolf)) wolf = current;
            string warning = Regex.Match(screen, "board_warning_system/label: (.*)").Groups[1].Value;
            // A warning about 村長 is the first night's attack on the chief, answered with the first
            // member button; otherwise the wolf votes a villager and everyone else votes the wolf,
            // still null while the wolf is unknown.
            string vote = warning.Contains("村長") ? null : current == wolf ? (wolf == "参加者1" ? "参加者2" : "参加者1") : wolf;
            // The first matching button wins, so a pending target or detail dialog is handled
            // before member taps, the shortcut or the narration.
            string act = screen.Contains("button " + Target) ? "tap " + Target
                : screen.Contains("button " + Detail) ? "tap " + Detail
                : screen.Contains("button RoomController/dialog_talentSelect/all/btn_talent1") ? "tap RoomController/dialog_talentSelect/all/btn_talent1"
                : warning != "" && screen.Contains("button " + Member) ? "tap " + Member + (vote == null ? "" : "#" + (int.Parse(vote.Substring(3)) + 1))
                : screen.Contains("button RoomController/count_time_org/btn_shortcut") ? "tap RoomController/count_time_org/btn_shortcut"
                : screen.Contains("button RoomController/voteResultLocal/btn_next") ? "tap RoomController/voteResultLocal/btn_next"
                : screen.Contains("button " + Navi) ? "tap " + Navi : "wait 2";
            screen = Step(player, act + "\nwait 3");
        }
        Assert.Contains("button RoomController/btn_command_result", screen);
        // A game that ended without the wolf's role screen being seen fails here.
        Assert.NotNull(wolf);
        return log.Append(screen).ToString();
    }

    // Quit after the roles were seen; the next start offers to resume by itself and the
    // game goes on with the same roles; in a third start, refuse and delete it, which frees a new one.
    [Fact]
    public void AnInterruptedLocalGameIsResumedOrDeleted()
    {
        WithServer((url, data) =>
        {
            // For each of the five players: confirm the identity, show the role screen, close the
            // detail.
            string check = string.Concat(Enumerable.Repeat("tap " + Target + "\nwait 3\ntap " + Target + "\nwait 5\nshow\ntap " + Detail + "\nwait 5\n", 5));
            // The run stops after the roles are seen and one more narration step, leaving an
            // interrupted game in the data folder.
            string first = PlayerProcess.Run(url, data, ToRoom() + string.Concat(Enumerable.Repeat("tap " + Navi + "\nwait 10\n", 2)) + check + "tap " + Navi + "\nwait 10\n");
            // Each show's role text in order, so roles[k - 1] is 参加者k's role.
            string[] roles = Shows(first).Select(s => Regex.Match(s, "label_charaInfo: (.+)").Groups[1].Value).ToArray();
            Assert.Contains(Wolf, roles);

            string[] resumed = Shows(PlayerProcess.Run(url, data, PlayerProcess.ToTitle + PlayerProcess.ReadFirstDialogs() + "wait 3\nshow\n"
                + "tap ForwardDialog/btn_Two/btn_Two_Positive\nwait 20\nshow\n" + string.Concat(Enumerable.Repeat("tap " + Navi + "\nwait 10\n", 3))
                + "show\ntap " + Target + "\nwait 5\nshow\n"));
            Assert.Contains("dialog_text: 対面対戦の / 中断データがあります / 再開しますか？", resumed[0]);
            Assert.Contains("dialog_text: 端末をみんなが見える場所に置いてください。物語が始まります。", resumed[1]);
            // The resumed game's identity prompt names a player whose role from the first run must
            // be announced again; the single \d is enough for five players.
            string role = roles[int.Parse(Regex.Match(resumed[2], "あなたは 参加者(\\d)さん ですか").Groups[1].Value) - 1];
            // The seer's role text starts with 夜に一人を占い; anything not the wolf or the seer is a
            // villager.
            Assert.Contains("dialog_text: あなたは" + (role == Wolf ? "人狼" : role.StartsWith("夜に一人を占い") ? "占い師" : "市民") + "です", resumed[3]);

            // Declining the resume asks for deletion; confirming it clears the title's notice, and
            // the local lobby opens again.
            string[] deleted = Shows(PlayerProcess.Run(url, data, PlayerProcess.ToTitle + PlayerProcess.ReadFirstDialogs() + "wait 3\n"
                + "tap ForwardDialog/btn_Two/btn_Two_Negative\nwait 2\nshow\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 2\n"
                + "tap TitleController/btn_start\nwait 3\nshow\ntap TitleController/btn_game_local\nwait 10\nshow\n"));
            Assert.Contains("dialog_text: 対面対戦の中断データを / 削除してよろしいですか？ / ※削除するまで新規で対戦できません", deleted[0]);
            Assert.DoesNotContain("中断データ", deleted[1]);
            // The five players from the first run are still kept and selected.
            Assert.Contains("userCount: 5人選択", deleted[2]);
        });
    }
}
