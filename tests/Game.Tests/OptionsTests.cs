/*
 * Drives the game's option menu end to end. Each test starts a GameServer.Server and a new data
 * folder, has PlayerProcess run a text script of taps, waits and shows, and checks the printed
 * output. PlayerProcess.After cuts that output to what follows a given command, so each assertion
 * looks only at what one tap produced. Tests that start the player a second time reuse the same
 * server and data folder, so saved state carries over. Every test ends with MenuScripts.Clean in a
 * finally block.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Scripts shared by the menu tests (options, shop, friends).</summary>
public static class MenuScripts
{
    /// <summary>A first start that creates the account and closes what the title opens on the way.</summary>
    public static string NewAccount(string name)
    {
        // The two script parts are joined in this order, so the account is created before the
        // first dialogs are read.
        return PlayerProcess.CreateAccount(name) + PlayerProcess.ReadFirstDialogs();
    }

    /// <summary>
    /// Ok taps the positive button of the one-button dialog and Yes that of the two-button dialog.
    /// Each adds a wait 2 line after its tap.
    /// </summary>
    public const string Ok = "tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\n";
    public const string Yes = "tap ForwardDialog/btn_Two/btn_Two_Positive\nwait 2\n";

    /// <summary>What the first show after the command printed.</summary>
    public static string ShownAfter(string output, string command)
    {
        string after = PlayerProcess.After(output, command);
        // The search starts at the first echoed show prompt after the command. If there is none,
        // the assert fails with the command named in the message.
        int show = after.IndexOf("> show", StringComparison.Ordinal);
        Assert.True(show >= 0, "no show after " + command);
        // The section ends at the next prompt line, or at the end of the output when no prompt
        // follows. Example: after the command, "> show\nlabel a\n> tap Y" gives "> show\nlabel a".
        int next = after.IndexOf("\n> ", show, StringComparison.Ordinal);
        return next < 0 ? after.Substring(show) : after.Substring(show, next - show);
    }

    /// <summary>
    /// Stops the server before deleting the folders. An IOException on one folder is swallowed, so
    /// the rest are still tried and the test's own result stands.
    /// </summary>
    public static void Clean(GameServer.Server server, params string[] folders)
    {
        server.Stop();
        foreach (string folder in folders)
            try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}

public class OptionsTests
{
    /// <summary>
    /// Taps the title's option button and waits 5 before any option row is tapped.
    /// </summary>
    const string ToOption = "tap TitleController/btn_option\nwait 5\n";
    /// <summary>
    /// Prefix of every option row path; a row name such as BGM and then a button name follow it.
    /// </summary>
    const string Rows = "OptionController/unitsViewRoot/";

    // BGM and SE volume and vibration are changed, saved, and read back on the next start;
    // the chosen vibration side takes no tap.
    [Fact]
    public void SettingsAreSavedAndReadBackOnTheNextStart()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            // BGM gets two negative taps and SE one; the asserts below expect them to read 3 and
            // 4.
            string first = PlayerProcess.Run(server.url, data, MenuScripts.NewAccount("Opt") + ToOption
                + "tap " + Rows + "BGM/btn_negative\ntap " + Rows + "BGM/btn_negative\n"
                + "tap " + Rows + "SE/btn_negative\ntap " + Rows + "VIB/btn_change_negative\nshow\n");
            string changed = PlayerProcess.After(first, "show");
            Assert.Contains("label " + Rows + "BGM/label_value: 3", changed);
            Assert.Contains("label " + Rows + "SE/label_value: 4", changed);

            // The second run uses the same data folder with only ToTitle, the option menu and a
            // show, so these values must come from what the first run saved.
            string next = PlayerProcess.After(PlayerProcess.Run(server.url, data, PlayerProcess.ToTitle + ToOption + "show\n"), "show");
            Assert.Contains("label " + Rows + "BGM/label_value: 3", next);
            Assert.Contains("label " + Rows + "SE/label_value: 4", next);
            // Vibration was switched with btn_change_negative, so after the restart only the
            // positive change button may be listed.
            Assert.Contains("button " + Rows + "VIB/btn_change_positive", next);
            Assert.DoesNotContain("button " + Rows + "VIB/btn_change_negative", next);
        }
        finally
        {
            MenuScripts.Clean(server, data);
        }
    }

    // The customer code row shows the code the server issued at account creation;
    // copy, mail and screenshot, help and contact go to the device stand-ins with what the code built.
    [Fact]
    public void CustomerCodeHelpAndContactGoThroughTheDevice()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            string output = PlayerProcess.Run(server.url, data, MenuScripts.NewAccount("Code") + ToOption
                + "tap " + Rows + "TRANSFER/btn_positive\nwait 2\nshow\n"
                + "tap OptionController/dialog_confirmCode/All/btn_copy\nwait 1\nshow\n" + MenuScripts.Ok
                + "tap OptionController/dialog_confirmCode/All/btn_mail\nwait 1\n"
                + "tap OptionController/dialog_confirmCode/All/btn_shot\nwait 3\n"
                + "tap " + Rows + "HELP/btn_positive\ntap " + Rows + "TOIAWASE/btn_positive\n");
            // Takes the issued code from the server's JSON reply in the output. An empty group
            // means there was no match, and the next assert rejects that.
            string issued = Regex.Match(output, @"""transfer"":\{""code"":""(\w+)""").Groups[1].Value;
            Assert.NotEqual("", issued);
            // The confirm dialog must show the same code the server issued.
            Assert.Contains("label OptionController/dialog_confirmCode/All/label_code: " + issued,
                PlayerProcess.After(output, "tap " + Rows + "TRANSFER/btn_positive"));
            string copied = PlayerProcess.After(output, "tap OptionController/dialog_confirmCode/All/btn_copy");
            Assert.Contains("[PluginUtility] CopyText " + issued, copied);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: お客様コードをコピーしました", copied);
            // The subject is compared in its percent-encoded form from Uri.EscapeDataString; any
            // body text follows "&body=".
            Assert.Contains("[Application] OpenURL mailto:?subject=" + Uri.EscapeDataString("人狼ジャッジメント お客様コード") + "&body=",
                PlayerProcess.After(output, "tap OptionController/dialog_confirmCode/All/btn_mail"));
            // The screenshot path must be tmp.png inside the data folder handed to the player.
            Assert.Contains("[PluginUtility] SaveScreenShot " + Path.Combine(data, "tmp.png"),
                PlayerProcess.After(output, "tap OptionController/dialog_confirmCode/All/btn_shot"));
            Assert.Contains("[Application] OpenURL https://dev-werewolf.studio.example/help/index.html",
                PlayerProcess.After(output, "tap " + Rows + "HELP/btn_positive"));
            Assert.Contains("[Application] OpenURL mailto:support-jrvs%40studio.example?subject=" + Uri.EscapeDataString("お問い合わせ（人狼ジャッジメント）"),
                PlayerProcess.After(output, "tap " + Rows + "TOIAWASE/btn_positive"));
        }
        finally
        {
            MenuScripts.Clean(server, data);
        }
    }

    // After the confirmation the server deletes the account, the local data is wiped and
    // the app quits; the next start is a new user's first start.
    [Fact]
    public void DeleteAllDataMakesTheNextStartANewUser()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            // INITDATA opens a two-button confirm that Yes accepts. The show prints the result
            // dialog, and Ok closes it; Quit is expected after that tap.
            string output = PlayerProcess.Run(server.url, data, MenuScripts.NewAccount("Del") + ToOption
                + "tap " + Rows + "INITDATA/btn_positive\nwait 1\n" + MenuScripts.Yes + "show\n" + MenuScripts.Ok);
            string deleted = PlayerProcess.After(output, "tap ForwardDialog/btn_Two/btn_Two_Positive");
            // The delete reply, the cleared purchase log and the result dialog must all follow the
            // Yes tap.
            Assert.Contains("USER_INIT=>200", deleted);
            Assert.Contains("[IAP] ClearTransactionLog", deleted);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: データが初期化されました / アプリを終了します", deleted);
            Assert.Contains("[Application] Quit", PlayerProcess.After(output, "tap ForwardDialog/btn_One/btn_One_Positive"));

            // The restart on the same folder must offer the create-user dialog and must not show
            // the old name, which shows the local data was wiped.
            string next = PlayerProcess.After(PlayerProcess.Run(server.url, data, PlayerProcess.ToTitle + "show\n"), "show");
            Assert.Contains("button TitleController/dialog_createUser/All/btn_close", next);
            Assert.DoesNotContain("label TitleController/label_userName: Del", next);
        }
        finally
        {
            MenuScripts.Clean(server, data);
        }
    }

    // The debug build's rows set the lives to 0 and heal them at the server, reset the
    // play record and the review triggers, and open the test scene.
    [Fact]
    public void DeveloperRowsSetLivesResetTriggersAndOpenTheTestScene()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            // The rows share the name NONE: #2 heal, #4 lives 0, #5 review reset, #10 test scene.
            string none = "tap " + Rows + "NONE/btn_positive";
            // Lives are set to 0 before the heal, so the heal's check sees a change from 0 to 5.
            string output = PlayerProcess.Run(server.url, data, MenuScripts.NewAccount("Dev") + ToOption
                + none + "#4\nwait 2\nshow\n" + MenuScripts.Ok
                + none + "#2\nwait 2\nshow\n" + MenuScripts.Ok
                + none + "#5\nwait 2\nshow\n" + MenuScripts.Ok
                + none + "#10\nwait 5\nshow\n");
            string zero = PlayerProcess.After(output, none + "#4");
            // The trailing comma stops a longer number that starts with the same digit, such as 50
            // for 5, from passing.
            Assert.Contains("\"num_current\":0,", zero);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: ライフを０にしました", zero);
            string healed = PlayerProcess.After(output, none + "#2");
            Assert.Contains("\"num_current\":5,", healed);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: ライフを全回復させました", healed);
            string reset = PlayerProcess.After(output, none + "#5");
            Assert.Contains("DEV_RECORD_CONTROL=>200", reset);
            // The review reset must make exactly two trigger reset calls, counted with
            // Regex.Matches.
            Assert.Equal(2, Regex.Matches(reset, "DEV_TRIGGER_INIT=>200").Count);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 初期化に成功しました", reset);
            // The test scene counts as opened once its back button is listed.
            Assert.Contains("button TestController/btn_back", PlayerProcess.After(output, none + "#10"));
        }
        finally
        {
            MenuScripts.Clean(server, data);
        }
    }
}
