using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class ResourceDownloadTests
{
    // A first start downloads every bundle the server lists, counting them on the resource
    // screen, saves them in the data folder and goes on to the title; a second start with the
    // same data folder finds them there and goes to the title without the resource screen.
    [Fact]
    public void FirstStartDownloadsTheBundlesAndSecondStartSkipsThem()
    {
        string bundles = Path.Combine(AppContext.BaseDirectory, "Data", "bundles");
        string[] names = Directory.GetFiles(bundles).Select(Path.GetFileName).Where(n => !n.StartsWith(".")).ToArray();
        Assert.NotEmpty(names);

        GameServer.Server server = GameServer.Server.Start(0);
        string data = Path.Combine(Path.GetTempPath(), "resource-test-" + Guid.NewGuid().ToString("N"));
        try
        {
            string first = RunPlayer(server.url, data, 60);

            MatchCollection counts = Regex.Matches(first, @"^label ResourceController/text_count: (\d+)/(\d+)\s*$", RegexOptions.Multiline);
            Assert.NotEmpty(counts);
            Assert.All(counts.Cast<Match>(), m => Assert.Equal(names.Length.ToString(), m.Groups[2].Value));
            Assert.Contains(counts.Cast<Match>(), m => int.Parse(m.Groups[1].Value) < names.Length);

            string saved = Path.Combine(data, "assetbundle");
            foreach (string name in names)
            {
                string file = Path.Combine(saved, name);
                Assert.True(File.Exists(file), "not saved: " + name);
                Assert.Equal(File.ReadAllBytes(Path.Combine(bundles, name)), File.ReadAllBytes(file));
            }
            Assert.Contains("TitleController/", first.Substring(first.LastIndexOf("ResourceController/", StringComparison.Ordinal)));

            string second = RunPlayer(server.url, data, 20);
            Assert.DoesNotContain("ResourceController/", second);
            Assert.Contains("TitleController/", second);
        }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    /// <summary>Runs the player with "wait 10" and "show" repeated, and returns what it printed.</summary>
    static string RunPlayer(string serverUrl, string data, int shows)
    {
        var script = new StringBuilder();
        for (int i = 0; i < shows; i++) script.Append("wait 10\nshow\n");
        return PlayerProcess.Run(serverUrl, data, script.ToString());
    }
}
