/*
 * Drives a player process against a game server with text scripts of wait, show, tap and type
 * commands, then checks what the player printed. WithServer gives most tests a server of their own
 * and a factory for data folders, deleting every folder it made once the test ends. Shows cuts the
 * output into the blocks that follow each show command, in script order, so a test can index them
 * as shows[0], shows[1] and so on. Count finds request results such as "REPORT_READ_NEWS=>200"
 * anywhere in the output. Some expectations are read from the news.json and master.json files in
 * the test output's Data folder, and one test runs the server as its own process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The jobs that start at the boot and the title, each driven through the player.</summary>
public class TitleJobsTests
{
    /// <summary>A first start that creates the account and reads what the server holds.</summary>
    static string Ready(string name)
    {
        // Both fragments go into one script, so the account is created and the first dialogs are
        // read within a single start of the player.
        return PlayerProcess.CreateAccount(name) + PlayerProcess.ReadFirstDialogs();
    }

    /// <summary>What each "show" printed, in order.</summary>
    static List<string[]> Shows(string output)
    {
        // The zero-width lookahead splits before every line beginning with "> ", and Multiline
        // lets ^ match after each newline, so each block keeps its command line plus everything
        // printed until the next command. Only blocks starting with "> show" are kept. Lines are
        // split on \n with trailing \r trimmed, so exact Contains checks still match when the
        // output has \r\n endings.
        return Regex.Split(output, @"^(?=> )", RegexOptions.Multiline)
            .Where(b => b.StartsWith("> show", StringComparison.Ordinal))
            .Select(b => b.Split('\n').Select(l => l.TrimEnd('\r')).ToArray()).ToList();
    }

    /// <summary>
    /// Counts literal, non-overlapping occurrences; Escape stops characters in the text from being
    /// read as pattern syntax. An output holding "REPORT_READ_NEWS=&gt;200" on two lines gives 2.
    /// </summary>
    static int Count(string output, string text)
    {
        return Regex.Matches(output, Regex.Escape(text)).Count;
    }

    /// <summary>Runs the test with a server of its own and fresh data folders, removed after.</summary>
    static void WithServer(Action<GameServer.Server, Func<string>> test)
    {
        GameServer.Server server = GameServer.Server.Start(0);
        var folders = new List<string>();
        try
        {
            // Each folder the test asks for is recorded here, so the finally block deletes all
            // folders made before a failure as well.
            test(server, () => { string f = PlayerProcess.NewDataFolder(); folders.Add(f); return f; });
        }
        finally
        {
            server.Stop();
            // An IOException while deleting is swallowed so the test's own result stands; any
            // other exception still propagates.
            foreach (string f in folders) try { Directory.Delete(f, true); } catch (IOException) { }
        }
    }

    // A start of an existing account syncs it; after two starts in a row that were quit
    // mid-boot, the next start shows the boot-error dialog, and closing it goes on with the boot.
    [Fact]
    public void BootSyncsTheAccountAndReportsBootsThatDidNotFinish()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            string data = folder();
            PlayerProcess.Run(url, data, Ready("Boot"));
            // This start and the next are each cut off after three seconds, which makes the two
            // unfinished boots in a row; after only the first of them, the next start must not
            // show the boot-error dialog yet.
            PlayerProcess.Run(url, data, "wait 3\n");
            Assert.DoesNotContain("dialog_boot_error", PlayerProcess.Run(url, data, "wait 3\nshow\n"));

            // The fourth start shows the dialog at five seconds, closes it, and after the boot
            // goes on shows the title with the account's name.
            string next = PlayerProcess.Run(url, data, "wait 5\nshow\ntap BootController/dialog_boot_error/All/btn_close\nwait 60\nshow\n");
            List<string[]> shows = Shows(next);
            Assert.Contains("button BootController/dialog_boot_error/All/btn_close", shows[0]);
            Assert.Contains("label TitleController/label_userName: Boot", shows[1]);
            Assert.DoesNotContain(shows[1], l => l.Contains("dialog_boot_error"));
            // Each sync request appears in the output as its name, "=>", and the status, and is
            // looked for anywhere in the run.
            foreach (string sync in new[] { "MASTER_GET=>200", "USER_GET=>200", "RESOURCE_GET=>200", "FRIEND_LIST=>200" })
                Assert.Contains(sync, next);
        });
    }

    // After one online start, a start with the server gone offers to play offline; the
    // title then says it is out of reach, its online buttons are off, and the local game opens.
    [Fact]
    public void StartWithoutTheServerContinuesOffline()
    {
        WithServer((server, folder) =>
        {
            string data = folder();
            PlayerProcess.Run(server.url, data, Ready("Off"));
            // The server is stopped but its url is still passed on, so the player reaches for an
            // address that no longer answers.
            server.Stop();
            List<string[]> shows = Shows(PlayerProcess.Run(server.url, data,
                "wait 30\nshow\ntap ForwardDialog/btn_Two/btn_Two_Positive\nwait 60\nshow\n"
                + "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_local\nwait 10\nshow\n"));
            // Only the start and the end of the error text are matched, so nothing between them is
            // pinned.
            Assert.Contains(shows[0], l => l.StartsWith("label ForwardDialog/dialog/dialog_text: 通信エラーが発生しました") && l.EndsWith("このままゲームを始めますか？"));
            Assert.Contains("label TitleController/label_lifeTime: 通信圏外", shows[1]);
            Assert.Contains("button TitleController/btn_start", shows[1]);
            // None of the online buttons may appear while the title is out of reach; only start
            // stays.
            foreach (string online in new[] { "btn_shop", "btn_friend", "btn_record", "btn_ranking", "btn_game_network" })
                Assert.DoesNotContain("button TitleController/" + online, shows[1]);
            Assert.Contains(shows[2], l => l.StartsWith("button LobbyController/localUserController/"));
        });
    }

    // A start plays the opening (start button hidden, skip shown); skip ends it at once with
    // the start button and the version shown, and the title's start then runs once: one tap on the
    // news dialog reports one news read and shows the next.
    [Fact]
    public void OpeningCanBeSkipped()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            string data = folder();
            // The account is created without reading the first dialogs, so the opening plays at
            // the next start.
            PlayerProcess.Run(url, data, PlayerProcess.CreateAccount("Skip"));
            var script = new StringBuilder("wait 1\n");
            // Forty rounds of show followed by a tap on skip, half a second apart, sample the
            // opening for up to about twenty seconds. The first show taken while it plays is
            // followed by a tap, so the next show sees the state after skipping.
            for (int i = 0; i < 40; i++) script.Append("wait 0.5\nshow\ntap TitleController/btn_skip_anime\n");
            script.Append("wait 3\ntap TitleController/dialog_news/All/btn\nwait 3\nshow\n");
            string output = PlayerProcess.Run(url, data, script.ToString());

            List<string[]> shows = Shows(output);
            // A show with skip present and start absent means the opening was still playing; the
            // show after it follows exactly one tap on skip.
            int playing = shows.FindIndex(s => s.Contains("button TitleController/btn_skip_anime") && !s.Contains("button TitleController/btn_start"));
            // The whole output is the failure message, so the player's log is printed if no
            // playing state was caught.
            Assert.True(playing >= 0, output);
            string[] skipped = shows[playing + 1];
            Assert.Contains("button TitleController/btn_start", skipped);
            Assert.Contains(skipped, l => l.StartsWith("label TitleController/label_appVersion: "));
            Assert.DoesNotContain("button TitleController/btn_skip_anime", skipped);

            // One report means the title's start ran only once, even though skip was tapped many
            // times.
            Assert.Equal(1, Count(output, "REPORT_READ_NEWS=>200"));
            // The second news item's "ti" comes straight from news.json; it must head the news
            // dialog after the first one is closed.
            string second = (string)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "news.json")))["news"][1]["ti"];
            Assert.Contains("label TitleController/dialog_news/All/label_title: " + second, shows[shows.Count - 1]);
        });
    }

    // A name the server refuses (an NG word) is reported with its code and the first-run
    // dialog comes back.
    [Fact]
    public void NameTheServerRefusesIsReported()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            // SelectMany flattens every show into one array, so the checks below do not depend on
            // which show printed a line.
            string[] shown = Shows(PlayerProcess.Run(url, folder(), PlayerProcess.CreateAccount("あほばか") + "show\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 1\nshow\n"))
                .SelectMany(s => s).ToArray();
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 禁止文字を含んでいます / [214]", shown);
            Assert.Contains("button TitleController/dialog_createUser/All/btn_close", shown);
            // No show may print the title's user name, so the account was not made under the
            // refused name.
            Assert.DoesNotContain(shown, l => l.StartsWith("label TitleController/label_userName: "));
        });
    }

    // Two players share a server that runs alone; the second restores the first one's
    // account with its customer code (a wrong code and a wrong name refused) and gets its icon.
    [Fact]
    public void AccountIsRestoredWithItsCustomerCodeOnASecondDevice()
    {
        // When DOTNET_HOST_PATH is set it names the dotnet host to use; otherwise "dotnet" is
        // looked up.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
        string first = PlayerProcess.NewDataFolder(), second = PlayerProcess.NewDataFolder();
        using (Process alone = Process.Start(start))
        {
            try
            {
                // The server's first output line must carry its local url; a null line becomes "",
                // the match is empty and NotEmpty fails.
                string url = Regex.Match(alone.StandardOutput.ReadLine() ?? "", @"http://127\.0\.0\.1:\d+").Value;
                // The rest of standard output is read in the background so the redirected pipe
                // keeps draining while the server runs.
                _ = alone.StandardOutput.ReadToEndAsync();
                Assert.NotEmpty(url);
                // The first device creates Alice and changes her icon, and the confirm-code dialog
                // prints the customer code captured below.
                string made = PlayerProcess.Run(url, first, PlayerProcess.CreateAccount("Alice") + "show\n" + PlayerProcess.ReadFirstDialogs()
                    + "tap TitleController/btn_changeIcon\nwait 1\ntap TitleController/dialog_changeIcon/All/btn_change\nwait 1\n"
                    + "tap TitleController/dialog_confirmChangeIcon/All/btn_yes\nwait 2\n");
                string code = Regex.Match(made, @"label TitleController/dialog_confirmCode/All/label_code: (\w+)").Groups[1].Value;
                Assert.NotEmpty(code);

                const string dialog = "TitleController/dialog_transfer/All/";
                // Three transfer attempts on the second device, each error dialog closed before
                // the next. Alice with a wrong code is refused with 462. Alicia with the right
                // code is refused with 463. Alice again, keeping the code already typed, succeeds.
                List<string[]> shows = Shows(PlayerProcess.Run(url, second, PlayerProcess.ToTitle
                    + "tap TitleController/dialog_createUser/All/btn_transfer\nwait 1\n"
                    + "tap " + dialog + "btn_change_name\ntype Alice\ntap " + dialog + "btn_change_code\ntype WRONGCODE1\n"
                    + "tap " + dialog + "btn_transfer\nwait 3\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n"
                    + "tap " + dialog + "btn_change_name\ntype Alicia\ntap " + dialog + "btn_change_code\ntype " + code + "\n"
                    + "tap " + dialog + "btn_transfer\nwait 3\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n"
                    + "tap " + dialog + "btn_change_name\ntype Alice\ntap " + dialog + "btn_transfer\nwait 5\nshow\n"));
                Assert.Contains("label ForwardDialog/dialog/dialog_text: お客様コードが存在しません / [462]", shows[0]);
                Assert.Contains("label ForwardDialog/dialog/dialog_text: ユーザー名が一致しません / [463]", shows[1]);
                Assert.Contains("label TitleController/label_userName: Alice", shows[2]);
                Assert.DoesNotContain(shows[2], l => l.StartsWith("button " + dialog));
                // Exactly one icon file in the second device's folder shows the first account's
                // changed icon was fetched.
                Assert.Single(Directory.GetFiles(Path.Combine(second, "jrvs", "dev", "icon"), "icon_*.png"));
            }
            finally
            {
                // The server process is killed even when an assertion fails, and both device
                // folders are then removed.
                alone.Kill();
                foreach (string f in new[] { first, second }) try { Directory.Delete(f, true); } catch (IOException) { }
            }
        }
    }

    // Each news, notice and gift the server holds is shown once, in that order, and reported
    // read; the gifted role is then owned in the local game's role list, and the next start shows
    // none of them again.
    [Fact]
    public void NewsNoticesAndGiftsAreShownOnceAndAGiftedRoleIsOwned()
    {
        JsonNode content = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "news.json")));
        JsonNode master = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "master.json")));
        var items = new List<(string dialog, string title)>();
        // Expected titles are listed in the order news, notices, gifts, and each is paired with
        // the dialog that shows it.
        foreach (var (key, dialog) in new[] { ("news", "dialog_news"), ("notices", "dialog_message"), ("gifts", "dialog_gift") })
            foreach (JsonNode item in content[key].AsArray()) items.Add((dialog, (string)item["ti"]));
        // Gift entries in "gf" that start with "9:" are counted as gifted roles. With three master
        // characters whose usedf is 1 and one such entry, owned is 4.
        int gifted = content["gifts"].AsArray().SelectMany(g => g["gf"].AsArray()).Count(i => ((string)i).StartsWith("9:"));
        int owned = master["mst_character"]["list"].AsArray().Count(c => (int)c["usedf"] == 1) + gifted;

        WithServer((server, folder) =>
        {
            string url = server.url;
            string data = folder();
            // The confirm-code dialog and one single-button dialog are closed before the content
            // dialogs start.
            var script = new StringBuilder(PlayerProcess.CreateAccount("Gift")
                + "tap TitleController/dialog_confirmCode/All/btn_close\nwait 2\ntap ForwardDialog/btn_One/btn_One_Positive\nwait 5\n");
            // One show and one close per item, so shows[i] belongs to items[i] and the lobby show
            // comes at index items.Count.
            foreach (var (dialog, title) in items) script.Append("show\ntap TitleController/" + dialog + "/All/btn\nwait 2\n");
            script.Append("tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_local\nwait 10\n");
            // Four users are added before next, which opens the role list that is checked below.
            for (int i = 0; i < 4; i++) script.Append("tap LobbyController/localUserController/root/btn_addUser\nwait 1\n");
            script.Append("tap LobbyController/localUserController/root/btn_next\nwait 3\nshow\n");
            string output = PlayerProcess.Run(url, data, script.ToString());

            List<string[]> shows = Shows(output);
            for (int i = 0; i < items.Count; i++)
                Assert.Contains("label TitleController/" + items[i].dialog + "/All/label_title: " + items[i].title, shows[i]);
            Assert.Equal(content["news"].AsArray().Count, Count(output, "REPORT_READ_NEWS=>200"));
            Assert.Equal(content["notices"].AsArray().Count, Count(output, "REPORT_READ_NOTICE=>200"));
            Assert.Equal(content["gifts"].AsArray().Count, Count(output, "REPORT_READ_GIFT=>200"));
            string[] roles = shows[items.Count].Where(l => l.StartsWith("label LobbyController/roleController/") && l.Contains("/charastatus: ")).ToArray();
            Assert.NotEmpty(roles);
            // A role whose status ends with "- / -" counts as not owned; every other role counts
            // as owned.
            Assert.Equal(owned, roles.Count(l => !l.EndsWith("- / -")));

            // After the next start, the title shows the user, but no news, notice or gift title
            // appears again.
            string again = PlayerProcess.Run(url, data, "wait 60\nshow\n");
            Assert.Contains("label TitleController/label_userName: Gift", again);
            Assert.DoesNotContain("/All/label_title: ", again);
        });
    }

    // With the plays the questionnaire waits for (the debug option's review reset), the
    // title asks it; yes thanks with the lives given, then the review prompt opens the store.
    [Fact]
    public void QuestionnaireAndReviewPromptsFollowTheServersTriggers()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            string data = folder();
            PlayerProcess.Run(url, data, Ready("Quiz"));
            // The option screen resets the review counter, and the success dialog is closed before
            // returning to the title. The questionnaire is answered yes, and its thanks dialog,
            // which gives a life, is closed. The review prompt is then answered yes.
            string output = PlayerProcess.Run(url, data, "wait 30\ntap TitleController/btn_option\nwait 5\n"
                + "tap OptionController/unitsViewRoot/NONE/btn_positive#5\nwait 3\nshow\ntap ForwardDialog/btn_One/btn_One_Positive\n"
                + "tap OptionController/btn_back\nwait 10\nshow\ntap TitleController/dialog_questionnaire/All/btn_yes\nwait 3\nshow\n"
                + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 3\nshow\ntap TitleController/dialog_review/All/btn_yes\nwait 3\n");
            List<string[]> shows = Shows(output);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 初期化に成功しました", shows[0]);
            Assert.Contains("button TitleController/dialog_questionnaire/All/btn_yes", shows[1]);
            Assert.Contains(shows[2], l => l.StartsWith("label ForwardDialog/dialog/dialog_text: ありがとうございます！") && l.Contains("ライフを1個プレゼントいたします"));
            Assert.Contains("button TitleController/dialog_review/All/btn_yes", shows[3]);
            Assert.Contains("OpenURL market://", output);
        });
    }

    // The name and the icon change from the title up to the server's daily limits, and the
    // icon resets.
    [Fact]
    public void NameAndIconChangeUpToTheDailyLimits()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            string data = folder();
            var script = new StringBuilder(Ready("Name"));
            // Four name changes, each with a show: shows[0] to shows[3]. The third, Lee, still
            // succeeds, while the fourth, Max, hits the daily limit and the name stays Lee.
            foreach (string name in new[] { "Jay", "Kim", "Lee", "Max" })
                script.Append("tap TitleController/btn_changeName\ntype " + name + "\ntap TitleController/dialog_confirmChangeName/All/btn_yes\nwait 2\nshow\n"
                    + "tap TitleController/dialog_confirmCode/All/btn_close\n");
            // Closes the limit dialog left by the refused fourth name change.
            script.Append("tap ForwardDialog/btn_One/btn_One_Positive\n");
            // Four icon changes follow, giving shows[4] to shows[7]. The third change shows no
            // dialog and the fourth is refused with the daily limit.
            for (int i = 0; i < 4; i++)
                script.Append("tap TitleController/btn_changeIcon\nwait 1\ntap TitleController/dialog_changeIcon/All/btn_change\nwait 1\n"
                    + "tap TitleController/dialog_confirmChangeIcon/All/btn_yes\nwait 2\nshow\n");
            List<string[]> shows = Shows(PlayerProcess.Run(url, data, script.ToString()));
            string icons = Path.Combine(data, "jrvs", "dev", "icon");
            // However many icon changes succeeded, only one icon file is left in the folder.
            Assert.Single(Directory.GetFiles(icons, "icon_*.png"));
            // A new start resets the icon and confirms it; after the reset succeeds, no icon file
            // is left.
            string reset = PlayerProcess.Run(url, data, "wait 30\ntap TitleController/btn_changeIcon\nwait 1\ntap TitleController/dialog_changeIcon/All/btn_init\nwait 1\n"
                + "tap ForwardDialog/btn_Two/btn_Two_Positive\nwait 2\n");

            Assert.Contains("label TitleController/label_userName: Lee", shows[2]);
            Assert.Contains("label TitleController/dialog_confirmCode/All/label_userName: Lee", shows[2]);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 一日の制限回数を超えました", shows[3]);
            Assert.Contains("label TitleController/label_userName: Lee", shows[3]);
            Assert.DoesNotContain(shows[6], l => l.StartsWith("label ForwardDialog/dialog/dialog_text: "));
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 一日の制限回数を超えました", shows[7]);
            Assert.Contains("ICON_INIT=>200", reset);
            Assert.Empty(Directory.GetFiles(icons, "icon_*.png"));
        });
    }

    // The game modes: world (manners, then the one-time network notice), friend and
    // keyword through the network panel, each to its lobby and back, then local.
    [Fact]
    public void GameModesLeadToTheirLobbies()
    {
        WithServer((server, folder) =>
        {
            string url = server.url;
            // Opens the start menu and then the network panel; it is reused before each network
            // mode.
            const string open = "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_network\nwait 2\n";
            // World passes the manners dialog and then the network notice before its room list;
            // later openings go straight on. Friend and keyword are each reached with one left tap
            // before start, and the assertions expect friend first, then keyword. Each lobby is
            // left with its back button before the next mode, and local comes last.
            string script = Ready("Mode") + open
                + "tap TitleController/btn_network_world\nwait 2\nshow\ntap TitleController/dialog_mannerAttension/All/btn_close\nwait 2\nshow\n"
                + "tap TitleController/dialog_networkAttension/All/btn_close\nwait 10\nshow\n"
                + "tap LobbyController/roomlistController/root/btn_room_back\nwait 10\n" + open
                + "tap TitleController/btn_network_left\nwait 2\ntap TitleController/btn_network_start\nwait 10\nshow\n"
                + "tap LobbyController/roomlistController/root/btn_room_back\nwait 10\n" + open
                + "tap TitleController/btn_network_left\nwait 2\ntap TitleController/btn_network_start\nwait 10\nshow\n"
                + "tap LobbyController/keywordController/root/btn_back\nwait 10\n"
                + "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_local\nwait 10\nshow\n";
            List<string[]> shows = Shows(PlayerProcess.Run(url, folder(), script));
            Assert.Contains("button TitleController/dialog_mannerAttension/All/btn_close", shows[0]);
            Assert.Contains("button TitleController/dialog_networkAttension/All/btn_close", shows[1]);
            Assert.Contains(shows[2], l => l.StartsWith("label LobbyController/roomlistController/root/text_main: 全国のプレイヤー"));
            Assert.Contains(shows[3], l => l.StartsWith("label LobbyController/roomlistController/root/text_main: 友達登録"));
            Assert.Contains("button LobbyController/keywordController/root/btn_search", shows[4]);
            Assert.Contains(shows[5], l => l.StartsWith("button LobbyController/localUserController/"));
        });
    }
}
