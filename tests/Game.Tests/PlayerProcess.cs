using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>Runs the player as a user does: a process reading a script of commands, against a game
/// server stand-in that the test started.</summary>
public static class PlayerProcess
{
    /// <summary>A first start: the boot and the resource download, up to the title.</summary>
    public const string ToTitle = "wait 200\n";

    /// <summary>Creates the account at the title's first-run dialog with the typed name.</summary>
    public static string CreateAccount(string name)
    {
        return ToTitle
            + "tap TitleController/dialog_createUser/All/btn_changeName\n"
            + "type " + name + "\n"
            + "tap TitleController/dialog_createUser/All/btn_close\n"
            + "wait 3\n";
    }

    /// <summary>After CreateAccount: closes the customer-code dialogs and reads each news, notice and
    /// gift that the server's Data/news.json holds, so that the title's start runs to its end.</summary>
    public static string ReadFirstDialogs()
    {
        JsonNode content = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "news.json")));
        var script = new StringBuilder("tap TitleController/dialog_confirmCode/All/btn_close\nwait 2\n"
            + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 5\n");
        foreach (var (key, dialog) in new[] { ("news", "dialog_news"), ("notices", "dialog_message"), ("gifts", "dialog_gift") })
            foreach (JsonNode item in content[key].AsArray())
                script.Append("tap TitleController/" + dialog + "/All/btn\nwait 2\n");
        return script.ToString();
    }

    public static string NewDataFolder()
    {
        return Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>The player process against the server with the data folder, its input and output redirected.</summary>
    public static ProcessStartInfo StartInfo(string serverUrl, string data)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8
        };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--server", serverUrl, "--data", data })
            start.ArgumentList.Add(arg);
        return start;
    }

    /// <summary>Runs the script (quit is added) and returns what the player printed.</summary>
    public static string Run(string serverUrl, string data, string script)
    {
        using (Process player = Process.Start(StartInfo(serverUrl, data)))
        {
            var output = new StringBuilder();
            player.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            player.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            player.StandardInput.Write(script + "quit\n");
            player.StandardInput.Close();
            if (!player.WaitForExit(300000))
            {
                player.Kill(true);
                Assert.Fail("the player did not finish");
            }
            player.WaitForExit();
            lock (output) return output.ToString();
        }
    }

    /// <summary>The part of the output after the last echo of the command.</summary>
    public static string After(string output, string command)
    {
        int at = output.LastIndexOf("> " + command, StringComparison.Ordinal);
        Assert.True(at >= 0, "not run: " + command);
        return output.Substring(at);
    }
}
