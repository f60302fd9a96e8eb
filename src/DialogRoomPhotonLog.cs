/*
 * Collects room diagnostics that other code pushes in, and writes one of four text views into a
 * single label when the dialog is opened. Callers fill the user table with AddUser and the turn
 * snapshot with SetCurrentTurn. They fill the pending and executed command lists with AddCommand
 * and AddExecCommand, and three raw line lists through the Add*LogText methods. Nothing is
 * rendered until OpenDialog runs, and it combines this stored state with live room values read
 * from JrPhotonUtility and TemporaryData. The two Clear methods reset only the command lists.
 */
using UnityEngine;

using System.Text;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class DialogRoomPhotonLog : DialogBase
{
	/// <summary>
	/// One row of the NORMAL view, keyed in userInfos by userId; deadDay is 0 when AddUser is
	/// called without it.
	/// </summary>
	private class UserInfo
	{
		public int userId;
		public string userName;
		public string showGameName;
		public bool watcher;
		public int deadDay;
		public UserInfo(int userId, string userName, string showGameName, bool watcher, int deadDay)
		{
			this.userId = userId;
			this.userName = userName;
			this.showGameName = showGameName;
			this.watcher = watcher;
			this.deadDay = deadDay;
		}
	}

	/// <summary>
	/// The two-argument constructor serves pending commands, leaving log null and sender 0; the
	/// four-argument one serves executed commands.
	/// </summary>
	private class CommandInfo
	{
		public int turnDay;
		public RoomController.STATE_GAME turnState;
		public string log;
		public int senderUserId;
		public CommandInfo(int turnDay, RoomController.STATE_GAME turnState)
		{
			this.turnDay = turnDay;
			this.turnState = turnState;
		}
		public CommandInfo(int turnDay, RoomController.STATE_GAME turnState, string log, int senderUserId)
		{
			this.turnDay = turnDay;
			this.turnState = turnState;
			this.log = log;
			this.senderUserId = senderUserId;
		}
		/// <summary>
		/// Day and state must both match, so day 3 in one state and day 3 in another state count as
		/// different commands.
		/// </summary>
		public bool IsEqual(int turnDay, RoomController.STATE_GAME turnState)
		{
			return this.turnDay == turnDay && this.turnState == turnState;
		}
	}

	/// <summary>
	/// Picks which block OpenDialog writes; any other value leaves the label empty.
	/// </summary>
	public enum SHOWTYPE
	{
		NORMAL = 0,
		EVENT = 1,
		STATE = 2,
		RPC = 3,
	}

	/// <summary>
	/// Holds only the latest entry per userId, because each AddUser call for an id replaces the
	/// whole entry.
	/// </summary>
	Dictionary<int, UserInfo> userInfos = new Dictionary<int, UserInfo>();
	int currentTurnDay = 0;
	RoomController.STATE_GAME currentGameState = RoomController.STATE_GAME.NONE;
	/// <summary>
	/// The reserve fields are only stored and printed in the status section; nothing here compares
	/// them with the current turn.
	/// </summary>
	int reserveTurnDay = 0;
	RoomController.STATE_GAME reserveGameState = RoomController.STATE_GAME.NONE;
	string reserveTurnDate = string.Empty;
	List<CommandInfo> commandInfos = new List<CommandInfo>();
	List<CommandInfo> execCommandInfos = new List<CommandInfo>();
	List<string> eventLogTexts = new List<string>();
	List<string> stateLogTexts = new List<string>();
	List<string> rpcLogTexts = new List<string>();

	[SerializeField]
	UILabel log;

	public void AddUser(int userId, string userName, string showGameName, bool watcher, int deadDay = 0)
	{
		if (userInfos.ContainsKey(userId))
		{
			// 二重登録ならエラーにならないように一旦削除する
			userInfos.Remove(userId);
		}
		userInfos.Add(userId, new UserInfo(userId, userName, showGameName, watcher, deadDay));
	}

	public void SetCurrentTurn(int currentTurnDay, RoomController.STATE_GAME currentGameState, int reserveTurnDay, RoomController.STATE_GAME reserveGameState, string reserveTurnDate)
	{
		this.currentTurnDay = currentTurnDay;
		this.currentGameState = currentGameState;
		this.reserveTurnDay = reserveTurnDay;
		this.reserveGameState = reserveGameState;
		this.reserveTurnDate = reserveTurnDate;
	}

	/// <summary>
	/// Keeps commandInfos free of duplicate day/state pairs. isAdd becomes true when a matching
	/// entry already exists, and only when it stays false is a new one appended, so first-seen
	/// order is kept. The check is a linear scan over the list.
	/// </summary>
	public void AddCommand(int commandTurnDay, RoomController.STATE_GAME commandTurnState)
	{
		bool isAdd = false;
		foreach (var obj in commandInfos)
		{
			if (obj.IsEqual(commandTurnDay, commandTurnState))
			{
				isAdd = true;
				break;
			}
		}
		if (isAdd == false)
		{
			commandInfos.Add(new CommandInfo(commandTurnDay, commandTurnState));
		}
	}
	public void ClearCommands()
	{
		commandInfos.Clear();
	}

	/// <summary>
	/// Unlike AddCommand there is no duplicate check; each call appends, and entries stay until
	/// ClearExecCommands runs.
	/// </summary>
	public void AddExecCommand(int commandTurnDay, RoomController.STATE_GAME commandTurnState, string log, int senderUserId)
	{
		execCommandInfos.Add(new CommandInfo(commandTurnDay, commandTurnState, log, senderUserId));
	}
	public void ClearExecCommands()
	{
		execCommandInfos.Clear();
	}

	/// <summary>
	/// Replaces rather than appends: the old lines are cleared and the given strings copied in, so
	/// later changes to the caller's list don't show here. The State and Rpc variants below follow
	/// the same rule.
	/// </summary>
	public void AddEventLogText(List<string> logTexts)
	{
		eventLogTexts.Clear();
		eventLogTexts.AddRange(logTexts);
	}
	public void AddStateLogText(List<string> logTexts)
	{
		stateLogTexts.Clear();
		stateLogTexts.AddRange(logTexts);
	}
	public void AddRpcLogText(List<string> logTexts)
	{
		rpcLogTexts.Clear();
		rpcLogTexts.AddRange(logTexts);
	}

	public void OpenDialog(SHOWTYPE showType)
	{
		StringBuilder builder = new StringBuilder();

		// Owner id and join count are read live from the room at open time, not from the stored
		// user table.
		int ownerId = JrPhotonUtility.GetRoomOwnerPlayerId();
		int joinPlayerCount = JrPhotonUtility.GetRoomJoinPlayer();

		if (showType == SHOWTYPE.NORMAL)
		{
			builder.AppendLine("----- 部屋情報 -----");
			builder.Append("参加数[GetRoomJoinPlayer]：");
			builder.AppendLine(joinPlayerCount.ToString());
			builder.AppendLine("----- 入室者 -----");
			// A user with id 5, name A, dead on day 2 and watching prints as "5 - A,dead=2 観戦";
			// the owner also gets the 作成者 marker. Ids of 0 or below are skipped.
			foreach (UserInfo info in userInfos.Values)
			{
				if (info.userId <= 0)
				{
					continue;
				}
				builder.Append(info.userId);
				builder.Append(" - ");
				builder.Append(info.userName);
				builder.Append(",dead=");
				builder.Append(info.deadDay);
				if (info.userId == ownerId)
				{
					builder.Append(" 作成者");
				}
				if (info.watcher)
				{
					builder.Append(" 観戦");
				}
				builder.AppendLine();
			}

			// This section appears only in list games. A permitted id already in userInfos prints
			// its name with the entry marker; otherwise the raw id is printed.
			if (TemporaryData.Instance.IsListGame())
			{
				builder.AppendLine("----- 招待 -----");
				int[] permitIds = JrPhotonUtility.GetRoomPermitIds();
				if (permitIds != null)
				{
					for (int i = 0; i < permitIds.Length; i++)
					{
						if (userInfos.ContainsKey(permitIds[i]))
						{
							builder.Append(userInfos[permitIds[i]].userName);
							builder.AppendLine("[入室]");
						}
						else
						{
							builder.Append("UserId=");
							builder.AppendLine(permitIds[i].ToString());
						}
					}
				}
			}

			builder.AppendLine("----- ブロック -----");
			int[] blockIds = JrPhotonUtility.GetRoomBlockList();
			// A null array leaves the section with its header and no rows; the NG list below
			// behaves the same way.
			if (blockIds != null)
			{
				for (int i = 0; i < blockIds.Length; i++)
				{
					builder.Append("UserId=");
					builder.AppendLine(blockIds[i].ToString());
				}
			}

			builder.AppendLine("----- NG -----");
			int[] ngIds = JrPhotonUtility.GetRoomNGUserList();
			if (ngIds != null)
			{
				for (int i = 0; i < ngIds.Length; i++)
				{
					builder.Append("UserId=");
					builder.AppendLine(ngIds[i].ToString());
				}
			}

			builder.AppendLine("----- 状況 -----");
			builder.AppendLine("roomId=" + TemporaryData.Instance.enterRoomId);
			builder.AppendLine("day=" + currentTurnDay + " state=" + currentGameState);
			builder.AppendLine("resday=" + reserveTurnDay + " resstate=" + reserveGameState);
			builder.AppendLine("resdate=" + reserveTurnDate);
			// Pending commands print as "day,state"; executed ones add log and sender to give
			// "day,state,log,sender".
			for (int i = 0; i < commandInfos.Count; i++)
			{
				builder.Append(commandInfos[i].turnDay);
				builder.Append(",");
				builder.AppendLine(commandInfos[i].turnState.ToString());
			}
			builder.AppendLine("----- 実行済み -----");
			for (int i = 0; i < execCommandInfos.Count; i++)
			{
				builder.Append(execCommandInfos[i].turnDay);
				builder.Append(",");
				builder.Append(execCommandInfos[i].turnState.ToString());
				builder.Append(",");
				builder.Append(execCommandInfos[i].log);
				builder.Append(",");
				builder.AppendLine(execCommandInfos[i].senderUserId.ToString());
			}
		}
		else if (showType == SHOWTYPE.EVENT)
		{
			builder.AppendLine("----- イベント -----");
			for (int i = 0; i < eventLogTexts.Count; i++)
			{
				builder.AppendLine(eventLogTexts[i]);
			}
		}
		else if (showType == SHOWTYPE.STATE)
		{
			builder.AppendLine("----- STATE -----");
			for (int i = 0; i < stateLogTexts.Count; i++)
			{
				builder.AppendLine(stateLogTexts[i]);
			}
		}
		else if (showType == SHOWTYPE.RPC)
		{
			builder.AppendLine("----- RPC -----");
			for (int i = 0; i < rpcLogTexts.Count; i++)
			{
				builder.AppendLine(rpcLogTexts[i]);
			}
		}

		// The label text is replaced in full on each open, so switching views never mixes
		// sections.
		log.text = builder.ToString();

		// The shade opens first, then the "All" child is activated to show the panel content.
		OpenShade();
		transform.Find("All").gameObject.SetActive(true);
	}
}
