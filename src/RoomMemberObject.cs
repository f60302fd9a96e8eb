/*
 * Represents one room member as a MonoBehaviour that holds that member's game state and drives the
 * NGUI widgets around the member's icon. Set, or LoadSaveData when resuming, fills the identity
 * and per-game collections and then calls SetShowDatas to rebuild the visuals from that state.
 * Game flow then calls setters such as SetChara, MemRole, Vote, Talent and SetDead, while the
 * fortune, kenja and psychic readers look up MasterCharacter rows by the recorded role for a day
 * to pick label keys and colours. GetSaveData and LoadSaveData serialise the same fields in the
 * same order, and taps on the icon are forwarded to messageTarget through SendMessage.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RoomMemberObject : MonoBehaviour
{
    [SerializeField]
    private Transform iconAll;
    [SerializeField]
    private UITexture iconTex;
    [SerializeField]
    private UISprite iconFrame;
    [SerializeField]
    private UILabel viewname;
    [SerializeField]
    private RoomMemberCharaInfos role;
    [SerializeField]
    private RoomMemberCharaInfos subRole;
    [SerializeField]
    private RoomMemberCharaInfos resultFortune;
    [SerializeField]
    private RoomMemberCharaInfos commingOut;
    [SerializeField]
    private Transform deadAll;
    [SerializeField]
    private UITexture deadText;
    [SerializeField]
    private Transform deadEffectExecute;
    [SerializeField]
    private Transform deadEffectRade;
    [SerializeField]
    private Transform deadEffectSibou;
    [SerializeField]
    private Transform enableSelect;
    [SerializeField]
    private GameObject markOutbreak;
    [SerializeField]
    private GameObject markPresent;
    [SerializeField]
    private GameObject markDogOwner;
    [SerializeField]
    private GameObject markNeedle;
    [SerializeField]
    private GameObject markWraith;
    [SerializeField]
    private Transform localCount;
    [SerializeField]
    private UILabel label_localCount;
    [SerializeField]
    private UIWidget sp_localCount;

    private string viewnameText;
    private bool setWolfTexToLieWolf = false;

    /// <summary>
    /// Receives "OnTapMemberSelect"; Set or LoadSaveData must assign it before the first tap
    /// reaches OnTapSelect.
    /// </summary>
    private GameObject messageTarget;
    /// <summary>
    /// Home local position that FrameIn returns to; it stays Vector3.zero until SetOrgPosition is
    /// called.
    /// </summary>
    private Vector3 orgPosition;
    [HideInInspector]
    public float efProgress;

    /// <summary>
    /// Day stored by ElderDead; flagIsHumanForFortune compares it with the checked day, and 0 means
    /// it never happened.
    /// </summary>
    private int elderDeadDay;
    /// <summary>
    /// Reference count of callers that want the role label visible: ShowRole adds one, HideRole
    /// removes one.
    /// </summary>
    private int showRoleCount;
    /// <summary>
    /// Depth offset last applied by AddNguiOffset, kept so that ClearNguiOffset can subtract
    /// exactly the same amount.
    /// </summary>
    private int addOffset;

    /// <summary>
    /// Snapshot of mark visibility taken when ShowIcon(false) hides the icon, so that
    /// ShowIcon(true) can restore it.
    /// </summary>
    private bool tmpShowMarkPresent;
    private bool tmpShowMarkOutbreak;
    private bool tmpShowMarkNeedle;
    private bool tmpShowMarkWraith;
    private bool tmpShowMarkDogOwner;
    private bool tmpShowMarkResultFortune;

    private float objectScale = 1.0f;

    public bool selectable = true;

    private void Awake()
    {
        // An empty first action is registered so that a tap by anyone reaches OnTapSelect; this
        // component requires a MyInputDetector on the same GameObject.
        MyInputDetector inputDetector = GetComponent<MyInputDetector>();

        // 誰が押しても選択できるように、中身を空にしてるだけです
        inputDetector.EntryTapAction(() => {}, OnTapSelect);
    }

    private void OnTapSelect()
    {
        // Taps are ignored while SetSelectable has cleared this flag. DontRequireReceiver keeps
        // the send from logging an error when messageTarget has no handler.
        if (selectable == true)
        {
            messageTarget.SendMessage("OnTapMemberSelect", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    // 生成直後
    public void Set(GameObject messageTarget, int userId, int playerId, int hopeCharaId, int hopeSubCharaId, string userName, string encodeRecordData)
    {
        // Stores the inputs that only this entry point receives, then delegates to the private
        // Set, which resets all per-game state.
        this.messageTarget = messageTarget;
        this.userName = userName;

        this.hopeCharaId = hopeCharaId;
        this.hopeSubCharaId = hopeSubCharaId;

        Set(userId, playerId, encodeRecordData);
    }

    private void Set(int userId, int playerId, string encodeRecordData)
    {
        // Resets every per-game collection and flag, so reusing the object for a new member starts
        // clean. deadTypeForRivive copies deadType after deadType is zeroed, so it is also 0.
        this.userId = userId;
        this.playerId = playerId;
        deleteFlag = false;
        deadType = 0;
        deadTypeForRivive = deadType;
        deadSuspendedStatus = GameConst.SUSPENDDEADSTATUS.NONE;
        voteTargetUserId = new Dictionary<int, int>();
        talentTargetList = new Dictionary<int, TalentInfo>();
        talentDoneList = new Dictionary<GameConst.EXTALENTKEY, int>();
        talentLieWolfList = new List<int>();
        haveHolyGuard = false;
        haveMikoGuard = false;
        dokusaiCODay = 0;
        themeList = new Dictionary<int, string>();
        themeWordClear = false;
        wraithCopyDay = 0;
        copiedByWraith = false;
        this.encodeRecordData = encodeRecordData;

        // Runs last because it reads playerId, userId, deadType and deadDay, which must already be
        // set.
        SetShowDatas();
    }

    public void SetDelete()
    {
        deleteFlag = true;
    }

    // 表示の初期化
    private void SetShowDatas()
    {
        // Reapplies objectScale, shows the current name and icon, hides all label overlays and
        // redraws the death overlay through SetDead with the stored values, without changing them.
        transform.localScale = Vector3.one * objectScale;
        viewname.text = showGameName;
        SetIcon(playerId);
        role.gameObject.SetActive(false);
        subRole.gameObject.SetActive(false);
        resultFortune.gameObject.SetActive(false);
        commingOut.gameObject.SetActive(false);
        SetDead(deadType, deadDay, true);
        enableSelect.gameObject.SetActive(false);
        localCount.gameObject.SetActive(false);
    }

    public void SetIcon(int playerId)
    {
        // The first argument tells the helper whether this member is the local user. The last
        // argument is passed through as 100.
        JrUtility.SetRectPlayerIcon(userId == UserStatus.Instance.id_user, userId, playerId, iconTex, iconFrame, 100);
    }

    public void SetIndex(int index)
    {
        this.index = index;
    }

    public int userId { get; private set; }
    public string userName { get; private set; }
    public int playerId { get; private set; }
    public int index { get; private set; }

    public bool deleteFlag { get; private set; }

    // 死因
    public int deadType { get; private set; }
    /// <summary>
    /// Keeps the death cause from before Revival, so SetSelectable can still show the death overlay
    /// after deadType is cleared; EndNight resets it to 0.
    /// </summary>
    public int deadTypeForRivive { get; private set; }
    public int deadDay { get; private set; }
    public GameConst.SUSPENDDEADSTATUS deadSuspendedStatus { get; private set; }

    public int timeShortCutDay { get; private set; }
    public int timeExtentDay { get; private set; }

    // ネガティブチェック
    public bool ng { get; private set; }

    // ゲーム結果（これでリザルト画面でアイコンの前景色を変える）
    public GameConst.GAMERESULT gameResult { get; private set; }

    // 勝ちカウントを増やすかどうか（退席や締め出されると増えない）
    public bool addWin { get; private set; }
    /// <summary>
    /// Kept separate from addWin, which only SetResult assigns.
    /// </summary>
    public bool addWinReserve { get; private set; }

    public string encodeRecordData { get; private set; }

    // resources

    public int iconWidth
    {
        get
        {
            return iconTex.width;
        }
    }

    // positions
    public Vector3 iconPosition
    {
        get
        {
            return iconAll.transform.position;
        }
    }

    // 希望役職
    public int hopeCharaId { get; private set; }
    public int hopeSubCharaId { get; private set; }


    // キャラIDグループ
    // 実配役
    public int realCharaId { get; private set; }
    public int charaBaddyUserId { get; private set; }
    public int charaBaddyGroup { get; private set; }
    // 実配役サブ
    public int subCharaId { get; private set; }
    public int subCharaBaddyUserId { get; private set; }
    public int subCharaBaddyGroup { get; private set; }

    /// <summary>
    /// Maps a turn day to the realCharaId recorded by MemRole on that day. Key 0 holds the starting
    /// role that startCharaId and ShowFirstRole read directly.
    /// </summary>
    Dictionary<int, int> memCharaIds = new Dictionary<int, int>();

    // 最初の役職
    public int startCharaId
    {
        // Indexes key 0 directly, so it throws KeyNotFoundException unless MemRole(0) ran first;
        // GetFirstCharaId falls back to realCharaId instead.
        get
        {
            return memCharaIds[0];
        }
    }
    public int startActCharaid
    {
        get
        {
            return MasterCharacter.Instance.GetData(startCharaId).actCharaId;
        }
    }

    // 行動時キャラ（役職）
    public int actCharaId
    {
        get
        {
            return MasterCharacter.Instance.GetData(realCharaId).actCharaId;
        }
    }

    // 聖なる結界
    public bool haveHolyGuard { get; private set; }

    // 巫女のお守り
    public bool haveMikoGuard { get; private set; }

    // 毒妻が呪いをかけた日
    public int dokusaiCODay { get; private set; }

    // 宣言したお題（プレイヤーとの対話で）
    public Dictionary<int, string> themeList { get; private set; }
    public bool themeWordClear { get; private set; }

    public bool isPresented
    {
        get
        {
            // True once Present has recorded a day under PRESENT, whatever that day is.
            return talentDoneList.ContainsKey(GameConst.EXTALENTKEY.PRESENT);
        }
    }

    public bool isOutbreaked
    {
        get
        {
            return talentDoneList.ContainsKey(GameConst.EXTALENTKEY.OUTBREAK);
        }
    }

    public bool isAttackOnce
    {
        get
        {
            // Inverted: true until SetAttackButAlive has stored an ATTACK_BUT_ALIVE entry.
            return !talentDoneList.ContainsKey(GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE);
        }
    }

    public int doneNeedleDay
    {
        get
        {
            // Returns the day stored by SetNeedle, or 0 when there is none; ElderDead removes the
            // entry, which also makes this return 0.
            if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.NEEDLE))
            {
                return talentDoneList[GameConst.EXTALENTKEY.NEEDLE];
            }
            return 0;
        }
    }
    public bool isWraithTarget
    {
        get
        {
            // Needs both the key and a day of at least 1. CopiedByWraith stores 0, so a copied
            // member reads false even though the key is present.
            return talentDoneList.ContainsKey(GameConst.EXTALENTKEY.WRAITH_SET) && talentDoneList[GameConst.EXTALENTKEY.WRAITH_SET] >= 1;
        }
    }
    public int wraithCopyDay { get; private set; }
    public bool copiedByWraith { get; private set; }

    // 怪盗された場合、気配は残ってるから、その表示用で利用
    public bool isStealedButShowRemain { get; private set; }

    // 飼い主ユーザID(犬用)
    public int dogOwnerUserId
    {
        // Reads the day-1 entry that SetDogOwner writes. ElderDead sets its execParam to -1, which
        // fails the >= 0 test, so the owner then reads as 0.
        get
        {
            if (talentTargetList.ContainsKey(1) && talentTargetList[1].useTalent1.useTalentId == GameConst.TALENT_USE.DOG_OWNER && talentTargetList[1].useTalent1.execParam >= 0)
            {
                return talentTargetList[1].useTalent1.targetUserId;
            }
            return 0;
        }
    }

    // 議論でのコメントフラグ
    public bool flagComment { get; private set; }

    // 投票先格納
    public Dictionary<int, int> voteTargetUserId { get; private set; }

    // 能力発動先格納
    public GameConst.TALENT_MASTER realTalentId
    {
        // A realCharaId of 0, meaning no role has been set yet, returns NONE without a master
        // lookup.
        get
        {
            if (realCharaId == 0)
            {
                return GameConst.TALENT_MASTER.NONE;
            }
            return MasterCharacter.Instance.GetData(realCharaId).talentId;
        }
    }
    public Dictionary<int, TalentInfo> talentTargetList { get; private set; }

    // その他発動済み能力リスト（ペンダント系とか）
    public Dictionary<GameConst.EXTALENTKEY, int> talentDoneList { get; private set; }

    // 人狼騙しリスト
    public List<int> talentLieWolfList { get; private set; }

    // 能力成功率（妖狐用）
    public int rateTalentSuccess
    {
        // Counts only day entries whose first talent has both a talent id and a target. Of those,
        // execParam > 0 counts as a success. Example: three such entries with execParam 1, 0, 1
        // give 2 * 100 / 3 = 66 by integer division.
        get
        {
            int frequency = 0;
            int succcess = 0;
            foreach (TalentInfo info in talentTargetList.Values)
            {
                if (info.useTalent1.useTalentId > 0 && info.useTalent1.targetUserId > 0)
                {
                    frequency++;
                    if (info.useTalent1.execParam > 0)
                    {
                        succcess++;
                    }
                }
            }
            if (frequency == 0)
            {
                // 未使用の場合は、50%を返す
                return 50;
            }
            return succcess * 100 / frequency;
        }
    }

    // 名前
    public string playerName
    {
        get
        {
            return MasterPlayer.Instance.GetData(playerId).playerName;
        }
    }

    // 陣営（実配役）
    public int realGroupId
    {
        get
        {
            return MasterCharacter.Instance.GetData(realCharaId).groupId;
        }
    }

    // 陣営（行動時役職）
    public int actGroupId
    {
        get
        {
            return MasterCharacter.Instance.GetData(actCharaId).groupId;
        }
    }

    /// <summary>
    /// Returns 0 without a master lookup when no sub role is assigned.
    /// </summary>
    public int subGroupId
    {
        get
        {
            if (subCharaId > 0)
            {
                return MasterCharacter.Instance.GetData(subCharaId).groupId;
            }
            return 0;
        }
    }


    public string showGameName
    {
        get
        {
            // For these three ids the name comes from userName instead of the MasterPlayer table;
            // any other id uses playerName.
            if (playerId == 1001)
            {
                // playerIdが1001の場合は名無しなので、必ずuserNameに入っています
                return userName;
            }
            else if (playerId == 2001)
            {
                // playerIdが2001の場合は新米乗っ取りなので、userNameに入っています
                return userName;
            }
            else if (playerId == 0)
            {
                // まさかプレイヤーIDが0になることはないと思うが、念の為場合分け
                return userName;
            }

            return playerName;
        }
    }

    // ============== Set ==============

    // 希望役職セット
    public void SetHopeChara(int charaId, int subCharaId)
    {
        this.hopeCharaId = charaId;
        this.hopeSubCharaId = subCharaId;
    }

    // 実行キャラセット
    public void SetChara(int charaId)
    {
        // The id is stored even when it is 0, but the label is only updated for positive ids.
        // SetChara does not activate the role label; ShowRole does.
        this.realCharaId = charaId;

        if (charaId > 0)
        {
            // The label text key comes from SPNAME_CHARATEXT at index charaId, and the alternate
            // colour is used when the role's group is 2.
            role.Set(GameConst.SPNAME_CHARATEXT[charaId]);
            role.SetColor(MasterCharacter.Instance.GetData(charaId).groupId == 2);
            // Roles whose resultWolf is 7, or whose talent is WOLF_RIVIVE, start with a RESERVE
            // suspended-death status. SetSelectable and ElderDead later react to that status.
            if (MasterCharacter.Instance.GetData(charaId).resultWolf == 7 || 
                MasterCharacter.Instance.GetData(charaId).talentId == GameConst.TALENT_MASTER.WOLF_RIVIVE)
            {
                SetSuspendDead(GameConst.SUSPENDDEADSTATUS.RESERVE);
            }
        }
    }
    public void SetBuddy(int userId, int group)
    {
        charaBaddyUserId = userId;
        charaBaddyGroup = group;
    }
    public void SetSubBuddy(int userId, int group)
    {
        subCharaBaddyUserId = userId;
        subCharaBaddyGroup = group;
    }

    // 怪盗されたセット
    // 怪盗猫の場合と、占い師が黒陣営に怪盗が盗まれた時の場合もココからセット
    public void StealChara(int charaId, int buddyUserId, int buddyGroup, Dictionary<int, TalentInfo> copyTalentTargetList)
    {
        // Takes over the role, the buddy and a copy of the source's talent targets, replacing this
        // member's own target history.
        SetChara(charaId);
        SetBuddy(buddyUserId, buddyGroup);
        copyTalenTarget(copyTalentTargetList);
    }
    // 怪盗されましたセット
    public void StealedChara()
    {
        // Removes any existing entry first, because Dictionary.Add throws on a duplicate key.
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.STEAL))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.STEAL);
        }
        talentDoneList.Add(GameConst.EXTALENTKEY.STEAL, 1);

        // 村人としてしか表示されない
        SetChara(1);
        // Marks the talent history as hidden-pending; AdjustStealed clears it later.
        isStealedButShowRemain = true;
    }

    public void AdjustStealed()
    {
        // 妖狐で怪盗猫に狙われて、能力を使っていて、怪盗猫がデイリーボーナスを使っていたら、
        // 妖狐の能力実行結果が占い師のモノだと怪盗猫プレイヤーに見えるので、隠す
        Debug.Log(showGameName + " AdjustStealed");
        // Runs only once after a steal: the talent targets and buddy are wiped and the flag is
        // cleared, so a second call does nothing.
        if (isStealedButShowRemain)
        {
            talentTargetList.Clear();
            charaBaddyUserId = 0;
            isStealedButShowRemain = false;
        }
    }

    // 仙人
    public void UpgradeFortune()
    {
        // 仙人
        SetChara(3);
    }

    // 幽霊コピーセット
    public void CopyChara(int turnDay, int charaId, int buddyUserId, int buddyGroup, Dictionary<int, TalentInfo> copyTalentTargetList)
    {
        // Same steps as StealChara, plus the day of the copy in wraithCopyDay.
        SetChara(charaId);
        SetBuddy(buddyUserId, buddyGroup);
        copyTalenTarget(copyTalentTargetList);
        wraithCopyDay = turnDay;
    }
    void copyTalenTarget(Dictionary<int, TalentInfo> org)
    {
        // Builds a new dictionary instead of keeping the caller's, filling it with TalentInfo.Copy
        // of each entry.
        talentTargetList = new Dictionary<int, TalentInfo>();
        foreach (int key in org.Keys)
        {
            talentTargetList.Add(key, TalentInfo.Copy(org[key]));
        }
    }


    // キャラセット
    public void SetSubChara(int subCharaId)
    {
        this.subCharaId = subCharaId;
    }

    // 結果セット
    public void SetResult(GameConst.GAMERESULT gameResult, bool addWin)
    {
        this.gameResult = gameResult;
        this.addWin = addWin;
    }
    public void SetReserveWin()
    {
        addWinReserve = true;
    }

    // 恋人マーク表示
    public void ShowKoibitoMark(bool active)
    {
        // Nothing is shown or hidden unless a sub role exists. The label key is fixed at
        // SPNAME_CHARATEXT index 23.
        if (subCharaId > 0)
        {
            subRole.Set(GameConst.SPNAME_CHARATEXT[23]);
            subRole.gameObject.SetActive(active);
        }
    }


    // ============== 役職系 ==============

    public void ShowRole(int forceCharaId = 0)
    {
        // A positive forceCharaId replaces realCharaId for this display only; the stored role is
        // not changed.
        int charaId = realCharaId;
        if (forceCharaId > 0)
        {
            charaId = forceCharaId;
        }
        role.Set(GameConst.SPNAME_CHARATEXT[charaId]);
        role.SetColor(MasterCharacter.Instance.GetData(charaId).groupId == 2);
        role.gameObject.SetActive(true);
        // Hides the fortune label whenever the role label is shown. With NONE the text resolves to
        // an empty string.
        ShowFortune(GameConst.TALENT_USE.NONE, 0, false);

        // カウント増加
        showRoleCount++;
    }
    public void ShowFirstRole()
    {
        // Uses memCharaIds[0] directly, so it throws if MemRole(0) was never called.
        ShowRole(memCharaIds[0]);
    }
    public void ShowLastRole()
    {
        ShowRole(realCharaId);
    }
    public void HideRole()
    {
        // カウント減少
        showRoleCount--;
        // The label stays visible while any ShowRole call is still unmatched. Example: two
        // ShowRole calls and one HideRole leave the count at 1, so the label stays on.
        role.gameObject.SetActive(showRoleCount > 0);
    }

    // 死後の判定用に役職メモ
    public void MemRole(int memoryTurnDay)
    {
        // Records realCharaId for the given day and overwrites an earlier record for the same day,
        // so the last call on a day wins.
        if (!memCharaIds.ContainsKey(memoryTurnDay))
        {
            memCharaIds.Add(memoryTurnDay, realCharaId);
        }
        memCharaIds[memoryTurnDay] = realCharaId;
    }

    // メモした配役取得
    public int GetFirstCharaId()
    {
        return GetRecordCharaId(0);
    }
    public int GetRecordCharaId(int targetTurnDay)
    {
        // Days without a record fall back to the current realCharaId. Every day-based reader
        // below, including the fortune, kenja and psychic ones, resolves its role here.
        if (memCharaIds.ContainsKey(targetTurnDay))
        {
            return memCharaIds[targetTurnDay];
        }
        return realCharaId;
    }
    public int GetRecordActCharaid(int targetTurnDay = 0)
    {
        return MasterCharacter.Instance.GetData(GetRecordCharaId(targetTurnDay)).actCharaId;
    }

    // メモして全キャラ取得
    public List<int> GetAllCharaIds()
    {
        // Collects each recorded role once, in dictionary enumeration order, and then appends the
        // current role if it is not already in the list.
        List<int> resultList = new List<int>();
        foreach (int key in memCharaIds.Keys)
        {
            int charaId = memCharaIds[key];
            if (!resultList.Contains(charaId))
            {
                resultList.Add(charaId);
            }
        }
        if (!resultList.Contains(realCharaId))
        {
            resultList.Add(realCharaId);
        }
        return resultList;
    }

    // メモした配役の能力ID
    public GameConst.TALENT_MASTER GetRecordTalentId(int targetTurnDay)
    {
        return MasterCharacter.Instance.GetData(GetRecordCharaId(targetTurnDay)).talentId;
    }

    public int copiedCharaId(int turnDay)
    {
        int charaId = GetRecordCharaId(turnDay);
        return JrUtility.revisionCopyCharaId(charaId);
    }

    // ============== 占系 ==============

    // ===== フォーチュン =====

    // 文字列取得
    public string GetFortuneString(GameConst.TALENT_USE checkTalentId, int targetTurnDay, int talentParam)
    {
        // The overload with -1 as talentResult means "derive from the recorded role for
        // targetTurnDay" instead of using a stored result.
        return GetFortuneString(checkTalentId, targetTurnDay, talentParam, -1);
    }
    public string GetFortuneString(GameConst.TALENT_USE checkTalentId, int targetTurnDay, int talentParam, int talentResult)
    {
        // Each branch either uses a stored result (talentResult >= 0) or recomputes it from the
        // recorded role for targetTurnDay. Unmatched talent ids return an empty string.
        if (checkTalentId == GameConst.TALENT_USE.FORTUNE)
        {
            if (talentResult >= 0)
            {
                return strIsHumanForFortuneFromResult(talentResult);
            }
            return strIsHumanForFortune(targetTurnDay);
        }
        else if (checkTalentId == GameConst.TALENT_USE.PSYCHIC)
        {
            if (talentResult >= 0)
            {
            }
            else
            {
                return strIsHumanForPsychic(targetTurnDay);
            }
        }
        else if (checkTalentId == GameConst.TALENT_USE.KENJA ||
                 checkTalentId == GameConst.TALENT_USE.YOUJUTU)
        {
            if (talentResult >= 0)
            {
                return GameConst.SPNAME_CHARATEXT[talentResult];
            }
            return GameConst.SPNAME_CHARATEXT[charaIdForKenja(targetTurnDay)];
        }
        else if (checkTalentId == GameConst.TALENT_USE.WOLF_INTELI)
        {
            if (talentResult >= 0)
            {
                return GameConst.SPNAME_CHARATEXT[talentResult];
            }
            return GameConst.SPNAME_CHARATEXT[charaIdForKenrow(targetTurnDay)];
        }
        else if (checkTalentId == GameConst.TALENT_USE.FORTUNE_FAKE)
        {
            // A fake fortune always returns this one key, whatever the target's role is.
            return "txt_urni_jinrodenai";
        }
        else if (checkTalentId == GameConst.TALENT_USE.FORTUNE_FOX)
        {
            // talentParam decides whether the fox reading happens: 1 yields the normal fortune
            // text, and any other value yields a failure key.
            if (talentResult >= 0)
            {
                return strIsHumanForFortuneFoxFromResult(talentParam, talentResult);
            }
            return strIsHumanForFortuneFox(targetTurnDay, talentParam);
        }
        return string.Empty;
    }

    // 色がついた方に文字色が変わる
    public bool GetFortuneColorIsHuman(GameConst.TALENT_USE checkTalentId, int targetTurnDay, int talentParam)
    {
        return GetFortuneColorIsHuman(checkTalentId, targetTurnDay, talentParam, -1);
    }
    public bool GetFortuneColorIsHuman(GameConst.TALENT_USE checkTalentId, int targetTurnDay, int talentParam, int talentResult)
    {

        // Returns whether the reading counts as human; ShowFortune inverts this to choose the
        // alternate colour. Unmatched ids count as human.
        if (checkTalentId == GameConst.TALENT_USE.FORTUNE)
        {
            if (talentResult >= 0)
            {
                // A stored fortune result of 1 is the only non-human value, which matches
                // IsHumanForFortune.
                return talentResult != 1;
            }
            return IsHumanForFortune(targetTurnDay);
        }
        else if (checkTalentId == GameConst.TALENT_USE.PSYCHIC)
        {
            if (talentResult >= 0)
            {
                return (talentResult == 0);
            }
            return IsHumanForPsychic(targetTurnDay);
        }
        else if (checkTalentId == GameConst.TALENT_USE.KENJA ||
                 checkTalentId == GameConst.TALENT_USE.YOUJUTU)
        {
            if (talentResult >= 0)
            {
                // For kenja-type results the colour follows the resolved role's group: only group
                // 2 counts as non-human.
                return MasterCharacter.Instance.GetData(talentResult).groupId != 2;
            }
            return MasterCharacter.Instance.GetData(charaIdForKenja(targetTurnDay)).groupId != 2;
        }
        else if (checkTalentId == GameConst.TALENT_USE.WOLF_INTELI)
        {
            if (talentResult >= 0)
            {
                return MasterCharacter.Instance.GetData(talentResult).groupId != 2;
            }
            return MasterCharacter.Instance.GetData(charaIdForKenrow(targetTurnDay)).groupId != 2;
        }
        else if (checkTalentId == GameConst.TALENT_USE.FORTUNE_FAKE)
        {
            return true;
        }
        else if (checkTalentId == GameConst.TALENT_USE.FORTUNE_FOX)
        {
            if (talentResult >= 0)
            {
                return IsHumanForFortuneFoxFromResult(talentParam, talentResult);
            }
            return IsHumanForFortuneFox(targetTurnDay, talentParam);
        }
        return true;
    }

    public void ShowFortune(GameConst.TALENT_USE checkTalentId, int targetTurnDay, bool enable)
    {
        ShowFortune(checkTalentId, targetTurnDay, 0, enable);
    }


    // パラメータ指定可能
    public void ShowFortune(GameConst.TALENT_USE checkTalentId, int targetTurnDay, int talentParam, bool enable)
    {
        // The text and colour are refreshed even when enable is false, so the hidden label stays
        // consistent with the latest arguments.
        resultFortune.gameObject.SetActive(enable);

        resultFortune.Set(GetFortuneString(checkTalentId, targetTurnDay, talentParam));

        resultFortune.SetColor(!GetFortuneColorIsHuman(checkTalentId, targetTurnDay, talentParam));
    }

    public void ShowFortuneResult(GameConst.TALENT_USE checkTalentId, int talentParam, int talentResult)
    {
        // Always shows the label. Day 0 is passed because the stored talentResult makes the day
        // irrelevant in every branch with a result.
        resultFortune.gameObject.SetActive(true);

        resultFortune.Set(GetFortuneString(checkTalentId, 0, talentParam, talentResult));

        resultFortune.SetColor(!GetFortuneColorIsHuman(checkTalentId, 0, talentParam, talentResult));
    }

    // ===== 人間かどうか =====

    // 人間取得
    public bool IsHuman(GameConst.TALENT_USE checkTalentId, int targetTurnDay)
    {

        // Only fortune and psychic look at the recorded role. Any talent that
        // JrUtility.isUseTalentWolf accepts reads as non-human, and every other talent reads as
        // human.
        if (checkTalentId == GameConst.TALENT_USE.FORTUNE)
        {
            return IsHumanForFortune(targetTurnDay);
        }
        else if (checkTalentId == GameConst.TALENT_USE.PSYCHIC)
        {
            return IsHumanForPsychic(targetTurnDay);
        }
        else if (JrUtility.isUseTalentWolf(checkTalentId))
        {
            return false;
        }
        return true;
    }


    // ===== Fortune =====

    // 人間系*: 3:UNKNOWN 1:人間 
    public int flagIsHumanForFortune(int targetTurnDay)
    {
        // Starts from the master resultFortune of the role recorded for that day, then applies two
        // overrides in order. The lie-wolf override runs last, so it wins over the elder override.
        int charaId = GetRecordCharaId(targetTurnDay);
        int result = MasterCharacter.Instance.GetData(charaId).resultFortune;
        // Applies only from elderDeadDay onward and only to group-1 roles. Example: elderDeadDay 2
        // and a check on day 3 of a group-1 role give 0; a check on day 1 keeps the master value.
        if (elderDeadDay > 0 && elderDeadDay <= targetTurnDay && MasterCharacter.Instance.GetData(charaId).groupId == 1)
        {
            // 長老の家で処刑された場合で、長老の家が政治圏にいる場合は占いに影響を及ぼしてしまう・・・（ルール見落としました）
            result = 0;
        }
        if (talentLieWolfList.Contains(targetTurnDay))
        {
            // 人狼側に占われているので強制的に人狼判定
            result = 1;
        }
        return result;
    }
    // 人間系*: 人かそうでないか
    public bool IsHumanForFortune(int targetTurnDay)
    {
        // Only flag value 1 counts as non-human; 0 and the unknown value 3 both count as human.
        return (flagIsHumanForFortune(targetTurnDay) != 1);
    }
    // 人間系*: 人かそうでないか 文字列
    public string strIsHumanForFortune(int targetTurnDay)
    {
        return strIsHumanForFortuneFromResult(flagIsHumanForFortune(targetTurnDay));
    }
    // 人間系*: 人かそうでないか 文字列
    public string strIsHumanForFortuneFromResult(int resultValue)
    {
        // resultValue is used directly as an index into the sprite-name array.
        return GameConst.FORTUNERESULT_STR_ATGAME_SPRITE[resultValue];
    }

    // 人間系*: 人かそうでないか（妖狐 param=1の時のみ対象）
    public bool IsHumanForFortuneFox(int targetTurnDay, int talentParam)
    {
        // When talentParam is not 1, the fox reading did not happen and the target is treated as
        // human.
        if (talentParam == 1)
        {
            return IsHumanForFortune(targetTurnDay);
        }
        return true;
    }
    public bool IsHumanForFortuneFoxFromResult(int talentParam, int talentResult)
    {
        if (talentParam == 1)
        {
            return (talentResult != 1);
        }
        return true;
    }
    // 人間系*: 人かそうでないか（妖狐 param=1の時のみ対象）文字列
    public string strIsHumanForFortuneFox(int targetTurnDay, int talentParam)
    {
        if (talentParam == 1)
        {
            return strIsHumanForFortune(targetTurnDay);
        }
        return "txt_urni_uranaisippai";
    }
    public string strIsHumanForFortuneFoxFromResult(int talentParam, int talentResult)
    {
        if (talentParam == 1)
        {
            return strIsHumanForFortuneFromResult(talentResult);
        }
        return "txt_urni_uranaisippai";
    }

    // ===== 賢者 =====

    // 人間系*: 対象キャラ
    public int charaIdForKenja(int targetTurnDay)
    {
        // Resolves the recorded role for the day, then applies the kenja substitutions.
        int charaId = GetRecordCharaId(targetTurnDay);
        return charaIdForKenja(charaId, targetTurnDay);
    }
    int charaIdForKenja(int targetCharaId, int targetTurnDay)
    {
        // A role whose resultFortune is 4 is reported as id 1. The lie-wolf check runs after it
        // and replaces either value with 2.
        if (MasterCharacter.Instance.GetData(targetCharaId).resultFortune == 4)
        {
            // 賢者の占ったプレイヤーは、人狼でも人間でもなくなる
            targetCharaId = 1;
        }
        if (talentLieWolfList.Contains(targetTurnDay))
        {
            // 人狼側に占われているので強制的に人狼判定
            targetCharaId = 2;
        }
        return targetCharaId;
    }

    // ===== 人間ウォッチ =====

    // 人間系*: 対象キャラ
    public int charaIdForKenrow(int targetTurnDay)
    {
        // Returns the recorded role without substitutions, unlike charaIdForKenja.
        return GetRecordCharaId(targetTurnDay);//その場の役職を返す仕様に決まった。
    }

    // ===== サイコキラー =====
    // 人間系*: 対象キャラ
    public int charaIdForPsychic(int targetTurnDay)
    {
        return GetRecordCharaId(targetTurnDay);
    }
    // 人間系*: 人かそうでないか 2:UNKNOWN 1:人間以外 0:人間
    public int flagIsHumanForPsychic(int targetTurnDay)
    {
        // Returns the master resultPsychic value of the recorded role as-is; no elder or lie-wolf
        // override applies here.
        return MasterCharacter.Instance.GetData(charaIdForPsychic(targetTurnDay)).resultPsychic;
    }
    // 人間系*: 人かそうでないか
    public bool IsHumanForPsychic(int targetTurnDay)
    {
        return (flagIsHumanForPsychic(targetTurnDay) == 0);
    }
    // 人間系*: 人かそうでないか   
    public string strIsHumanForPsychic(int targetTurnDay)
    {
        // The flag value is used directly as an index into the psychic sprite-name array.
        return GameConst.PSYCHICRESULT_STR_ATGAME_SPRITE[flagIsHumanForPsychic(targetTurnDay)];
    }

    // CO表示
    public void SetCommingOut(int charaId)
    {
        // Builds the label text from the master character name with "CO" appended, and shows the
        // label at once.
        commingOut.Set(MasterCharacter.Instance.GetData(charaId).charaName + "CO");
        ShowCommingOut(true);
    }
    public void ShowCommingOut(bool enable)
    {
        commingOut.gameObject.SetActive(enable);
    }

    public void SetLocalCount(int count, RoomController.STATE_GAME currentStateGame)
    {
        // A count of 0 or less hides the whole counter. Only EVENING and NIGHT change the text; in
        // other states the previous text stays.
        localCount.gameObject.SetActive(count > 0);

        if (currentStateGame == RoomController.STATE_GAME.EVENING)
        {
            // EVENING shows the count followed by the 人 suffix without the sprite, and NIGHT shows
            // the bare number with the sprite.
            label_localCount.text = count + "人";
            sp_localCount.gameObject.SetActive(false);
        }
        else if (currentStateGame == RoomController.STATE_GAME.NIGHT)
        {
            label_localCount.text = count.ToString();
            sp_localCount.gameObject.SetActive(true);
        }

    }

    // 選択不可非表示
    public void ShowUnSelectable(bool enable)
    {
        // enable true makes the member untouchable and greys the icon.
        SetSelectable(!enable, enable);
    }
    public void SetSelectable(bool touchable, bool showSelectUnable)
    {
        // Passes showdead as true; the three-argument overload lets the caller suppress the death
        // overlay.
        SetSelectable(touchable, showSelectUnable, true);
    }
    // 囁きチャット時の例外追加（2013/06/18）
    public void SetSelectable(bool touchable, bool showSelectUnable, bool showdead)
    {

        selectable = touchable;

        // The death overlay shows for a dead or SUSPEND member only when not greyed out and
        // showdead is set. A member revived this night (deadTypeForRivive != 0) shows it
        // regardless of both flags until EndNight clears the value.
        deadAll.gameObject.SetActive((!showSelectUnable && showdead && ((deadType != 0) || (deadSuspendedStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND))) || (deadTypeForRivive != 0));

        // Unselectable members get a faded icon at alpha 0.4; selectable ones are drawn at full
        // opacity.
        iconTex.alpha = showSelectUnable ? 0.4f : 1.0f;

        enableSelect.gameObject.SetActive(showSelectUnable);
    }

    public void AddNguiOffset(int offset)
    {
        // Replaces, not accumulates, the remembered offset. Call ClearNguiOffset before another
        // AddNguiOffset, or the earlier shift is not undone.
        addOffset = offset;
        _AddNguiOffset(transform, addOffset);
    }
    public void ClearNguiOffset()
    {
        // Subtracts the last applied offset from every widget in the subtree, then forgets it;
        // FrameIn calls this when the move back ends.
        _AddNguiOffset(transform, -addOffset);
        addOffset = 0;
    }
    private void _AddNguiOffset(Transform target, int addDepth)
    {
        if (target.GetComponent<UIWidget>())
        {
            // Each offset unit moves the widget 20 depth steps. Example: an offset of 2 adds 40 to
            // the icon and to every child widget.
            target.GetComponent<UIWidget>().depth += addDepth * 20;
        }
        for (int i = 0; i < target.childCount; i++)
        {
            // Recurses through all descendants, so a widget at any nesting depth is shifted by the
            // same amount.
            _AddNguiOffset(target.GetChild(i), addDepth);
        }
    }

    // ============== 汎用 ==============

    // 元座標セット
    public void SetOrgPosition()
    {
        // Captures the current local position as the home that FrameIn returns to.
        SetOrgPosition(transform.localPosition);
    }
    public void SetOrgPosition(Vector3 orgPosition)
    {
        this.orgPosition = orgPosition;
    }

    // 枠外ずらし
    public void FrameOut(float duration, Action<int, float> endAction)
    {
        // Targets a point 200 local units below the current position. Because the target is taken
        // from the current position, repeated calls keep moving the object further down.
        Vector3 outPosition = Utility.setVectorY(transform.localPosition, transform.localPosition.y - 200);
        if (duration > 0)
        {
            // The DOTween move ends by reporting userId and duration to endAction; a null callback
            // is skipped.
            transform.DOLocalMove(outPosition, duration).SetEase(Ease.InCirc).OnComplete(() =>
            {
                if (endAction != null)
                {
                    endAction(userId, duration);
                }
            });
        }
        else
        {
            // With a duration of zero or less the object jumps at once and endAction runs before
            // FrameOut returns.
            transform.localPosition = outPosition;
            if (endAction != null)
            {
                endAction(userId, duration);
            }
        }
    }

    // 枠内戻し
    public void FrameIn(float duration, float delay)
    {
        // Reactivates the name and icon before moving back to orgPosition, then removes the NGUI
        // depth offset when the move ends, or at once when there is no duration.
        SetActive(true);
        if (duration > 0)
        {
            MyTween.Add(gameObject, duration, delay, MyTween.Loop.ONCE).
                Move(orgPosition, MyTween.EaseExpoOut, Space.Self).
                    OnFinish += () =>
                    {
                        ClearNguiOffset();
                    };
        }
        else
        {
            transform.localPosition = orgPosition;
            ClearNguiOffset();
        }
    }

    public void SetActive(bool isActive)
    {
        // Toggles only the name and icon children; the root GameObject and the marks stay as they
        // are.
        viewname.gameObject.SetActive(isActive);
        iconAll.gameObject.SetActive(isActive);
    }

    // 投票セット
    public void Vote(int targetUserId, int turnDay)
    {
        // Keeps one vote per day, and a later vote on the same day replaces the earlier one.
        if (voteTargetUserId.ContainsKey(turnDay))
        {
            voteTargetUserId[turnDay] = targetUserId;
        }
        else
        {
            voteTargetUserId.Add(turnDay, targetUserId);
        }
    }

    // 能力選択可能判定（アルパカ用）
    public bool enableVoteSelect(int turnDay)
    {
        // True when no vote is recorded for that day yet.
        return (!voteTargetUserId.ContainsKey(turnDay));
    }

    // 能力選択可能判定
    public bool enableTalentSelect(int turnDay)
    {
        // The checks run in order: an unused first talent, then the second-stage greed talent,
        // then a TAKEALONG exception.
        if (enableTalentSelectFirst(turnDay))
        {
            // 第一能力が未使用
            return true;
        }
        else if (enableTalentSelectSecond(turnDay))
        {
            // 頑張ったら第二能力が使える
            return true;
        }
        else if (realTalentId == GameConst.TALENT_MASTER.TAKEALONG)
        {
            // 特殊共連れ判定（アフターにて判明）
            if (talentTargetList[turnDay].useTalent1.useTalentId != GameConst.TALENT_USE.TAKEALONG || talentTargetList[turnDay].execUserId != userId)
            {
                return true;
            }
        }
        return false;
    }
    // 能力フラグ判定（後攻）
    public bool enableTalentSelectFirst(int turnDay)
    {
        // Open when the day has no entry, or when its first talent has no target (0), for example
        // after a call with target 0.
        return (!talentTargetList.ContainsKey(turnDay) || talentTargetList[turnDay].useTalent1.targetUserId == 0);
    }

    // 能力フラグ判定（2次能力実行）
    public bool enableTalentSelectSecond(int turnDay)
    {

        if (realTalentId == GameConst.TALENT_MASTER.WOLF_GREED)
        {
            // Only from day 2, and only if no second talent is recorded on any day. An existing
            // entry for the day must also hold a greed first talent with an empty second slot.
            bool flagTwice = turnDay > 1 && getDayTwiceTalent() == 0;
            // 守護で処刑を阻止した時はタレントがテーブルにないことが合ったので判定追加
            if (flagTwice && talentTargetList.ContainsKey(turnDay))
            {
                flagTwice &= (talentTargetList[turnDay].useTalent1.useTalentId == GameConst.TALENT_USE.WOLF_GOUYOKU && talentTargetList[turnDay].useTalent2.useTalentId == GameConst.TALENT_USE.NONE);
            }
            // 貪欲な人狼用での２段階能力発動判定
            return flagTwice;
        }
        return false;
    }

    // 能力発動日（第一能力）
    public int getDayFirstTalent()
    {
        // Returns the day of the first entry found with a real first-talent use, skipping
        // LOCAL_DOUBT_WOLF entries; 0 means none.
        foreach (TalentInfo info in talentTargetList.Values)
        {
            if (info.useTalent1.useTalentId != GameConst.TALENT_USE.LOCAL_DOUBT_WOLF &&
                info.useTalent1.useTalentId != 0 &&
                info.useTalent1.targetUserId > 0)
            {
                return info.day;
            }
        }
        return 0;
    }
    // 能力発動日（第二能力）
    public int getDayTwiceTalent()
    {
        // Same search over the second-talent slot, also skipping LOCAL_ATTEND_WOLF.
        // enableTalentSelectSecond uses a result of 0 to allow a second greed use.
        foreach (TalentInfo info in talentTargetList.Values)
        {
            if (info.useTalent2.useTalentId != GameConst.TALENT_USE.LOCAL_DOUBT_WOLF &&
                info.useTalent2.useTalentId != GameConst.TALENT_USE.LOCAL_ATTEND_WOLF &&
                info.useTalent2.useTalentId != 0 &&
                info.useTalent2.targetUserId > 0)
            {
                return info.day;
            }
        }
        return 0;
    }



    // 能力使用セット
    public void Talent(GameConst.TALENT_USE useTalentId, int targetUserId, string targetUserName, int turnDay, int talentParam = 0)
    {
        // When the day already has an entry, greed users and the two LOCAL_* talents append to it
        // through AddTalent; any other talent removes the entry and creates a new one.
        if (talentTargetList.ContainsKey(turnDay))
        {
            if (realTalentId == GameConst.TALENT_MASTER.WOLF_GREED)
            {
                talentTargetList[turnDay].AddTalent(useTalentId, targetUserId, targetUserName, talentParam, 0);
                return;
            }
            else if (useTalentId == GameConst.TALENT_USE.LOCAL_ATTEND_WOLF)
            {
                talentTargetList[turnDay].AddTalent(useTalentId, targetUserId, targetUserName, talentParam, 0);
                return;
            }
            else if (useTalentId == GameConst.TALENT_USE.LOCAL_DOUBT_WOLF)
            {
                talentTargetList[turnDay].AddTalent(useTalentId, targetUserId, targetUserName, talentParam, 0);
                return;
            }
            else
            {
                talentTargetList.Remove(turnDay);
            }
        }
        // New entries record this member's own userId and display name as the executor, with an
        // exec param of 0.
        talentTargetList.Add(turnDay, new TalentInfo(turnDay, useTalentId, targetUserId, targetUserName, talentParam, userId, showGameName, 0));

    }
    public void SetDogOwner(int ownerUserId, string ownerUserName)
    {
        // Stored as a day-1 talent entry, which is where dogOwnerUserId and ElderDead look for it.
        Talent(GameConst.TALENT_USE.DOG_OWNER, ownerUserId, ownerUserName, 1, 0);
    }
    // 犬の飼い主表示
    public void ShowDogOwnerMark(bool enable)
    {
        markDogOwner.gameObject.SetActive(enable);
    }

    public void CancelTalent(int turnDay)
    {
        // Removes the day's entry including any appended second talent; a day with no entry is
        // ignored.
        if (talentTargetList.ContainsKey(turnDay))
        {
            talentTargetList.Remove(turnDay);
        }
    }

    // 針師用
    public void SetNeedle(int turnDay)
    {
        // Replaces any earlier needle day; doneNeedleDay reads this value.
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.NEEDLE))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.NEEDLE);
        }
        talentDoneList.Add(GameConst.EXTALENTKEY.NEEDLE, turnDay);
    }

    // 死亡と同時に判定されるので、こちらでまとめてケア
    public void ShowNeedleMark(bool enable)
    {
        // 死んでも針師は誰依頼したか見れるように変更（2013/05/07）
        markNeedle.gameObject.SetActive(enable);
    }

    // 女王アリ用
    public void ShowAntQueenMark(bool active)
    {
        // Showing forces the role label to chara id 36 through ShowRole, and hiding goes through
        // HideRole, so both share the showRoleCount balance.
        if (active)
        {
            ShowRole(36);
        }
        else
        {
            HideRole();
        }
    }

    // 人狼側に嘘ついていた用
    public void SetLieWolf(int turnDay)
    {
        // Stored as the next day. Example: a lie on day 2 stores 3, which then overrides the
        // fortune and kenja readings checked for day 3.
        int resultDay = turnDay + 1;
        talentLieWolfList.Add(resultDay);
    }

    // ===== プレゼント関係 =====

    // プレゼントマーク表示
    public void ShowPresentMark(bool active)
    {
        markPresent.gameObject.SetActive(active);
    }
    // プレゼントセット
    public void Present(int turnDay)
    {
        // Uses Add without removing first, unlike the other talentDoneList setters, so this
        // expects at most one call per member.
        talentDoneList.Add(GameConst.EXTALENTKEY.PRESENT, turnDay);
    }

    // ===== 人狼輸送隊 =====

    public void ShowOutbreakMark(bool active)
    {
        markOutbreak.gameObject.SetActive(active);
    }
    public void Outbreak(int turnDay)
    {
        // Remove-then-Add keeps one OUTBREAK entry and overwrites its day.
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.OUTBREAK))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.OUTBREAK);
        }
        talentDoneList.Add(GameConst.EXTALENTKEY.OUTBREAK, turnDay);
    }
    // 暗殺失敗
    public void SetAttackButAlive(int turnDay)
    {
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE);
        }
        talentDoneList.Add(GameConst.EXTALENTKEY.ATTACK_BUT_ALIVE, turnDay);
    }
    // 幽霊用
    public void SetWraithTarget(int turnDay)
    {
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.WRAITH_SET))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.WRAITH_SET);
        }
        // The stored day also drives isWraithTarget, which needs a value of at least 1.
        talentDoneList.Add(GameConst.EXTALENTKEY.WRAITH_SET, turnDay);
    }
    // 幽霊に変化した用
    public void CopiedByWraith()
    {
        // Writes 0, which keeps the key present but makes isWraithTarget false.
        SetWraithTarget(0);
        copiedByWraith = true;
    }

    public void ShowWraithTargetMark(bool enable)
    {
        markWraith.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Only records the status; the death text and overlay update on the next SetDead, Revival or
    /// SetSelectable.
    /// </summary>
    public void SetSuspendDead(GameConst.SUSPENDDEADSTATUS suspendedStatus)
    {
        deadSuspendedStatus = suspendedStatus;
    }

    public void Revival(bool updateText)
    {
        // The old cause is kept before deadType is zeroed, so the overlay can still show for the
        // rest of the night; after this, IsDead and IsTrueDead both return false.
        deadTypeForRivive = deadType;
        SetSuspendDead(GameConst.SUSPENDDEADSTATUS.SUSPENDED);//蘇生は他プレイヤーの行動より前に行われる
        deadType = 0;
        deadDay = 0;
        if (updateText == true)
        {
            // The text is refreshed with deadType 0 and SUSPENDED when updateText is true.
            RoomResource.Instance.SetDeadText(deadText, userId == UserStatus.Instance.id_user, deadType,deadSuspendedStatus);
        }
    }

    public void RevivalReserve()
    {
        SetSuspendDead(GameConst.SUSPENDDEADSTATUS.REVIVAL_OTHER);
    }
    public void SetNG()
    {
        ng = true;
    }

    public void ElderDead(int turnday)
    {
        // Only members whose acting role is in group 1 are affected; for anyone else nothing
        // changes.
        if (actGroupId != 1)
        {
            return;
        }

        GameConst.SUSPENDDEADSTATUS beforeStatus = deadSuspendedStatus;
        deadSuspendedStatus = GameConst.SUSPENDDEADSTATUS.NONE;
        // The death text is redrawn only when leaving SUSPEND, because that text was set directly
        // and would otherwise keep the suspended look.
        if (GameConst.SUSPENDDEADSTATUS.SUSPEND == beforeStatus)
        {
            RoomResource.Instance.SetDeadText(deadText, userId == UserStatus.Instance.id_user, deadType, deadSuspendedStatus);// テキストを直接いじっているので、この行必要 この行がないと、仙人の蘇生中かのときペナルティが消えるバグ
        }

        // Removes both guards, marks the day-1 dog-owner use as failed and drops the needle
        // record, then stores the day that flagIsHumanForFortune compares against.
        haveMikoGuard = false;
        haveHolyGuard = false;
        if (talentTargetList.ContainsKey(1) && talentTargetList[1].useTalent1.useTalentId == GameConst.TALENT_USE.DOG_OWNER)
        {
            // 0日目以外の時には、これは流石に成功できない
            talentTargetList[1].SetFirstExecParam(-1);
        }
        if (talentDoneList.ContainsKey(GameConst.EXTALENTKEY.NEEDLE))
        {
            talentDoneList.Remove(GameConst.EXTALENTKEY.NEEDLE);
        }

        elderDeadDay = turnday;
    }

    // 能力のランダムな数値生成
    public int createTalentParam()
    {
        // Non-fox roles always get 0.
        int createValue = 0;
        if (realTalentId == GameConst.TALENT_MASTER.FORTUNE_FOX)
        {
            // Below 50 gives 1 and above 50 gives 0, so the fox history is pushed back toward
            // balance. A rate of exactly 0 or 50, which includes no history at all, falls to a
            // 50/50 random pick. Example: a rate of 66 gives 0.
            createValue = rateTalentSuccess;
            if (createValue > 0 && createValue < 50)
            {
                createValue = 1;
            }
            else if (createValue > 50)
            {
                createValue = 0;
            }
            else
            {
                // Values 0 to 49 map to 1 and others to 0, assuming Utility.getRandom(0, 100)
                // covers 0 to 99.
                createValue = Utility.getRandom(0, 100);
                if (createValue < 50)
                {
                    createValue = 1;
                }
                else
                {
                    createValue = 0;
                }
            }
        }
        return createValue;
    }

    public void SetHolyGuard(bool active)
    {
        haveHolyGuard = active;
    }
    public void SetMikoGuard(bool active)
    {
        haveMikoGuard = active;
    }

    public void UseDokusai(int turnDay)
    {
        // Overwrites any earlier day; 0 means no use has been recorded.
        dokusaiCODay = turnDay;
    }
    public void SetThemeWord(int turnDay, string theme)
    {
        // Keeps one theme per day, and a later call on the same day replaces the earlier one.
        if (themeList.ContainsKey(turnDay))
        {
            themeList.Remove(turnDay);
        }
        themeList.Add(turnDay, theme);
    }
    public void CopyThemeWord(Dictionary<int, string> themeList)
    {
        // Keeps the caller's dictionary instance itself, so later SetThemeWord calls on either
        // side change both.
        this.themeList = themeList;
    }
    // 宣言したお題
    public string currentTurnTheme(int turnday)
    {
        // Returns null when no theme was declared for that day.
        if (themeList.ContainsKey(turnday))
        {
            return themeList[turnday];
        }
        return null;
    }
    public List<string> tillThemeList()
    {
        List<string> theme = new List<string>();
        // Lists every stored theme in dictionary enumeration order, without the day keys.
        foreach (string str in themeList.Values)
        {
            theme.Add(str);
        }
        return theme;
    }
    public void CompThemeWord()
    {
        themeWordClear = true;
    }

    // ターン消化
    public void SetTimeShortCut(int targetDay)
    {
        timeShortCutDay = targetDay;
    }
    public void SetTimeExtent(int targetDay)
    {
        timeExtentDay = targetDay;
    }

    // 夜終了時のフラグリセット
    public void ClearNight()
    {
        // Resets both per-night day markers to 0.
        SetTimeShortCut(0);
        SetTimeExtent(0);
    }
    // 次の昼への切り替わり時のフラグリセット
    public void EndNight()
    {
        // Clears the per-day theme flag, the revival overlay marker and the comment flag before
        // the next day starts.
        themeWordClear = false;
        deadTypeForRivive = 0;
        ClearCommentFlag();
    }

    public void SetDead(int deadType = 0, int deadDay = 0, bool show = true)
    {
        // Stores the cause and day first, because SetDeadText and the overlay choice both read
        // deadType and deadSuspendedStatus. The overlay shows only for a non-zero cause when show
        // is true.
        this.deadType = deadType;
        this.deadDay = deadDay;

        deadAll.gameObject.SetActive(deadType != 0 && show);
        RoomResource.Instance.SetDeadText(deadText, userId == UserStatus.Instance.id_user, deadType, deadSuspendedStatus);

        // Picks at most one effect: none for alive or cause 41, the third effect for isDeadSibou
        // causes and cause 11, the execute effect for cause 12, and the raid effect for every
        // other cause.
        if (deadType == 0)
        {
            deadEffectExecute.gameObject.SetActive(false);
            deadEffectRade.gameObject.SetActive(false);
            deadEffectSibou.gameObject.SetActive(false);
        }
        else if (JrUtility.isDeadSibou(deadType) || 11 == deadType)
        {
            deadEffectExecute.gameObject.SetActive(false);
            deadEffectRade.gameObject.SetActive(false);
            deadEffectSibou.gameObject.SetActive(true);
        }
        else if (41 == deadType)
        {
            deadEffectExecute.gameObject.SetActive(false);
            deadEffectRade.gameObject.SetActive(false);
            deadEffectSibou.gameObject.SetActive(false);
        }
        else if (12 == deadType)
        {
            deadEffectExecute.gameObject.SetActive(true);
            deadEffectRade.gameObject.SetActive(false);
            deadEffectSibou.gameObject.SetActive(false);
        }
        else
        {
            deadEffectExecute.gameObject.SetActive(false);
            deadEffectRade.gameObject.SetActive(true);
            deadEffectSibou.gameObject.SetActive(false);
        }
    }
    // 死体表示系
    public void ShowDead()
    {
        deadAll.gameObject.SetActive(true);
    }
    public void HideDead()
    {
        deadAll.gameObject.SetActive(false);
    }

    // ガチで死亡したかどうか（蘇生などのフラグは無視）
    public bool IsTrueDead()
    {
        // Only deadDay is checked, so a member with a cause but day 0 is not truly dead here,
        // while IsDead counts them.
        return (deadDay > 0);
    }
    // 死体ガチかどうか
    public bool IsDead()
    {
        return (deadDay > 0 || deadType != 0);
    }

    // 議論でのコメントフラグセット
    public void Comment()
    {
        flagComment = true;
    }
    public void ClearCommentFlag()
    {
        flagComment = false;
    }


    // ===============================================================
    // アイコン表示関係
    public void ShowIcon(bool show)
    {
        // Hiding first snapshots which marks are on, then turns them off. Showing restores them
        // from the snapshot and clears it, so call hide and show in pairs; a second hide in a row
        // would snapshot the already-hidden state.
        iconAll.gameObject.SetActive(show);
        if (!show)
        {
            tmpShowMarkPresent = markPresent.gameObject.activeSelf;
            tmpShowMarkOutbreak = markOutbreak.gameObject.activeSelf;
            tmpShowMarkNeedle = markNeedle.gameObject.activeSelf;
            tmpShowMarkWraith = markWraith.gameObject.activeSelf;
            tmpShowMarkDogOwner = markDogOwner.gameObject.activeSelf;
            tmpShowMarkResultFortune = resultFortune.gameObject.activeSelf;
        }
        markPresent.gameObject.SetActive(show && tmpShowMarkPresent);
        markOutbreak.gameObject.SetActive(show && tmpShowMarkOutbreak);
        markNeedle.gameObject.SetActive(show && tmpShowMarkNeedle);
        markWraith.gameObject.SetActive(show && tmpShowMarkWraith);
        markDogOwner.gameObject.SetActive(show && tmpShowMarkDogOwner);
        resultFortune.gameObject.SetActive(show && tmpShowMarkResultFortune);

        if (show)
        {
            tmpShowMarkPresent = false;
            tmpShowMarkOutbreak = false;
            tmpShowMarkNeedle = false;
            tmpShowMarkWraith = false;
            tmpShowMarkDogOwner = false;
            tmpShowMarkResultFortune = false;
        }
    }


    // ===============================================================
    // 汎用データセーブ
    public List<byte> GetSaveData()
    {
        // Fields go into a separate buffer first so that its length can be written in front, which
        // LoadSaveData uses to bound its reads.
        List<byte> datas = new List<byte>();
        List<byte> myData = new List<byte>();

        Utility.WriteByteFromInt(myData, userId); 
        Utility.WriteByteFromString(myData, userName);
        Utility.WriteByteFromInt(myData, playerId);
        // Byte-width fields and keys keep only the low 8 bits, so index, days, status and every
        // collection count must stay within 0 to 255 to round-trip.
        Utility.WriteByteFromByte(myData, (byte)index);
        Utility.WriteByteFromShort(myData, (short)deadType);
        Utility.WriteByteFromShort(myData, (short)deadTypeForRivive);
        Utility.WriteByteFromByte(myData, (byte)deadDay);
        Utility.WriteByteFromByte(myData, (byte)deadSuspendedStatus);
        Utility.WriteByteFromInt(myData, hopeCharaId);
        Utility.WriteByteFromInt(myData, realCharaId);
        Utility.WriteByteFromInt(myData, charaBaddyUserId);
        Utility.WriteByteFromInt(myData, charaBaddyGroup);
        Utility.WriteByteFromInt(myData, subCharaId);
        Utility.WriteByteFromInt(myData, subCharaBaddyUserId);
        Utility.WriteByteFromInt(myData, subCharaBaddyGroup);
        Utility.WriteByteFromInt(myData, hopeSubCharaId);
        // Each collection is written as a byte count followed by its entries; LoadSaveData must
        // read them in exactly this order.
        Utility.WriteByteFromByte(myData, (byte)memCharaIds.Count);
        foreach (int key in memCharaIds.Keys)
        {
            Utility.WriteByteFromByte(myData, (byte)key);
            Utility.WriteByteFromInt(myData, memCharaIds[key]);
        }
        Utility.WriteByteFromBool(myData, haveHolyGuard);
        Utility.WriteByteFromBool(myData, haveMikoGuard);
        Utility.WriteByteFromByte(myData, (byte)elderDeadDay);
        Utility.WriteByteFromByte(myData, (byte)wraithCopyDay);
        Utility.WriteByteFromBool(myData, copiedByWraith);
        Utility.WriteByteFromBool(myData, isStealedButShowRemain);
        Utility.WriteByteFromByte(myData, (byte)voteTargetUserId.Count);
        foreach (int voteDay in voteTargetUserId.Keys)
        {
            Utility.WriteByteFromByte(myData, (byte)voteDay);
            Utility.WriteByteFromInt(myData, voteTargetUserId[voteDay]);
        }
        Utility.WriteByteFromByte(myData, (byte)talentTargetList.Count);
        foreach (int talentDay in talentTargetList.Keys)
        {
            Utility.WriteByteFromByte(myData, (byte)talentDay);
            myData.AddRange(talentTargetList[talentDay].GetSaveData());
        }
        Utility.WriteByteFromByte(myData, (byte)talentDoneList.Count);
        foreach (GameConst.EXTALENTKEY extalentKey in talentDoneList.Keys)
        {
            // Talent-done keys are written as full ints, unlike the byte-wide day keys of the
            // other collections.
            Utility.WriteByteFromInt(myData, (int)extalentKey);
            Utility.WriteByteFromInt(myData, talentDoneList[extalentKey]);
        }
        Utility.WriteByteFromByte(myData, (byte)talentLieWolfList.Count);
        foreach (int talentLieWolfDay in talentLieWolfList)
        {
            Utility.WriteByteFromInt(myData, talentLieWolfDay);
        }

        // The length prefix counts only this member's bytes, not the four bytes of the prefix
        // itself.
        Utility.WriteByteFromInt(datas, myData.Count);
        datas.AddRange(myData);

        return datas;
    }

    // =================================================
    // ロードデータ実行
    public void LoadSaveData(GameObject messageTarget, List<byte> datas, ref int offset)
    {

        // Restores the tap receiver first, because it is not part of the saved bytes.
        this.messageTarget = messageTarget;

        // 最初にサイズを見てから。一通りみる

        int size = Utility.ReadByteToInt(datas, ref offset);
        int start = offset;
        if (offset - start < size)
        {
            userId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            userName = Utility.ReadByteToString(datas, ref offset);
        }
        if (offset - start < size)
        {
            playerId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            index = Utility.ReadByteToByte(datas, ref offset);
        }
        if (offset - start < size)
        {
            deadType = Utility.ReadByteToShort(datas, ref offset);
        }
        if (offset - start < size)
        {
            deadTypeForRivive = Utility.ReadByteToShort(datas, ref offset);
        }
        if (offset - start < size)
        {
            deadDay = Utility.ReadByteToByte(datas, ref offset);
        }
        if (offset - start < size)
        {
            deadSuspendedStatus = (GameConst.SUSPENDDEADSTATUS)Utility.ReadByteToByte(datas, ref offset);
        }
        if (offset - start < size)
        {
            hopeCharaId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            realCharaId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            charaBaddyUserId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            charaBaddyGroup = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            subCharaId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            subCharaBaddyUserId = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            subCharaBaddyGroup = Utility.ReadByteToInt(datas, ref offset);
        }
        if (offset - start < size)
        {
            hopeSubCharaId = Utility.ReadByteToInt(datas, ref offset);
        }
        // Count reads are guarded, but the entry loops are not; each entry is read in full once
        // its count is known.
        int max = 0;
        if (offset - start < size)
        {
            max = Utility.ReadByteToByte(datas, ref offset);
        }
        for (int i = 0; i < max; i++)
        {
            int key = Utility.ReadByteToByte(datas, ref offset);
            int value = Utility.ReadByteToInt(datas, ref offset);
            memCharaIds.Add(key, value);
        }
        if (offset - start < size)
        {
            haveHolyGuard = Utility.ReadByteToBool(datas, ref offset);
        }
        if (offset - start < size)
        {
            haveMikoGuard = Utility.ReadByteToBool(datas, ref offset);
        }
        if (offset - start < size)
        {
            elderDeadDay = Utility.ReadByteToByte(datas, ref offset);
        }
        if (offset - start < size)
        {
            wraithCopyDay = Utility.ReadByteToByte(datas, ref offset);
        }
        if (offset - start < size)
        {
            copiedByWraith = Utility.ReadByteToBool(datas, ref offset);
        }
        if (offset - start < size)
        {
            isStealedButShowRemain = Utility.ReadByteToBool(datas, ref offset);
        }

        // The vote, talent and lie-wolf collections are replaced with new instances before
        // filling, so loaded data does not mix with the previous lists.
        voteTargetUserId = new Dictionary<int, int>();
        if (offset - start < size)
        {
            max = Utility.ReadByteToByte(datas, ref offset);
        }
        for (int i = 0; i < max; i++)
        {
            int key = Utility.ReadByteToByte(datas, ref offset);
            int value = Utility.ReadByteToInt(datas, ref offset);
            voteTargetUserId.Add(key, value);
        }

        talentTargetList = new Dictionary<int, TalentInfo>();
        if (offset - start < size)
        {
            max = Utility.ReadByteToByte(datas, ref offset);
        }
        for (int i = 0; i < max; i++)
        {
            int key = Utility.ReadByteToByte(datas, ref offset);
            TalentInfo info = new TalentInfo();
            // TalentInfo reads its own part and advances offset, so it must mirror
            // TalentInfo.GetSaveData byte for byte.
            info.LoadSaveData(datas, ref offset);
            talentTargetList.Add(key, info);
        }

        talentDoneList = new Dictionary<GameConst.EXTALENTKEY, int>();
        if (offset - start < size)
        {
            max = Utility.ReadByteToByte(datas, ref offset);
        }
        for (int i = 0; i < max; i++)
        {
            int key = Utility.ReadByteToInt(datas, ref offset);
            int value = Utility.ReadByteToInt(datas, ref offset);
            talentDoneList.Add((GameConst.EXTALENTKEY)key, value);
        }

        talentLieWolfList = new List<int>();
        if (offset - start < size)
        {
            max = Utility.ReadByteToByte(datas, ref offset);
        }
        for (int i = 0; i < max; i++)
        {
            int value = Utility.ReadByteToInt(datas, ref offset);
            talentLieWolfList.Add(value);
        }

        // Rebuilds the visuals from the loaded state; the role, fortune and mark overlays come
        // back hidden and must be shown again by the caller.
        SetShowDatas();
    }
}
