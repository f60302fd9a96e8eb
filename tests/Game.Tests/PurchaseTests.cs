/*
 * Checks shop purchases end to end by running player scripts against a game server started for
 * each test and reading the printed screen lines. The unpaid purchase runs through PlayerProcess.
 * The paid purchase starts `dotnet test` on this same assembly, filtered to PaidPlayer, and passes
 * the server URL, data folder, output file and script in environment variables. PaidPlayer runs
 * Program.Main in that child process after the PayForTests call, writes the console to the file,
 * and the parent reads the file back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class PurchaseTests
{
    // From a new account's title to the shop, past the dialogs the title opens on the way.
    static readonly string ToShop = PlayerProcess.CreateAccount("Dave") + PlayerProcess.ReadFirstDialogs()
        + "tap TitleController/btn_shop\nwait 5\nshow\n";

    /// <summary>
    /// Takes the first "label_life: N/" match in the slice, so the count shown soonest after the
    /// command; "label ShopController/label_life: 3/5" gives 3. A missing label fails the test with
    /// the whole slice as its message.
    /// </summary>
    static int Lives(string shown)
    {
        Match m = Regex.Match(shown, @"label ShopController/label_life: (\d+)/");
        Assert.True(m.Success, shown);
        return int.Parse(m.Groups[1].Value);
    }

    /// <summary>
    /// Each step ends in "show" so that the After slice for each tap holds the labels the tap led
    /// to.
    /// </summary>
    const string BuyFirstArticle = "tap ShopController/rootArticle/org_articleObject(Clone)/btn_exec\nwait 3\nshow\n"
        + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 2\nshow\n";

    // Billing answers unpaid: the shop's purchase ends in the code's cancel message, then in the
    // purchase's own failure message with the code it was given, and the lives stay as they were.
    [Fact]
    public void APurchaseInTheShopIsRefusedAsUnpaid()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            string output = PlayerProcess.Run(server.url, data, ToShop + BuyFirstArticle);
            // After returns everything from the last echo to the end of the output, so this slice
            // also holds the later dialogs; Lives still reads the count shown when the shop
            // opened.
            string shop = PlayerProcess.After(output, "tap TitleController/btn_shop");
            Assert.Contains("label ShopController/rootArticle/org_articleObject(Clone)/label_name: ライフ5個", shop);
            string refused = PlayerProcess.After(output, "tap ShopController/rootArticle/org_articleObject(Clone)/btn_exec");
            Assert.Contains("[IAP] Purchase jrvs.life5 not paid: FAIL_USERCANCEL", refused);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: キャンセルされました / [1]", refused);
            string after = PlayerProcess.After(output, "tap ForwardDialog/btn_One/btn_One_Positive");
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 購入に失敗しました / アプリの再起動をお試しください / [492]", after);
            Assert.Equal(Lives(shop), Lives(after));
        }
        finally
        {
            server.Stop();
            // An IOException while removing the data folder is ignored, so it cannot replace the
            // test's own result.
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    // When this test's own call makes billing pay, the same purchase is granted by the server and
    // the shop shows the added lives. The player runs in a second process (PaidPlayer below).
    [Fact]
    public void APaidPurchaseInTheShopAddsTheLives()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        string outputFile = Path.Combine(Path.GetTempPath(), "paid-player-" + Guid.NewGuid().ToString("N") + ".txt");
        try
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The filter matches PaidPlayer's test by name, so the child runs only
            // RunsTheScriptWithBillingPaying.
            start.ArgumentList.Add("test");
            start.ArgumentList.Add(typeof(PaidPlayer).Assembly.Location);
            start.ArgumentList.Add("--filter");
            start.ArgumentList.Add("FullyQualifiedName~" + nameof(PaidPlayer));
            // PaidPlayer splits this on '\n' and reads the parts by position: URL, data folder,
            // output file.
            start.Environment[PaidPlayer.ArgsVariable] = server.url + "\n" + data + "\n" + outputFile;
            start.Environment[PaidPlayer.ScriptVariable] = ToShop + BuyFirstArticle;
            string hostOutput;
            using (Process host = Process.Start(start))
            {
                // Both streams are drained in the background so the child cannot stall on a full
                // pipe; standard error is read and dropped.
                var stdout = host.StandardOutput.ReadToEndAsync();
                host.StandardError.ReadToEndAsync();
                Assert.True(host.WaitForExit(300000), "the paid player did not finish");
                hostOutput = stdout.Result;
            }
            // With no output file, the host's standard output becomes the failure message.
            Assert.True(File.Exists(outputFile), hostOutput);
            string output = File.ReadAllText(outputFile);
            string paid = PlayerProcess.After(output, "tap ShopController/rootArticle/org_articleObject(Clone)/btn_exec");
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 購入に成功しました", paid);
            Assert.Equal(Lives(PlayerProcess.After(output, "tap TitleController/btn_shop")) + 5,
                Lives(PlayerProcess.After(output, "tap ForwardDialog/btn_One/btn_One_Positive")));
        }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
            try { File.Delete(outputFile); } catch (IOException) { }
        }
    }
}

/// <summary>The player run by APaidPurchaseInTheShopAddsTheLives in its own process, with billing
/// set to pay by this test's call.</summary>
public class PaidPlayer
{
    public const string ArgsVariable = "PAID_PLAYER_ARGS";
    public const string ScriptVariable = "PAID_PLAYER_SCRIPT";

    public sealed class PaidPlayerFactAttribute : FactAttribute
    {
        public PaidPlayerFactAttribute()
        {
            // Without the variable, as in an ordinary test run, this test is skipped.
            if (Environment.GetEnvironmentVariable(ArgsVariable) == null) Skip = "run by PurchaseTests in its own process";
        }
    }

    [PaidPlayerFact]
    public void RunsTheScriptWithBillingPaying()
    {
        string[] args = Environment.GetEnvironmentVariable(ArgsVariable).Split('\n');
        Zensatra.IAP.IAPManager.PayForTests(true);
        using (var output = new StreamWriter(args[2]) { AutoFlush = true })
        {
            // The console is redirected before Main starts, so all of the player's printing goes
            // to the file; AutoFlush writes each line out as it is printed.
            Console.SetOut(output);
            // The appended "quit" is the script's last command, so Main returns after the script
            // is done.
            Console.SetIn(new StringReader(Environment.GetEnvironmentVariable(ScriptVariable) + "quit\n"));
            Program.Main(new[] { "--server", args[0], "--data", args[1] });
        }
    }
}
