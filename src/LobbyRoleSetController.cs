/*
 * Shows the preset character sets that match the chosen player count, lets the player change that
 * count in non-local games, and applies a chosen set to the room before returning to the
 * role-create state. Initialize wires the buttons and starts a coroutine that drives the scroll
 * view every frame, but only while the state is ACTIVE. SetActive reads the player count from the
 * current rule and calls UpdatePlayerNum. UpdatePlayerNum relabels the count, sets which buttons
 * are visible and reloads the list through _LoadRoleSet. Tapping a set writes the count and the
 * characters to the shared room data, then goes back through BackState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ロビーシーン役職作成コントローラ.
/// </summary>
public class LobbyRoleSetController : BaseMonoBehaviour {

    ///////////////////////////////////////////////////////////////
    /// 状態

    /// <summary>
    /// 状態定義.
    /// </summary>
    public enum STATE {
        /// <summary>
        /// ACTIVE means the root is shown and ExecUpdate drives roleView each frame; SLEEP hides
        /// the root and leaves the view idle.
        /// </summary>
        ACTIVE,		// 活動中.
        SLEEP
    }

    /// <summary>
    /// 状態.
    /// </summary>
    private STATE currentState;

    ///////////////////////////////////////////////////////////////
    /// プロパティ

    [SerializeField]
    private LobbyController owner = null;          // 所属コントローラ.
    [SerializeField]
    private Transform root = null;				// 表示非表示管理する親ルート.

    [SerializeField]
    private UILabel label_playerCount = null;      // セット人数ラベル.

    [SerializeField]
    private MyInputDetector btn_player_add;			// 人数追加ボタン.
    [SerializeField]
    private MyInputDetector btn_player_sub;			// 人数削除ボタン.

    [SerializeField]
    private MyInputDetector btn_roleset_back;		// 戻るボタン.

    [SerializeField]
    private ScrollView roleView;	// 役職セット一覧スクロールビュー.

    // ロビーに並ぶキャラオブジェクト動的管理リスト.
    private List<CharaSetObject> charaSetObjectList = new List<CharaSetObject>();

    // 現在のプレイヤー人数.
    private int currentPlayerCount;

    /// <summary>
    /// ExecUpdate checks this every frame; it stays true unless something outside these methods
    /// changes it.
    /// </summary>
    private bool enableScroll = true;

    /**
     * 初期化.
     * @param owner 所属オーナー.
     */
    public void Initialize(LobbyController owner) {
        // 戻るボタン.
        btn_roleset_back.EntryTapAction(
            () => {
                // The first callback only plays the sound; the second one does the action.
                SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
            },
            () => {
                this.BackState();
            }
        );

        // 人数追加ボタン.
        btn_player_add.EntryTapAction(
            () => {
                SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
            },
            () => {
                // No bound is checked here; UpdatePlayerNum hides this button once the count
                // reaches 20, so taps stop at that value.
                currentPlayerCount++;
                this.UpdatePlayerNum();
            }
        );

        // 人数削除ボタン.
        btn_player_sub.EntryTapAction(
            () => {
                SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
            },
            () => {
                // No bound is checked here; UpdatePlayerNum hides this button once the count is
                // down to 4.
                currentPlayerCount--;
                this.UpdatePlayerNum();
            }
        );

        // 現在の状態.
        currentState = STATE.SLEEP;

        // 役職セットビュー初期化.
        roleView.Initialize();

        // 更新ルーチン開始.
        StartCoroutine(ExecUpdate());
    }

    /**
     * ループ型更新ルーチン.
     */
    private IEnumerator ExecUpdate() {
        // Runs for as long as the component lives and handles one frame per pass, so any per-frame
        // work belongs inside the ACTIVE check.
        while (true) {
            if (currentState == STATE.ACTIVE) {
                if (enableScroll)
                    roleView.FrameUpdate();
            }

            yield return null;
        }
    }

    /**
     * Active状態を設定.
     */
    public void SetActive(STATE nextState) {
        // 表示非表示切り替え.
        root.gameObject.SetActive(nextState == STATE.ACTIVE);

        // 表ビュー有効無効.
        roleView.SetActive(nextState == STATE.ACTIVE);

        // 現在の状態.
        currentState = nextState;

        // 人数変更ボタンの有効無効.
        btn_player_add.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());
        // UpdatePlayerNum below sets both buttons again, this time with the 4 to 20 range applied.
        btn_player_sub.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());

        // 現在の設定人数.
        currentPlayerCount = UserRule.Instance.currentRule.playerNum;

        // 人数を更新.
        UpdatePlayerNum();
    }

    /**
     * 1つ前の状態に戻る.
     */
    private void BackState() {
        // Every exit from this screen goes through here, both the back button and a set being
        // chosen.
        owner.ChangeState(LobbyController.STATE.ROLE_CREATE);
    }

    // ------------------------------------------------------------------------------------
    // 役職セット反映
    // ------------------------------------------------------------------------------------

    /**
     * 役職セット一覧を読み込み.
     */
    public IEnumerator LoadRoleSet() {

        // Public wrapper, so a caller can yield on it and wait until the list is fully rebuilt.
        yield return StartCoroutine(_LoadRoleSet());

    }

    /**
     * 役職セット一覧を読み込み.
     */
    private IEnumerator _LoadRoleSet() {

        // The loading overlay stays up until the final line of this routine hides it.
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true);

        // View updates are turned off and the old unit objects are released, and both finish
        // before the scroll data is reset.
        roleView.enableUpdateView = false;
        yield return StartCoroutine(roleView.UnsetUnitObjects());

        // スクロールビュー状態初期化.
        roleView.ResetScrollDatas();

        // スクロールビュー初期化.
        roleView.ResetData();

        // 動的キャラ並びリスト初期化.
        charaSetObjectList.Clear();

        // Preset sets are looked up by player count, so each count change needs a fresh load.
        CharaSetList setList = JrAssetBundleManager.Instance.GetCharaSetList(currentPlayerCount);

        // The time is recorded so the loop can give up a frame after each 0.5 s of work instead of
        // stalling.
        enumTime = Time.time;
        for(int i=0; i<setList.dataList.Count; i++) {

            CharaSetData data = setList.dataList[i];

            // 未開放等の関係でスキップする役作成の一覧
            bool skipRoleSetList = false;

            // A set is dropped if any character that takes at least one player cannot be used
            // here: net-only outside a network game, local-only outside a local game, or marked
            // UNUSED. Entries with a playerCount of 0 are ignored.
            foreach (var itm in data.charaData) {
                if (itm.playerCount == 0) {
                    continue;
                }

                MasterCharacter.MasterCharacterData chara = MasterCharacter.Instance.GetData(itm.charaId);

                // ネット対戦のみで使えるもの.
                if (chara.open == MasterCharacter.OPEN_FLAG.OPEN_NET && !TemporaryData.Instance.IsNetworkGame()) {
                    skipRoleSetList = true;
                    break;
                } else if (chara.open == MasterCharacter.OPEN_FLAG.OPEN_LOCAL && !TemporaryData.Instance.IsLocalGame()) {
                    skipRoleSetList = true;
                    break;
                } else if (chara.open == MasterCharacter.OPEN_FLAG.UNUSED ) {
                    skipRoleSetList = true;
                    break;
                }
            }

            // スキップする場所.
            if (skipRoleSetList)
                continue;

            // Creates the row and ties its buttons to the scroll view, so dragging on a button
            // still scrolls. The row is kept in the list for CompPurchaseChara.
            CharaSetObject charaObject = (CharaSetObject)roleView.CreateDataObject(gameObject, data);
            charaObject.SetScrollTargetForButton(roleView.GetComponent<NGUIScrollView>());
            charaSetObjectList.Add(charaObject);

            // For example, if 0.6 s have passed since the last yield, the clock resets and the
            // routine waits one frame before the next row.
            if (Time.time - enumTime >= 0.5f ){
                enumTime = Time.time;
                yield return null;	// 1フレーム
            }

        }

        // Scrollbars are recalculated only once, after every row exists.
        roleView.UpdateScrollbars();

        SingletonMonoBehaviour<Loading>.Instance.Show(false);
    }

    private void OnTapCharaSetDetail( int charaId) {
        // Opens the owner's character detail with purchase allowed, for the tapped character id.
        owner.OpenCharaDetailEnablePurchase(charaId);
    }

    /// <summary>
    /// セット表情を選んだ時.
    /// </summary>
    /// <param name="setId">Set identifier.</param>
    public void OnTapCharaSetDecide(int setId) {
        // 設定人数を反映する.
        UserRule.Instance.currentRule.SetPlayerNum(currentPlayerCount);

        // 表示用のキャラセットを初期化.
        TemporaryData.Instance.InitRoomChara();

        // セット表示内容から、表示用のキャラセットへ.
        CharaSetList list = JrAssetBundleManager.Instance.GetCharaSetList(currentPlayerCount);
        // Every set with a matching setId is applied, so duplicate ids would add characters more
        // than once.
        for ( int i=0; i<list.dataList.Count; i++) {
            if ( list.dataList[i].setId == setId ) {
                for ( int j=0;j<list.dataList[i].charaData.Count; j++) {
                    int charaId = list.dataList[i].charaData[j].charaId;
                    int playerCount = list.dataList[i].charaData[j].playerCount;

                    MasterCharacter.MasterCharacterData chara = MasterCharacter.Instance.GetData(charaId);

                    // Integer division: playerCount 4 with addNumJoin 2 adds the character twice,
                    // and playerCount 3 with addNumJoin 2 adds it once.
                    for (int k = 0; k < playerCount / chara.addNumJoin; k++)
                    {
                        TemporaryData.Instance.AddRoomCharaSet(charaId);
                    }
                }
            }
        }

        // Stores the chosen set id with the room character data built above.
        TemporaryData.Instance.roomCharaSetId = setId;

        // 遷移.
        BackState();
    }

    /// <summary>
    /// キャラを購入した時.
    /// </summary>
    public void CompPurchaseChara() {
        foreach ( CharaSetObject obj in charaSetObjectList ) {
            // After a purchase, each row re-evaluates whether it can be chosen, without rebuilding
            // the list.
            obj.UpdateEnable();
        }
    }

    private void UpdatePlayerNum() {

        // テキスト.
        label_playerCount.text = "設定人数：" + currentPlayerCount + "人";
        // In a local game the buttons are hidden and the label is centred at x 0; otherwise it
        // moves to x -33 to make room for them.
        label_playerCount.transform.localPosition = Utility.setVectorX(label_playerCount.transform.localPosition , TemporaryData.Instance.IsLocalGame() ? 0 : -33.0f);

        // 人数を増減できる範囲の場合だけボタンを有効.
        btn_player_add.gameObject.SetActive(currentPlayerCount < 20 && !TemporaryData.Instance.IsLocalGame());
        // For example, a count of 20 hides the add button and a count of 4 hides the subtract
        // button; in a local game both are always hidden.
        btn_player_sub.gameObject.SetActive(currentPlayerCount > 4 && !TemporaryData.Instance.IsLocalGame());

        // Every count change, including the one from SetActive, rebuilds the whole list for the
        // new count.
        StartCoroutine(_LoadRoleSet());
    }
}
