/*
 * Fills one record row for a user from stored data and exposes sortValue for ordering rows. Set
 * chooses a layout by game type. Network games show the total score, wins and losses, and per-role
 * counts for the current game mode, read from Record. Local games show only the point total, read
 * from UserLocalUser. In any other mode nothing is filled in and sortValue stays 0.
 */
using UnityEngine;

/// <summary>
/// 成績データ表示
/// </summary>
public class ResultRecordObject : MonoBehaviour
{
    [SerializeField]
    private UIWidget frame;

    [SerializeField]
	private UITexture userIcon;

	[SerializeField]
	private UILabel userName;

    [SerializeField]
    private Transform forNetwork;

    [SerializeField]
	private UILabel totalScoreNetwork;

    [SerializeField]
	private UILabel totalCount;

    [SerializeField]
	private UILabel villageGameCount;

    [SerializeField]
	private UILabel wolfGameCount;

    [SerializeField]
	private UILabel otherGameCount;

    [SerializeField]
	private Transform forLocal;

    [SerializeField]
	private UILabel totalScore;

	private GameObject messageTarget;

	/// <summary>
	/// Set fills this with the score shown in the row, so sorting by it follows the displayed
	/// points.
	/// </summary>
	public int sortValue { get; private set; }
	
	private void Awake() {
    }

	/// <summary>
	/// messageTarget is stored first; everything else depends on the branch taken for the game
	/// type.
	/// </summary>
	public void Set(GameObject messageTarget, int userId) {
		this.messageTarget = messageTarget;
        // The two panels are switched together, so only the one matching the game type is visible.
        if (TemporaryData.Instance.IsNetworkGame()) {
			forNetwork.gameObject.SetActive(true);
			forLocal.gameObject.SetActive(false);
			SingletonMonoBehaviour<IconManager>.Instance.GetIcon(userId, Friend.Instance.GetFriendStatus(userId), userIcon, TemporaryData.Instance.IsListGame());
			Record.FriendRecord record = Record.Instance.GetFriendRecord(userId);
			userName.text = record.userName;
			// Every figure below is read for this same mode value.
			int gameMode = (int)TemporaryData.Instance.currentGameMode;
			totalScoreNetwork.text = record.GetScore(gameMode) + "pt";
			// Totals are written as wins followed by 勝 and losses followed by 敗, for example
			// 12勝3敗.
			totalCount.text = record.GetTotalCount(gameMode, Record.VALUE.NUM_WIN)+ "勝" + record.GetTotalCount(gameMode, Record.VALUE.NUM_LOSE) + "敗";
			// Each per-role count is padded to five places by Utility.getSpaceNumberString before
			// its 勝 or 敗 label. The same layout repeats for village, wolf and other roles.
			villageGameCount.text = Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.VILLAGE).numWin, 5) + "勝" + Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.VILLAGE).numLose, 5) + "敗";
			wolfGameCount.text = Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.WOLF).numWin, 5) + "勝" + Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.WOLF).numLose, 5) + "敗";
			otherGameCount.text = Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.MOB).numWin, 5) + "勝" + Utility.getSpaceNumberString(record.GetRecord(gameMode, (int)GameConst.GAMEROLE.MOB).numLose, 5) + "敗";
			sortValue = record.GetScore(gameMode);
        }
        else if (TemporaryData.Instance.IsLocalGame()) {
            forNetwork.gameObject.SetActive(false);
            forLocal.gameObject.SetActive(true);
            // Local rows read name, icon and points from UserLocalUser instead of Record.
            UserLocalUser.LocalUserData record = UserLocalUser.Instance.GetData(userId);
            userIcon.mainTexture = UserLocalUser.Instance.GetIcon(userId);
            userName.text = record.playerName;
            totalScore.text = record.point + "pt";
            sortValue = record.point;
        }
    }
}
