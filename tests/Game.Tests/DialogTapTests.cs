using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class DialogTapTests
{
    // The customer-code dialog that the title opens after the account is made: its copy button,
    // tapped through the engine's touch, copies the shown code and opens the shared message
    // dialog, whose OK closes it again and leaves the code dialog open.
    [Fact]
    public void CopyInTheCustomerCodeDialogCopiesTheCodeAndOkClosesTheMessage()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        string data = PlayerProcess.NewDataFolder();
        try
        {
            string output = PlayerProcess.Run(server.url, data, PlayerProcess.CreateAccount("Carol")
                + "tap TitleController/dialog_confirmCode/All/btn_copy\nwait 1\nshow\n"
                + "tap ForwardDialog/btn_One/btn_One_Positive\nwait 1\nshow\n");
            string copied = PlayerProcess.After(output, "tap TitleController/dialog_confirmCode/All/btn_copy");
            string code = Regex.Match(copied, @"label TitleController/dialog_confirmCode/All/label_code: (\w+)").Groups[1].Value;
            Assert.NotEqual("", code);
            Assert.Contains("[PluginUtility] CopyText " + code, copied);
            Assert.Contains("label ForwardDialog/dialog/dialog_text: お客様コードをコピーしました", copied);

            string closed = PlayerProcess.After(output, "tap ForwardDialog/btn_One/btn_One_Positive");
            Assert.DoesNotContain("ForwardDialog/dialog/dialog_text", closed);
            Assert.Contains("button TitleController/dialog_confirmCode/All/btn_close", closed);
        }
        finally
        {
            server.Stop();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
