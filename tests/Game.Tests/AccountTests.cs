using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class AccountTests
{
    // The first start creates an account with the typed name and shows it with the customer code
    // the server issued; a second start with the same data folder comes back as the same user,
    // also after an earlier save under the old file name was moved and two saves were cut short.
    [Fact]
    public void FirstStartCreatesTheAccountAndSecondStartKeepsIt()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            PlayerProcess.Run(server.url, data, PlayerProcess.ToTitle);
            string saves = Path.Combine(data, "jrvs");
            File.Copy(Path.Combine(saves, "dev", "jrvs.bin"), Path.Combine(saves, "devjrvs.bin"));
            string first = PlayerProcess.After(PlayerProcess.Run(server.url, data, PlayerProcess.CreateAccount("Alice") + "show\n"), "show");
            Assert.Contains("label TitleController/label_userName: Alice", first);
            Match code = Regex.Match(first, @"label TitleController/dialog_confirmCode/All/label_code: (\w+)");
            Assert.True(code.Success, first);

            foreach (string cut in new[] { "jrvsuber.bin", "jrvsrule.bin" })
            {
                string path = Path.Combine(saves, "dev", cut);
                File.WriteAllBytes(path, File.ReadAllBytes(path)[..4]);
            }
            string second = PlayerProcess.After(PlayerProcess.Run(server.url, data, PlayerProcess.ToTitle + "show\n"), "show");
            Assert.Contains("label TitleController/label_userName: Alice", second);
            Assert.DoesNotContain("dialog_createUser/All/btn_close", second);
        }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    // Closing the first-run dialog with no name typed is refused with the code's message.
    [Fact]
    public void EmptyNameIsRefused()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            string shown = PlayerProcess.After(PlayerProcess.Run(server.url, data,
                PlayerProcess.ToTitle + "tap TitleController/dialog_createUser/All/btn_close\nwait 3\nshow\n"), "show");
            Assert.Contains("label ForwardDialog/dialog/dialog_text: 名前を入力してください", shown);
            Assert.Contains("button TitleController/dialog_createUser/All/btn_close", shown);
        }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
