// A player process that stays up, for tests where it must keep answering while another runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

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
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        start.ArgumentList.Add("--server");
        start.ArgumentList.Add(serverUrl);
        start.ArgumentList.Add("--data");
        start.ArgumentList.Add(data ?? PlayerProcess.NewDataFolder());
        process = Process.Start(start);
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
            if (process.HasExited || clock.Elapsed.TotalSeconds > seconds) File.WriteAllText("/tmp/lobbyrun/fail-" + DateTime.Now.Ticks + ".log", Output);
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
