using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class ShopTests
{
    // The shop lists the life articles of the master data that are on sale now; one whose
    // sale ended and one whose sale has not begun are left out, though billing knows the latter.
    [Fact]
    public void TheShopListsOnlyTheLifeArticlesOnSaleNow()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            string output = PlayerProcess.Run(server.url, data, MenuScripts.NewAccount("Shop") + "tap TitleController/btn_shop\nwait 5\nshow\n");
            Assert.Contains("jrvs.life10sm(", output);
            string shop = PlayerProcess.After(output, "show");
            string[] names = Regex.Matches(shop, @"label ShopController/rootArticle/org_articleObject\(Clone\)/label_name: (.+)")
                .Select(m => m.Groups[1].Value.Trim()).ToArray();
            Assert.Equal(new[] { "ライフ5個", "ライフ15個" }, names);
            Assert.Matches(@"label ShopController/label_life: \d+/5", shop);
        }
        finally
        {
            MenuScripts.Clean(server, data);
        }
    }

    // From a new account to the local lobby's role editor with four players.
    static string ToRoleEditor(string name)
    {
        return MenuScripts.NewAccount(name) + "tap TitleController/btn_start\nwait 2\ntap TitleController/btn_game_local\nwait 10\n"
            + string.Concat(Enumerable.Repeat("tap LobbyController/localUserController/root/btn_addUser\n", 4))
            + "tap LobbyController/localUserController/root/btn_next\nwait 3\nshow\n";
    }

    const string Buy = "tap LobbyController/roleController/root/roleView/root/ofs_scroll/prefab_object(Clone)/btn_purchase\nwait 3\nshow\n"
        + "tap LobbyController/dialogRolePurchase/All/btn_purchase_role\nwait 3\nshow\n" + MenuScripts.Ok + "show\n";

    static int RolesToBuy(string shown)
    {
        return Regex.Matches(shown, @"^button .*/prefab_object\(Clone\)/btn_purchase(#\d+)?\s*$", RegexOptions.Multiline).Count;
    }

    // Buying a role from the lobby's purchase dialog is refused unpaid with the code's
    // message; when this test's own call makes billing pay, the server grants it and the role is
    // unlocked in the editor. Restore is offered on iOS only, so not on this Android build.
    [Fact]
    public void ARolePurchaseIsRefusedUnpaidAndUnlocksTheRoleWhenPaid()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string unpaid = PlayerProcess.NewDataFolder(), paid = PlayerProcess.NewDataFolder();
        try
        {
            string output = PlayerProcess.Run(server.url, unpaid, ToRoleEditor("Role") + Buy);
            int before = RolesToBuy(MenuScripts.ShownAfter(output, "tap LobbyController/localUserController/root/btn_next"));
            Assert.True(before > 0, output);
            string dialog = PlayerProcess.After(output, "tap LobbyController/roleController/root/roleView/root/ofs_scroll/prefab_object(Clone)/btn_purchase");
            Assert.Matches("label LobbyController/dialogRolePurchase/All/text_role: 対面対戦用の追加役職 / 「.+」を購入しますか", dialog);
            Assert.DoesNotContain("/btn_restore", dialog);
            string refused = PlayerProcess.After(output, "tap LobbyController/dialogRolePurchase/All/btn_purchase_role");
            Assert.Contains("not paid: FAIL_USERCANCEL", refused);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: キャンセルされました / [1]", refused);
            Assert.Equal(before, RolesToBuy(PlayerProcess.After(output, "show")));

            output = RunPaid(server.url, paid, ToRoleEditor("Paid") + Buy);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 購入に成功しました",
                PlayerProcess.After(output, "tap LobbyController/dialogRolePurchase/All/btn_purchase_role"));
            Assert.Equal(before - 1, RolesToBuy(PlayerProcess.After(output, "show")));
        }
        finally
        {
            MenuScripts.Clean(server, unpaid, paid);
        }
    }

    /// <summary>Runs the script in the player hosted by PaidPlayer, in its own process, where this
    /// test's call makes billing pay.</summary>
    static string RunPaid(string serverUrl, string data, string script)
    {
        string outputFile = Path.Combine(Path.GetTempPath(), "paid-player-" + Guid.NewGuid().ToString("N") + ".txt");
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (string arg in new[] { "test", typeof(PaidPlayer).Assembly.Location, "--filter", "FullyQualifiedName~" + nameof(PaidPlayer) })
            start.ArgumentList.Add(arg);
        start.Environment[PaidPlayer.ArgsVariable] = serverUrl + "\n" + data + "\n" + outputFile;
        start.Environment[PaidPlayer.ScriptVariable] = script;
        try
        {
            using (Process host = Process.Start(start))
            {
                host.StandardOutput.ReadToEndAsync();
                host.StandardError.ReadToEndAsync();
                Assert.True(host.WaitForExit(300000), "the paid player did not finish");
            }
            return File.ReadAllText(outputFile);
        }
        finally
        {
            try { File.Delete(outputFile); } catch (IOException) { }
        }
    }

    // With lives below the limit the title offers the ad; the movie completes, the server
    // grants one life and the shop shows it. When the server has already counted the day's views,
    // the same tap is refused with the server's code.
    [Fact]
    public void AnAdGivesOneLifeAndTheDailyLimitRefusesIt()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string first = PlayerProcess.NewDataFolder(), second = PlayerProcess.NewDataFolder();
        const string NoLives = "tap TitleController/btn_option\nwait 5\ntap OptionController/unitsViewRoot/NONE/btn_positive#4\nwait 2\n"
            + MenuScripts.Ok + "tap OptionController/btn_back\nwait 5\nshow\n";
        const string WatchAd = "tap TitleController/btn_ad\nwait 1\ntap TitleController/dialog_confirmReward/All/btn_exec\nwait 5\nshow\n";
        try
        {
            string output = PlayerProcess.Run(server.url, first, MenuScripts.NewAccount("Ad") + NoLives + WatchAd
                + MenuScripts.Ok + "show\ntap TitleController/btn_shop\nwait 5\nshow\n");
            Assert.Contains("button TitleController/btn_ad", MenuScripts.ShownAfter(output, "tap OptionController/btn_back"));
            string watched = PlayerProcess.After(output, "tap TitleController/dialog_confirmReward/All/btn_exec");
            Assert.Contains("REWARD_START=>200", watched);
            Assert.Contains("result=Finished", watched);
            Assert.Contains("REWARD_END=>200", watched);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: ライフを１個回復しました。", watched);
            Assert.DoesNotContain("button TitleController/btn_ad", MenuScripts.ShownAfter(output, "tap ForwardDialog/btn_One/btn_One_Positive"));
            Assert.Contains("label ShopController/label_life: 1/5", PlayerProcess.After(output, "tap TitleController/btn_shop"));

            using (var player = new PlayerSession(server.url, second))
            {
                Assert.Contains("button TitleController/btn_ad", player.Do(MenuScripts.NewAccount("Limit") + NoLives));
                lock (GameServer.ApiState.Lock)
                {
                    GameServer.ApiUser user = GameServer.ApiState.users.Values.Single(u => u.nickname == "Limit");
                    for (int i = 0; i < GameServer.ApiContent.Define("ad_day"); i++) user.adViews.Add(GameServer.ApiState.Now);
                }
                string refused = player.Do(WatchAd);
                Assert.Contains("REWARD_START=>441", refused);
                Assert.Contains("label ForwardDialog/dialog/dialog_text: 動画視聴を開始できませんでした / [441]", refused);
                Assert.DoesNotContain("REWARD_END", refused);
            }
        }
        finally
        {
            MenuScripts.Clean(server, first, second);
        }
    }
}

/// <summary>The player as a process that takes its script in parts, so that the test can act
/// between them; each part ends when the player has read past it.</summary>
public sealed class PlayerSession : IDisposable
{
    readonly Process player;
    readonly StringBuilder output = new StringBuilder();
    int marks;

    public PlayerSession(string serverUrl, string data)
    {
        player = Process.Start(PlayerProcess.StartInfo(serverUrl, data));
        player.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        player.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        player.BeginOutputReadLine();
        player.BeginErrorReadLine();
    }

    /// <summary>Runs the part and returns what the player printed for it.</summary>
    public string Do(string script)
    {
        int from;
        lock (output) from = output.Length;
        string mark = "> wait 0.00" + (++marks);
        player.StandardInput.Write(script + mark.Substring(2) + "\n");
        player.StandardInput.Flush();
        var clock = Stopwatch.StartNew();
        while (true)
        {
            lock (output)
            {
                string part = output.ToString(from, output.Length - from);
                if (part.Contains(mark)) return part;
            }
            Assert.True(clock.Elapsed < TimeSpan.FromMinutes(5) && !player.HasExited, "the player did not finish the part");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        player.StandardInput.Write("quit\n");
        player.StandardInput.Close();
        if (!player.WaitForExit(60000)) player.Kill(true);
        player.Dispose();
    }
}
