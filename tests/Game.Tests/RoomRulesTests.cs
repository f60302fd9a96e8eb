// The rules of a local game through RoomController's own code. The program boots in this
// process against a game server stand-in (the boot loads the master data and the rules), the
// room scene starts in local mode with five selected local users (the room adds them itself),
// DecideCharacter deals the given roles, the choices are put on the members as ExecVote and
// ExecTalent do in a local game, and the narration's end of VOTE_END / TALENT_END makes the room
// resolve the day (NaviProgress). The roles are dealt at random, so a test finds who got which.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[CollectionDefinition("Room", DisableParallelization = true)]
public class RoomCollection { }

[Collection("Room")]
public class RoomRulesTests
{
	const int CITIZEN = GameConst.CHARAID_HUMAN;
	const int WOLF = GameConst.CHARAID_WOLF;
	const int HUNTER = 5;
	const int FOX = GameConst.CHARAID_YOUKO;

	// The most voted is executed. With no wolf left the village wins, unless a fox is alive: its
	// win overturns the village's.
	[Theory]
	[InlineData(CITIZEN, GameConst.GROUP_VILLAGE)]
	[InlineData(FOX, GameConst.GROUP_FOX)]
	public void TheMostVotedIsExecutedAndWithNoWolfLeftTheVillageOrALivingFoxWins(int fifthCharaId, int winGroupId)
	{
		Room room = Room.Start(false, CITIZEN, CITIZEN, fifthCharaId, WOLF, HUNTER);
		int wolf = room.Holder(WOLF), hunter = room.Holder(HUNTER);
		// One vote each: the wolf and a citizen vote for the hunter, the other three for the wolf.
		int[] onHunter = { wolf, room.Holder(CITIZEN) };
		room.Vote(2, room.users.Select(id => (id, onHunter.Contains(id) ? hunter : wolf)).ToArray());

		Assert.Equal((int)GameConst.DEADTYPE.VOTE, room.members[wolf].deadType);
		Assert.Equal(2, room.members[wolf].deadDay);
		Assert.All(room.users.Where(id => id != wolf), id => Assert.Equal(0, room.members[id].deadType));
		Assert.All(room.users, id => Assert.Equal(room.members[id].realGroupId == winGroupId ? GameConst.GAMERESULT.WIN : GameConst.GAMERESULT.LOSE, room.members[id].gameResult));
	}

	// A tie executes nobody unless the VOTE_SAME_RANDOM rule is on; then one of the tied dies.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ATiedVoteExecutesOneOfTheTiedOnlyWithTheRandomRule(bool voteSameRandom)
	{
		Room room = Room.Start(voteSameRandom, CITIZEN, CITIZEN, CITIZEN, WOLF, HUNTER);
		int[] u = room.users.ToArray();
		room.Vote(2, (u[0], u[1]), (u[1], u[0]), (u[2], u[0]), (u[3], u[1]), (u[4], u[2]));

		int[] executed = u.Where(id => room.members[id].deadType == (int)GameConst.DEADTYPE.VOTE).ToArray();
		if (voteSameRandom) {
			Assert.Single(executed);
			Assert.Contains(executed[0], new[] { u[0], u[1] });
		} else {
			Assert.Empty(executed);
		}
		Assert.All(u.Where(id => !executed.Contains(id)), id => Assert.Equal(0, room.members[id].deadType));
	}

	// The wolf's target dies at night unless the hunter guards it; nobody has won yet.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheWolfAttackKillsItsTargetUnlessTheHunterGuardsIt(bool guarded)
	{
		Room room = Room.Start(false, CITIZEN, CITIZEN, CITIZEN, WOLF, HUNTER);
		int wolf = room.Holder(WOLF), hunter = room.Holder(HUNTER);
		int target = room.Holder(CITIZEN), elsewhere = room.users.Last(id => room.members[id].realCharaId == CITIZEN);
		room.Night(2, (wolf, GameConst.TALENT_USE.RADE, target), (hunter, GameConst.TALENT_USE.GUARD, guarded ? target : elsewhere));

		Assert.Equal(guarded ? 0 : (int)GameConst.DEADTYPE.WOLF, room.members[target].deadType);
		Assert.All(room.users.Where(id => id != target), id => Assert.Equal(0, room.members[id].deadType));
		Assert.All(room.users, id => Assert.Equal(default(GameConst.GAMERESULT), room.members[id].gameResult));
	}

	// Two wolves and three others: the attack leaves as many wolves as humans, and the wolves win.
	[Fact]
	public void TheWolvesWinWhenTheAttackLeavesThemAsManyAsTheHumans()
	{
		Room room = Room.Start(false, CITIZEN, CITIZEN, HUNTER, WOLF, WOLF);
		int[] wolves = room.users.Where(id => room.members[id].realCharaId == WOLF).ToArray();
		int hunter = room.Holder(HUNTER);
		int target = room.Holder(CITIZEN), other = room.users.Last(id => room.members[id].realCharaId == CITIZEN);
		room.Night(2, (wolves[0], GameConst.TALENT_USE.RADE, target), (wolves[1], GameConst.TALENT_USE.RADE, target), (hunter, GameConst.TALENT_USE.GUARD, other));

		Assert.Equal((int)GameConst.DEADTYPE.WOLF, room.members[target].deadType);
		Assert.All(room.users, id => Assert.Equal(wolves.Contains(id) ? GameConst.GAMERESULT.WIN : GameConst.GAMERESULT.LOSE, room.members[id].gameResult));
	}

	/// <summary>A local room as the room scene builds it, with its roles dealt.</summary>
	class Room
	{
		const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		static bool booted;

		public RoomController controller;
		public Dictionary<int, RoomMemberObject> members;
		public List<int> users;

		public static Room Start(bool voteSameRandom, params int[] charaIds)
		{
			if (!booted) {
				booted = true;
				Boot(charaIds.Length);
			}
			UserRule.Instance.currentRule.SetRuleValue(GameConst.RULEID.VOTE_SAME_RANDOM, voteSameRandom ? 1 : 0);
			RoomController last = UnityEngine.Object.FindObjectOfType<RoomController>();
			SceneController.instance.NextScene(SceneController.SCENE.ROOM);
			Run(() => UnityEngine.Object.FindObjectOfType<RoomController>() is RoomController c && c != last, "the room scene");
			var room = new Room { controller = UnityEngine.Object.FindObjectOfType<RoomController>() };
			room.members = (Dictionary<int, RoomMemberObject>)typeof(RoomController).GetField("joinMember", ANY).GetValue(room.controller);
			Run(() => room.members.Count == charaIds.Length + 1, "the local members");
			room.users = room.members.Keys.Where(id => id > 0).ToList();
			typeof(RoomController).GetMethod("DecideCharacter", ANY).Invoke(room.controller, new object[] { charaIds });
			return room;
		}

		// Boots as the player does, then makes the local players as the lobby's player list does.
		static void Boot(int players)
		{
			NetworkSettings.serverUrl = GameServer.Server.Start(0).url;
			EngineLoop.Configure(Path.Combine(Path.GetTempPath(), "room-rules-" + Guid.NewGuid().ToString("N")));
			EngineLoop.Boot(typeof(RoomController).Assembly, "Boot");
			Run(() => EngineLoop.currentScene == "Title", "the title");
			TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.LOCAL);
			for (int i = 0; i < players; i++) {
				UserLocalUser.Instance.AddNewData(true);
			}
			UserRule.Instance.currentRule.SetPlayerNum(players);
		}

		static void Run(Func<bool> done, string what)
		{
			for (int frame = 0; !done(); frame++) {
				if (frame > 30 * 600) throw new TimeoutException("waited for " + what);
				EngineLoop.Frame();
			}
		}

		public int Holder(int charaId)
		{
			return users.First(id => members[id].realCharaId == charaId);
		}

		// The evening of a day: each vote as ExecVote takes it, then the end of the VOTE_END narration.
		public void Vote(int day, params (int voter, int target)[] votes)
		{
			SetDay(day);
			foreach (var v in votes) {
				members[v.voter].Vote(v.target, day);
			}
			EndNarration(GMNarration.STATE.VOTE_END);
		}

		// The night of a day: each choice as ExecTalent takes it, then the end of the TALENT_END narration.
		public void Night(int day, params (int user, GameConst.TALENT_USE use, int target)[] talents)
		{
			SetDay(day);
			foreach (var t in talents) {
				members[t.user].Talent(t.use, t.target, members[t.target].showGameName, day, members[t.user].createTalentParam());
			}
			EndNarration(GMNarration.STATE.TALENT_END);
		}

		// The day the room has counted to (_ShowStartDayLocal counts one a morning).
		void SetDay(int day)
		{
			typeof(RoomController).GetField("currentTurnDay", ANY).SetValue(controller, day);
		}

		// The narration ends as a tap on its last line ends it; what the room throws on the way is
		// only logged (SendMessage), so the log is watched.
		void EndNarration(GMNarration.STATE state)
		{
			var errors = new List<string>();
			Application.LogCallback watch = (text, stack, type) => {
				if (type == LogType.Exception || type == LogType.Error) errors.Add(text + " " + stack);
			};
			Application.logMessageReceived += watch;
			try {
				controller.GetComponentInChildren<GMNarration>().StartNavi(state);
				controller.gameObject.SendMessage("NaviProgress");
			} finally {
				Application.logMessageReceived -= watch;
			}
			Assert.Empty(errors);
		}
	}
}
