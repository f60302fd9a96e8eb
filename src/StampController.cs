/*
 * Shows a stamp picker with a row of group tabs and a grid of stamps for the selected group. Tabs
 * are built once from the master groups marked showflag, while stamps are rebuilt whenever the
 * group changes, reusing objects from a pool. Besides master groups, tabs can list the user's
 * history or the characters, players and remote users registered through the Add and Remove
 * methods. A tapped stamp closes the board, sends its group, id and a kind code to the message
 * target, and is added to the saved history; a chosen tab is saved as the latest group.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スタンプコントローラ
/// </summary>
public class StampController : RoomSelectController
{
    [SerializeField]
    protected Transform selectGroupArea;

    [SerializeField]
    protected NGUIScrollView selectGroupOffset;

    [SerializeField]
    private StampGroup prefabGroup;

    [SerializeField]
    private Transform groupRoot;

    [SerializeField]
    private Stamp prefabStamp;

    private int currentStampGroupId;
    private bool reloadHistory;

    private List<Stamp> poolStamps = new List<Stamp>();
    private List<Stamp> loadedStamps = new List<Stamp>();
    private Dictionary<int, StampGroup> loadedGroups = new Dictionary<int, StampGroup>();

    private Dictionary<int, StampCharacter> usedCharaList = new Dictionary<int, StampCharacter>();
    private Dictionary<int, StampPlayer> usedPlayerList = new Dictionary<int, StampPlayer>();
    private Dictionary<int, StampUser> usedUserList = new Dictionary<int, StampUser>();

    //--------------------------------------------------
    // パブリック関数
    //--------------------------------------------------
    public void OpenStampBoard(GameObject messageTarget,bool reload)
    {
        //グループの生成
        if (loadedGroups.Count == 0)
        {
            // offsetCount counts only shown groups, so tabs sit 75 units apart with no gaps; the
            // fourth shown tab (offsetCount 3) is at x -50.
            int offsetCount = 0;
            foreach (KeyValuePair<int, MasterStamp.MasterStampGroupData> groupData in MasterStamp.Instance.GetGroupList())
            {
                if (!groupData.Value.showflag)
                    continue;
                //問題無ければ生成
                StampGroup newGroup = null;
                newGroup = Instantiate(prefabGroup);
                newGroup.transform.parent = groupRoot;
                newGroup.transform.localScale = Vector3.one;
                newGroup.transform.localPosition = Vector3.right * (-275 + 75 * offsetCount);
                newGroup.Set(gameObject, groupData.Value.groupId);
                newGroup.GetComponent<NGUIDragScrollView>().scrollView = selectGroupOffset;
                // Every tab starts unhighlighted, and the current one is lit below or by
                // LoadStamps.
                newGroup.GetComponent<NGUIButton>().SetActive(false, true);
                newGroup.gameObject.SetActive(true);
                loadedGroups.Add(groupData.Value.groupId, newGroup);
                offsetCount++;
            }
        }

        // With reload set, a board left on the player or remote-user list is reset to 0, so the
        // next block loads it again instead of keeping the old rows.
        if (currentStampGroupId == (int)GameConst.STAMPGROUP.PLAYER_RECEIVE ||
            currentStampGroupId == (int)GameConst.STAMPGROUP.REMOTE_RECEIVE)
        {
            if (reload)
                currentStampGroupId = 0;
        }
        if (currentStampGroupId == 0)
        {
            // Group 0 means nothing is loaded. In that case the latest group saved in the history
            // is used, or LOCAL_GOOD when none is saved.
            int groupId = (UserStampHistory.Instance.latestGroupId > 0) ? UserStampHistory.Instance.latestGroupId : (int)GameConst.STAMPGROUP.LOCAL_GOOD;
            LoadStamps(groupId);
            loadedGroups[groupId].GetComponent<NGUIButton>().SetActive(true);
        }
        // After a stamp was sent, the history tab is reloaded. currentStampGroupId is cleared
        // first because LoadStamps returns early when asked for the group already loaded.
        if (reloadHistory && currentStampGroupId == (int)GameConst.STAMPGROUP.FROM_HISTORY)
        {
            reloadHistory = false;
            currentStampGroupId = 0;
            LoadStamps((int)GameConst.STAMPGROUP.FROM_HISTORY);
        }

        selectGroupArea.gameObject.SetActive(true);
        selectGroupOffset.gameObject.SetActive(true);
        OpenSelectBoard(messageTarget);
    }

    protected override void CallCloseSelectBoard()
    {
        selectGroupArea.gameObject.SetActive(false);
        selectGroupOffset.gameObject.SetActive(false);
        CloseSelectBoard("CallCloseStampBoard");
    }

    //--------------------------------------------------
    // プライベート関数
    //--------------------------------------------------
    private void LoadStamps(int loadGroupId)
    {
        // Asking for the loaded group does nothing, so a caller that needs a rebuild sets
        // currentStampGroupId to 0 first.
        if (loadGroupId == currentStampGroupId)
            return;

        currentStampGroupId = loadGroupId;
        foreach (StampGroup loadedGroup in loadedGroups.Values)
        {
            loadedGroup.GetComponent<NGUIButton>().SetActive(loadedGroup.groupId == currentStampGroupId, true);
        }

        // The scroll view goes back to its origin with no clip offset and its spring stopped, so a
        // new group does not keep the previous group's scroll position.
        selectScroll.transform.localPosition = Vector3.zero;
        selectScroll.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        selectScroll.DisableSpring();

        if (loadedStamps.Count > 0)
        {
            // Old stamps are cleared and pooled rather than destroyed, and createStampObject takes
            // them again.
            foreach (Stamp oldStamp in loadedStamps)
            {
                oldStamp.Clear();
                poolStamps.Add(oldStamp);
            }
            loadedStamps.Clear();
        }

        Stamp newStamp = null;
        if (loadGroupId == (int)GameConst.STAMPGROUP.FROM_HISTORY)//履歴からどうぞ
        {
            List<KeyValuePair<string, UserStampHistory.StampSet>> sortedList = UserStampHistory.Instance.GetSortedHistory();
            foreach (KeyValuePair<string, UserStampHistory.StampSet> historySet in sortedList)
            {
                int groupId = historySet.Value.stampGroup;
                int stampId = historySet.Value.stampId;
                string talkName = null;
                // History entries whose character, player or remote user is no longer registered
                // are skipped. Remote-user stamps carry the user's name as talkName.
                if (groupId == (int)GameConst.STAMPGROUP.CHARACTER_HEADER)
                {
                    if (!usedCharaList.ContainsKey(stampId))
                        continue;
                }
                else if (groupId == (int)GameConst.STAMPGROUP.PLAYER_RECEIVE)
                {
                    if (!usedPlayerList.ContainsKey(stampId))
                        continue;
                }
                else if (groupId == (int)GameConst.STAMPGROUP.REMOTE_RECEIVE)
                {
                    if (!usedUserList.ContainsKey(stampId))
                        continue;
                    talkName = usedUserList[stampId].userName;
                }
                newStamp = createStampObject();
                newStamp.Set(gameObject, groupId, stampId, talkName);
                loadedStamps.Add(newStamp);
            }
        }
        else if (loadGroupId == (int)GameConst.STAMPGROUP.CHARACTER_HEADER)//キャラり一覧
        {
            foreach (StampCharacter chara in usedCharaList.Values)
            {
                int stampId = chara.charaId;
                newStamp = createStampObject();
                newStamp.Set(gameObject, loadGroupId, stampId, null);
                loadedStamps.Add(newStamp);            
            }
        }
        else if (loadGroupId == (int)GameConst.STAMPGROUP.PLAYER_RECEIVE)//ユーザー一覧
        {
            foreach (StampPlayer player in usedPlayerList.Values)
            {
                // This tab lists local players first and then remote users, each stamp tagged with
                // its own group so a tap reports the right kind.
                int groupId = (int)GameConst.STAMPGROUP.PLAYER_RECEIVE;
                int stampId = player.playerId;
                newStamp = createStampObject();
                newStamp.Set(gameObject, groupId, stampId, null);
                loadedStamps.Add(newStamp);
            }
            foreach (StampUser user in usedUserList.Values)
            {
                int groupId = (int)GameConst.STAMPGROUP.REMOTE_RECEIVE;
                int stampId = user.userId;
                newStamp = createStampObject();
                newStamp.Set(gameObject, groupId, stampId, user.userName);
                loadedStamps.Add(newStamp);
            }
        }
        else//通常
        {
            // Any other group comes from the master list for that id.
            List<int> stampList = MasterStamp.Instance.GetGroupStampList(loadGroupId);
            foreach (int stampId in stampList)
            {
                newStamp = createStampObject();
                newStamp.Set(gameObject, loadGroupId, stampId, null);
                loadedStamps.Add(newStamp);
            }
        }
    }

    /**
     * スタンプオブジェクトの生成
     */
    private Stamp createStampObject()
    {
        Stamp newStamp = null;
        if (poolStamps.Count > 0)
        {
            newStamp = poolStamps[0];
            poolStamps.RemoveAt(0);
        }
        else
        {
            newStamp = Instantiate(prefabStamp);
        }
        // Position comes from loadedStamps.Count, so each caller must add the stamp to
        // loadedStamps before creating the next one. Stamps run six per row, 106 apart and 126
        // down: count 8 lands at x -53, y -126.
        int count = loadedStamps.Count;
        newStamp.transform.parent = selectRoot;
        newStamp.transform.localScale = Vector3.one;
        newStamp.transform.localPosition = Vector3.right * (-265 + 106 * (count % 6)) + Vector3.down * (126 * (count / 6));
        newStamp.GetComponent<NGUIDragScrollView>().scrollView = selectScroll;
        newStamp.gameObject.SetActive(true);
        return newStamp;
    }

    private void OnTapGroupSelect(StampGroup pushGroup)
    {
        // Taps are ignored until the open tween has finished. The picked group is saved as the
        // latest, so a board opened later with nothing loaded starts on it.
        if (!enableSelect)
            return;
        LoadStamps(pushGroup.groupId);
        UserStampHistory.Instance.SetLatestGroupId(pushGroup.groupId);
        UserStampHistory.Instance.Save();
    }

    /**
     * スタンプ選択
     */
    private void OnTapStampSelect(Stamp pushStamp)
    {
        if (!enableSelect)
            return;
        CallCloseSelectBoard();
        if (pushStamp.stampId > 0)
        {
            // The third value is a kind code from the first test that holds: 2 for groups at or
            // above CHARACTER_ID, then 4, 5 or 6 for the character, player and remote-user lists,
            // and 0 otherwise.
            int[] ret = new int[]{
                pushStamp.stampGroup,
                pushStamp.stampId,
                (pushStamp.stampGroup >= (int)GameConst.STAMPGROUP.CHARACTER_ID ? 2 :
                 pushStamp.stampGroup == (int)GameConst.STAMPGROUP.CHARACTER_HEADER ? 4 :
                 pushStamp.stampGroup == (int)GameConst.STAMPGROUP.PLAYER_RECEIVE ? 5 :
                 pushStamp.stampGroup == (int)GameConst.STAMPGROUP.REMOTE_RECEIVE ? 6 :
                0 )
            };
            messageTarget.SendMessage("CallSelectStampBoard", ret);
            // This marks the history tab for a rebuild on the next open, then stores the stamp
            // with the current time in seconds and saves.
            reloadHistory = true;
            UserStampHistory.Instance.AddHistory(pushStamp.stampGroup, pushStamp.stampId, Utility.getSeconds());
            UserStampHistory.Instance.Save();
        }
    }

    /**
     * 利用可能なキャラクター追加
     */
    public void AddCharacter(int charaId)
    {
        // A repeated id is ignored, so each character gets one stamp in the character list.
        if (!usedCharaList.ContainsKey(charaId))
            usedCharaList.Add(charaId, new StampCharacter(charaId));
    }
    public int GetCharacter(int stampId)
    {
        // Returns the charaId stored under this key; an unknown key throws KeyNotFoundException
        // from the dictionary indexer.
        return usedCharaList[stampId].charaId;
    }

    /**
     * 利用可能なユーザー追加
     */
    public void AddPlayer(int playerId)
    {
        if (!usedPlayerList.ContainsKey(playerId))
            usedPlayerList.Add(playerId, new StampPlayer(playerId));
    }

    public void RemovePlayer(int playerId)
    {
        // Removing an unknown id does nothing. A removed player's history entries are skipped when
        // the history tab is next built.
        if (usedPlayerList.ContainsKey(playerId))
            usedPlayerList.Remove(playerId);
    }

    /**
     * オンラインスタンプ対象
     */
    public void AddUser(int userId, string userName)
    {
        // A user added again keeps the first name given.
        if (!usedUserList.ContainsKey(userId))
            usedUserList.Add(userId, new StampUser(userId, userName));
    }
    public void RemoveUser(int userId)
    {
        if (usedUserList.ContainsKey(userId))
            usedUserList.Remove(userId);
    }

    //--------------------------------------------------
    // 内部クラス
    //--------------------------------------------------
    public class StampUser
    {
        /// <summary>
        /// Holds a remote user's id and the name shown as talkName on their stamps; both are set
        /// only by the constructor.
        /// </summary>
        public int userId { get; private set; }
        public string userName { get; private set; }
        public StampUser(int userId, string userName)
        {
            this.userId = userId;
            this.userName = userName;
        }
    }

    public class StampPlayer
    {
        public int playerId { get; private set; }
        public StampPlayer(int playerId)
        {
            this.playerId = playerId;
        }
    }

    public class StampCharacter
    {
        public int charaId { get; private set; }
        public StampCharacter(int charaId)
        {
            this.charaId = charaId;
        }
    }
}
