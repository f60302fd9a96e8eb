// Drives PhotonManager, JrPhotonUtility and JrPhotonHandler through the Photon stand-in as the
// lobby and room scenes do. The first client runs in this test; the second is a second process
// (this test assembly again, running only PhotonSecondClient) on the same GameServer stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[CollectionDefinition("Photon", DisableParallelization = true)]
public class PhotonCollection { }

[Collection("Photon")]
public class PhotonTests
{
    [Fact]
    public void TwoClientsMeetInAKeywordRoomAndShareTheGameRpcAndProperties()
    {
        GameServer.Server server = GameServer.Server.Start(0);
        Process second = null;
        var secondOutput = new System.Text.StringBuilder();
        try
        {
            NetworkSettings.serverUrl = server.url;
            PhotonClient.Boot();
            PhotonManager manager = SingletonMonoBehaviour<PhotonManager>.Instance;
            var entered = new List<int>();
            int listUpdates = 0;
            manager.dPhotonUserEnterRoomAction += id => entered.Add(id);
            manager.dPhotonRoomListUpdateAction += () => listUpdates++;

            // Title -> lobby: connect (no lobby joined by itself), then the world lobby.
            PhotonClient.Connect(101, "alice", JrPhotonUtility.JoinWorldLobby);
            Assert.Equal(ServerConnection.MasterServer, PhotonNetwork.Server);
            Assert.True(PhotonNetwork.connectedAndReady);
            PhotonClient.Until(() => listUpdates > 0, "the lobby's room list");

            // Create a keyword room with the properties JrPhotonUtility sets.
            string roomName = JrPhotonUtility.keywordRoomName("moon");
            bool? created = null;
            JrPhotonUtility.CreateKeywordRoom(501, roomName, 8, new[] { 1, 2, 3, 4 }, new[] { 0, 1 }, 4, null, r => created = r);
            PhotonClient.Until(() => created.HasValue, "the room to be created");
            Assert.True(created.Value);
            Assert.True(PhotonManager.InRoom());
            Assert.True(PhotonManager.IsRoomOwner());
            Assert.Equal(ServerConnection.GameServer, PhotonNetwork.Server);
            Assert.Equal(501, JrPhotonUtility.GetRoomId());
            Assert.Equal(new[] { PhotonNetwork.player.ID }, entered);
            Assert.Equal(new[] { PhotonNetwork.player.ID }, JrPhotonUtility.GetRoomUserWaitSequence());

            second = PhotonClient.StartSecondClient(server.url, roomName, secondOutput);

            PhotonClient.Until(() => PhotonNetwork.room.playerCount == 2 || second.HasExited, "the second client to join", 120);
            Assert.True(PhotonNetwork.room.playerCount == 2, "the second client did not join:\n" + secondOutput);
            int[] sequence = JrPhotonUtility.GetRoomUserWaitSequence();
            Assert.Equal(2, sequence.Length);
            PhotonPlayer bob = PhotonPlayer.Find(sequence[1]);
            Assert.Equal("bob", bob.name);
            Assert.Equal(202, JrPhotonUtility.GetPlayerId(bob));

            // An RPC to the MasterClient from the other player reaches this one (the master).
            PhotonClient.Until(() => PhotonClient.probe.calls.Count > 0 || second.HasExited, "the RPC to the master client", 60);
            Assert.Equal(new[] { "to master:null" }, PhotonClient.probe.calls);

            // The game's RPC to All: this client runs it at once, the other one when it arrives.
            // Before a RoomController is set, JrPhotonHandler queues what it receives.
            JrPhotonHandler.Instance.CallRPCJoinRoom(101, "alice", 3001, 5, 0, 7, "rec", false);
            JrPhotonHandler.Instance.CallRPCJoinCancelRoom(101, 7);
            PhotonNetwork.RPC(PhotonClient.probe.photonView, "Probe", bob, false, "to bob", new[] { 1, 2 });
            Assert.Single(PhotonClient.probe.calls);
            List<JrPhotonHandler.RPCData> received = PhotonClient.Received();
            Assert.Equal(new[] { JrPhotonHandler.RPC_ROOM_JOIN, JrPhotonHandler.RPC_ROOM_JOINCANCEL }, received.Select(r => r.rpcId));
            Assert.Null(received[1].strParams);

            // A room property is merged here at once, then shared.
            JrPhotonUtility.SetRoomInGame();
            Assert.Equal(JrPhotonUtility.GAME_STATUS.INGAME, JrPhotonUtility.GetRoomGameStatus());

            // The second client answers with a player property when it has seen both.
            PhotonClient.Until(() => JrPhotonUtility.GetPlayerGameStatusWaitPlayer(PhotonPlayer.Find(bob.ID)) || second.HasExited, "the second client's answer", 60);
            Assert.True(JrPhotonUtility.GetPlayerGameStatusWaitPlayer(PhotonPlayer.Find(bob.ID)), "no answer from the second client:\n" + secondOutput);

            // The master leaves: the other player becomes master (checked there).
            bool left = false;
            PhotonManager.LeaveRoom(() => left = true);
            PhotonClient.Until(() => left && PhotonManager.OnConnect(), "leaving the room");
            Assert.Null(PhotonNetwork.room);

            PhotonClient.Until(() => second.HasExited, "the second client to finish", 60);
            second.WaitForExit();
            Assert.True(second.ExitCode == 0, "the second client failed:\n" + secondOutput);

            // The room went with its last player.
            listUpdates = 0;
            JrPhotonUtility.JoinKeywordLobby();
            PhotonClient.Until(() => PhotonManager.InLobby() && listUpdates > 0, "the keyword lobby's list");
            Assert.DoesNotContain(PhotonNetwork.GetRoomList(), r => r.name == roomName);

            bool disconnected = false;
            PhotonManager.Disconnect(() => disconnected = true);
            PhotonClient.Until(() => disconnected, "the disconnect");
            Assert.False(PhotonNetwork.connected);
            Assert.Equal(ConnectionState.Disconnected, PhotonNetwork.connectionState);
        }
        finally
        {
            if (second != null && !second.HasExited) second.Kill(true);
            server.Stop();
        }
    }
}

/// <summary>The second client: runs only when PhotonTests starts it in a process of its own.</summary>
[Collection("Photon")]
public class PhotonSecondClient
{
    public const string ServerVariable = "PHOTON_TEST_SERVER";
    public const string RoomVariable = "PHOTON_TEST_ROOM";

    public sealed class SecondClientFactAttribute : FactAttribute
    {
        public SecondClientFactAttribute()
        {
            if (Environment.GetEnvironmentVariable(ServerVariable) == null) Skip = "the second client of PhotonTests; it starts this in its own process";
        }
    }

    [SecondClientFact]
    public void SeesTheRoomJoinsItAndReceivesTheRpcAndAPropertyChange()
    {
        NetworkSettings.serverUrl = Environment.GetEnvironmentVariable(ServerVariable);
        string roomName = Environment.GetEnvironmentVariable(RoomVariable);
        PhotonClient.Boot();
        PhotonManager manager = SingletonMonoBehaviour<PhotonManager>.Instance;
        var owners = new List<int>();
        int roomUpdates = 0;
        manager.dPhotonRoomOwnerUpdateAction += id => owners.Add(id);
        manager.dPhotonRoomInfoUpdateAction += room => roomUpdates++;

        PhotonClient.Connect(202, "bob", JrPhotonUtility.JoinKeywordLobby);

        // The room in the keyword lobby's list, with the kinds of its values kept.
        PhotonClient.Until(() => PhotonNetwork.GetRoomList().Any(r => r.name == roomName), "the room in the lobby's list");
        RoomInfo info = PhotonNetwork.GetRoomList().First(r => r.name == roomName);
        Assert.Equal(1, info.playerCount);
        Assert.Equal(501, JrPhotonUtility.GetRoomId(info));
        Assert.Equal((int)JrPhotonUtility.GAME_TYPE.KEYWORD, JrPhotonUtility.GetRoomType(info));
        Assert.IsType<int>(info.customProperties["PR_S"]);
        Assert.Equal(JrPhotonUtility.GAME_STATUS.MATCHING, JrPhotonUtility.GetRoomGameStatus(info));
        Assert.Equal(BuildConst.APP_ENV, JrPhotonUtility.GetRoomEnv(info));
        Assert.Equal(new[] { 1, 2, 3, 4 }, JrPhotonUtility.GetRoomRuleCharacter(info));
        Assert.Single(JrPhotonUtility.GetRoomUserWaitSequence(info));
        Assert.Equal(new[] { 101 }, JrPhotonUtility.GetRoomJoinUserIdSequence(info));
        Assert.Equal("alice", JrPhotonUtility.GetRoomOwnerPlayerName(info));
        Assert.Equal(roomName, info.customProperties["PR_K"]);
        Assert.True(info.customProperties.ContainsKey("PRNI"));
        Assert.Null(JrPhotonUtility.GetRoomNGUserList(info));
        Assert.False(JrPhotonUtility.GetRoomIsBlocked(info, 202));

        // A room name is taken once: creating it again fails, and the client stays in the lobby.
        bool? duplicate = null;
        JrPhotonUtility.CreateKeywordRoom(502, roomName, 8, new[] { 1 }, new int[0], 4, null, r => duplicate = r);
        PhotonClient.Until(() => duplicate.HasValue, "the refused create");
        Assert.False(duplicate.Value);
        Assert.True(PhotonManager.InLobby());

        // Random join on the keyword properties.
        bool? joined = null;
        JrPhotonUtility.SearchRoom(roomName, r => joined = r);
        PhotonClient.Until(() => joined.HasValue, "the random join");
        Assert.True(joined.Value);
        Assert.False(PhotonManager.IsRoomOwner());
        Assert.Equal(2, PhotonNetwork.room.playerCount);
        Assert.Equal(501, JrPhotonUtility.GetRoomId());
        PhotonNetwork.RPC(PhotonClient.probe.photonView, "Probe", PhotonTargets.MasterClient, false, "to master", null);
        Assert.Empty(PhotonClient.probe.calls);

        // The master adds this player to PR_US; the change arrives here.
        PhotonClient.Until(() => JrPhotonUtility.GetRoomUserWaitSequence().Length == 2, "the master's PR_US");
        int alice = JrPhotonUtility.GetRoomUserWaitSequence()[0];
        Assert.Equal(PhotonNetwork.player.ID, JrPhotonUtility.GetRoomUserWaitSequence()[1]);
        Assert.Equal("alice", PhotonPlayer.Find(alice).name);
        Assert.Equal(101, JrPhotonUtility.GetPlayerId(alice));

        // The game RPC and the property change from the master.
        PhotonClient.Until(() => PhotonClient.Received().Count >= 2 && JrPhotonUtility.GetRoomInGame(), "the RPCs and the room status");
        List<JrPhotonHandler.RPCData> received = PhotonClient.Received();
        Assert.Equal(new[] { JrPhotonHandler.RPC_ROOM_JOIN, JrPhotonHandler.RPC_ROOM_JOINCANCEL }, received.Select(r => r.rpcId));
        Assert.Equal(new[] { 101, 1, 101, 3001, 5, 0, 7, 0 }, received[0].intParams);
        Assert.Equal(new[] { "alice", "rec" }, received[0].strParams);
        Assert.Equal(new[] { 101, 2, 101, 7 }, received[1].intParams);
        Assert.Null(received[1].strParams);
        PhotonClient.Until(() => PhotonClient.probe.calls.Count > 0, "the RPC to this player");
        Assert.Equal(new[] { "to bob:1,2" }, PhotonClient.probe.calls);
        Assert.Equal((int)JrPhotonUtility.GAME_STATUS.INGAME, PhotonNetwork.room.customProperties["PR_S"]);
        Assert.True(roomUpdates > 0);

        // Answer, then wait for the master to leave: this client becomes master and, as master,
        // takes the leaver out of PR_US.
        JrPhotonUtility.SetPlayerGameStatusWaitPlayer();
        PhotonClient.Until(PhotonManager.IsRoomOwner, "the master client switch", 60);
        Assert.Equal(new[] { PhotonNetwork.player.ID }, owners);
        PhotonClient.Until(() => JrPhotonUtility.GetRoomUserWaitSequence().Length == 1, "PR_US without the leaver");
        Assert.Equal(new[] { PhotonNetwork.player.ID }, JrPhotonUtility.GetRoomUserWaitSequence());
        Assert.Null(PhotonPlayer.Find(alice));

        bool disconnected = false;
        PhotonManager.Disconnect(() => disconnected = true);
        PhotonClient.Until(() => disconnected, "the disconnect");
    }
}

/// <summary>One Photon client in this process, driven frame by frame.</summary>
static class PhotonClient
{
    public static PhotonProbe probe;

    public static void Boot()
    {
        // A test before this one in the process may have left a scene running: start from none.
        UnityEngine.SceneManagement.SceneManager.LoadScene("None");
        EngineLoop.Frame();
        probe = new GameObject("PhotonProbe").AddComponent<PhotonProbe>();
        probe.photonView.viewID = 2;
        new GameObject("PhotonManager").AddComponent<PhotonManager>();
        new GameObject("JrPhotonUtility").AddComponent<JrPhotonUtility>();
        Assert.NotNull(JrPhotonHandler.Instance);
        EngineLoop.Frame();
        Param.Instance.AddParam((int)Param.VALUE.GOOD_NUM_RECEIVE, 7, "", "");
    }

    /// <summary>As SceneBehaviour.ConnectPhoton: connect, join a lobby, then set the player's id and name.</summary>
    public static void Connect(int userId, string name, Action joinLobby)
    {
        UserStatus.Instance.setUserStatus(userId, name, "code" + userId, 0, (byte)GameConst.NAME_STATUS.OK, 0);
        SingletonMonoBehaviour<JrPhotonUtility>.Instance.Initialize();
        PhotonManager.Connect("DEVELOPMENT_" + userId);
        Assert.Equal(ConnectionState.Connecting, PhotonNetwork.connectionState);
        Until(PhotonManager.OnConnect, "the master server");
        joinLobby();
        Until(PhotonManager.InLobby, "the lobby");
        JrPhotonUtility.SetPlayerId(userId);
        PhotonManager.SetPlayerName(name);
        JrPhotonHandler.Instance.Init();
    }

    /// <summary>Runs frames until the condition holds.</summary>
    public static void Until(Func<bool> done, string what, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("waited " + seconds + " s for " + what);
            EngineLoop.Frame();
            Thread.Sleep(2);
        }
    }

    /// <summary>What JrPhotonHandler queued while no RoomController was set.</summary>
    public static List<JrPhotonHandler.RPCData> Received()
    {
        FieldInfo f = typeof(JrPhotonHandler).GetField("unableRpcList", BindingFlags.Instance | BindingFlags.NonPublic);
        return (List<JrPhotonHandler.RPCData>)f.GetValue(JrPhotonHandler.Instance);
    }

    /// <summary>Runs PhotonSecondClient in a second process: this test assembly under `dotnet test`.</summary>
    public static Process StartSecondClient(string serverUrl, string roomName, System.Text.StringBuilder output)
    {
        string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
        if (string.IsNullOrEmpty(dotnet)) dotnet = "dotnet";
        var start = new ProcessStartInfo(dotnet)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add("test");
        start.ArgumentList.Add(typeof(PhotonSecondClient).Assembly.Location);
        start.ArgumentList.Add("--filter");
        start.ArgumentList.Add("FullyQualifiedName~" + nameof(PhotonSecondClient));
        start.Environment[PhotonSecondClient.ServerVariable] = serverUrl;
        start.Environment[PhotonSecondClient.RoomVariable] = roomName;
        var p = new Process { StartInfo = start };
        p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }
}

/// <summary>A second view (ID 2) whose RPC records what it was sent.</summary>
[RequireComponent(typeof(PhotonView))]
public class PhotonProbe : Photon.MonoBehaviour
{
    public readonly List<string> calls = new List<string>();

    [PunRPC]
    void Probe(string text, int[] numbers)
    {
        calls.Add(text + ":" + (numbers == null ? "null" : string.Join(",", numbers)));
    }
}
