/*
 * Fills one player's row on the result screen and handles that row's buttons. Set must be called
 * first. It stores the player, character and mode data, lays the row out by game mode and win
 * flag, and computes sortValue. Show then restarts the character card at the first id. When there
 * is a second main character or a sub character, Show also starts a coroutine that fades between
 * them. Taps on the good, score-detail, character-detail and block buttons are passed by
 * SendMessage to the object given to Set. Friend requests and unblocking go through HttpConnecter
 * and refresh their button when they succeed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// リザルトデータ表示
/// </summary>
public class ResultObject : MonoBehaviour
{
	[SerializeField]
	private UITexture frame_win;

	[SerializeField]
	private UISprite frame_line;

	[SerializeField]
	private Transform playerNameArea;

	[SerializeField]
	private PlayerRect playerIcon;

	[SerializeField]
	private UILabel playerName;

	[SerializeField]
	private CharaCard charaCard;

	[SerializeField]
	private UISprite charaName;

	// ご主人GP名
	[SerializeField]
	private UISprite charaNameGroup;

	[SerializeField]
	private MyInputDetector btn_charaDetail;

    [SerializeField]
    private Transform youIcon;

	[SerializeField]
	private UITexture userIcon;

	[SerializeField]
	private UISprite userNameSprite;

	[SerializeField]
	private UILabel userNameLabel;

	[SerializeField]
	private Transform result;

	[SerializeField]
	private Transform scoreAll;

	[SerializeField]
	private UISprite scoreSprite;

	[SerializeField]
	private UISprite scoreBaseSprite;

	[SerializeField]
	private UILabel scoreValue;

	[SerializeField]
	private MyInputDetector btn_scoreDetail;

	[SerializeField]
	private MyInputDetector btn_good;

	[SerializeField]
	private MyInputDetector btn_friend;

	[SerializeField]
	private MyInputDetector btn_block;

    #region 数値設定
    /// <summary>
    /// Row colours and bar sprites, each with a win variant; Set picks between each pair with its
    /// win flag.
    /// </summary>
    private const uint COLOR_NAME_SP_WIN = 0xFFCD8DFF;
	private const uint COLOR_NAME_SP = 0xD1916EFF;
	
	private const uint COLOR_SCORE_BASE_WIN = 0x863B09CD;
	private const uint COLOR_SCORE_BASE = 0x5C280CCD;
	private const uint COLOR_SCORE_SP_WIN = 0xEF9F40FF;
	private const uint COLOR_SCORE_SP = 0xC78460FF;

	private const string SPNAME_LINE_WIN	= "orn_result_bar_win";
	private const string SPNAME_LINE		= "orn_result_bar";
    #endregion

    /// <summary>
    /// Receiver of every SendMessage from this row; it stays null until Set stores it, so forwarded
    /// taps depend on Set having run.
    /// </summary>
    private GameObject messageTarget;

    public int userId { get; private set; }
    public string userName { get; private set; }
    /// <summary>
    /// Set reads index 0 straight away, so the list must hold at least one id.
    /// </summary>
    public List<int> charaIds { get; private set; }
    public int charaBuddyGroup { get; private set; }
    /// <summary>
    /// A value above zero adds this character to the card cycle after the main list.
    /// </summary>
    public int subCharaId { get; private set; }
    public int subCharaBuddyGroup { get; private set; }
	
	/// <summary>
	/// Set computes this so rows can be ordered with winners first.
	/// </summary>
	public int sortValue { get; private set; }

	/// <summary>
	/// When true, Set and the update methods keep the good, friend and block buttons hidden.
	/// </summary>
	private bool isDevUser;
	
	/// <summary>
	/// Registers each tap handler once, using an empty first callback and acting in the second. The
	/// handlers read messageTarget and userId only when a tap happens, so Set may run after Awake.
	/// </summary>
	private void Awake() {
		btn_good.EntryTapAction(() => { }, () => {
			messageTarget.SendMessage("OnTapResultObjectGood", this);
		} 	);
		btn_friend.EntryTapAction(() => { }, () => {
			FriendConfirm();
		} 	);
		btn_block.EntryTapAction(() => { }, () => {
            BlockProgress();
        } 	);
        btn_scoreDetail.EntryTapAction(() => { }, () => {
			messageTarget.SendMessage("OnTapResultObjectPointDetail", this);
		} 	);
		btn_charaDetail.EntryTapAction(() => { }, () => {
			messageTarget.SendMessage("OnTapResultObjectCharaDetail", this);
		} 	);
		
		// Hands drags on the character button to the NGUIScrollView two levels up the hierarchy,
		// so the row must already sit under that parent when Awake runs.
		btn_charaDetail.GetComponent<NGUIDragScrollView>().scrollView = transform.parent.parent.GetComponent<NGUIScrollView>();
	}

    /// <summary>
    /// Stores the data that Show, the coroutine and the buttons read later, then configures every
    /// widget. charaIds[0] is indexed here, so an empty list throws.
    /// </summary>
    public void Set(GameObject messageTarget, int userId, string userName, int point, bool win,int playerId,  List<int> charaIds, int charaBuddyGroup, int subCharaId, int subCharaBuddyGroup, bool isDevUser) {
        this.messageTarget = messageTarget;
		this.userId = userId;
        this.userName = userName;
        this.charaIds = charaIds;
        this.charaBuddyGroup = charaBuddyGroup;
        this.subCharaId = subCharaId;
        this.subCharaBuddyGroup = subCharaBuddyGroup;
		int showCharaId = charaIds[0];
		this.isDevUser = isDevUser;

        bool isUser = (UserStatus.Instance.id_user == userId && !TemporaryData.Instance.IsLocalGame());
        // Local games hide the name area and player icon and move the card into the freed space.
        // Network games show both and place the card beside them.
        if (TemporaryData.Instance.IsLocalGame()) {
            playerNameArea.gameObject.SetActive(false);
            playerIcon.gameObject.SetActive(false);
            charaCard.transform.localPosition = new Vector3(16,19,-1);
            youIcon.gameObject.SetActive(false);
            
        } else {
            playerNameArea.gameObject.SetActive(true);
            playerIcon.gameObject.SetActive(true);
            JrUtility.SetRectPlayerIcon(false, userId, playerId, playerIcon.icon, playerIcon.frame, 100);

            // For playerId 1001 the passed userName is shown; any other id takes its name from
            // MasterPlayer.
            if (playerId == 1001) {
                playerName.text = userName;
            } else {
                playerName.text = MasterPlayer.Instance.GetData(playerId).playerName;
            }
            charaCard.transform.localPosition = new Vector3(65,-13,-1);
            // The "you" marker shows only on the row whose userId is the signed-in user.
            youIcon.gameObject.SetActive(userId == UserStatus.Instance.id_user);
        }
        {
            // Shows the first character at once, so the row is complete even if Show is never
            // called.
            charaCard.SetCard(showCharaId);
            SetCharaName(showCharaId, charaBuddyGroup);
        }

        showCharaIdx = 0;
        //アイコン
        if (playerId == 2001) {
            userIcon.mainTexture = UserLocalUser.Instance.GetIcon(userId);
        } else {
            SingletonMonoBehaviour<IconManager>.Instance.GetIcon(userId, Friend.Instance.GetFriendStatus(userId), userIcon, TemporaryData.Instance.IsListGame());
        }

        //プレイヤー情報
        userNameLabel.text = userName.ToString();

        //結果
        result.gameObject.SetActive(win);
		frame_win.gameObject.SetActive(win);

        //ポイント
        scoreValue.text = point.ToString() + "pt";
        // The score block appears only in world or local games. The good button appears only for
        // another, non-dev user in a world game, and is put back to its un-pressed sprite, which
        // undoes any CompGood state.
        scoreAll.gameObject.SetActive(TemporaryData.Instance.IsWorldGame() || TemporaryData.Instance.IsLocalGame());
        btn_good.gameObject.SetActive(userId != UserStatus.Instance.id_user && TemporaryData.Instance.IsWorldGame() && !isDevUser);
		btn_good.GetComponent<NGUIButton>().SetBaseSprite("btn_iine");
        btn_good.GetComponent<NGUIButton>().SetActive(true);

		// Both refreshes read userId and isDevUser, so they must come after those fields are
		// stored above.
		UpdateFriendStatus();
		UpdateBlockStatus();

		// A win adds 1,000,000, which puts winners above losers while points stay below that. For
		// example, a win with 120 pt gives 1,000,120, and a loss with 900 pt gives 900.
		sortValue = (win ? 1000000 : 0) + point;

		userNameSprite.color = Utility.GetColor(win ? COLOR_NAME_SP_WIN : COLOR_NAME_SP);
		scoreBaseSprite.color = Utility.GetColor(win ? COLOR_SCORE_BASE_WIN : COLOR_SCORE_BASE);
		scoreSprite.color = Utility.GetColor(win ? COLOR_SCORE_SP_WIN : COLOR_SCORE_SP);

		frame_line.spriteName = win ? SPNAME_LINE_WIN : SPNAME_LINE;
	}

    #region カード表示
    /// <summary>
    /// A cycle shows a card for showCharaWaitTime, then spends half of showCharaChangeTime fading
    /// out and half fading in: 2 s visible, 1 s out, 1 s in.
    /// </summary>
    private const float showCharaChangeTime = 2f;

    private const float showCharaWaitTime = 2f;

    /// <summary>
    /// Index into charaIds of the card on screen; the coroutine sets it to -1 while the sub
    /// character is shown.
    /// </summary>
    private int showCharaIdx;
    private float showCharaStartTime;


    /// <summary>
    /// Puts the first character back and sizes the name sprite from a width base of 120. After that
    /// it starts cycling only if there is anything else to show.
    /// </summary>
    public void Show() {
        showCharaIdx = 0;
        charaCard.SetCard(charaIds[showCharaIdx]);
        SetCharaName(charaIds[showCharaIdx], charaBuddyGroup);
        
        //ネームスプライトをなくしてUIの解像度依存に変更
        NGUIUtility.SetPixelScale(charaName, UIWidget.AspectRatioSource.BasedOnWidth, 120);
        if (charaIds.Count > 1 || subCharaId > 0) {
            StartCoroutine(_AnimCard());
        }
    }

    //キャラ名と副官のセット
    private void SetCharaName(int charaId, int buddyGroup) {
        charaName.spriteName = GameConst.SPNAME_CHARATEXT[charaId];
        UISpriteData atlasSprite = charaName.GetAtlasSprite();
        //GP付き
        if (buddyGroup > 0 && (charaId == 7 || charaId == 23 || charaId == 29 || charaId == 30)) {
            charaNameGroup.gameObject.SetActive(true);
            charaNameGroup.spriteName = buddyGroup == 1 ? "txt_yk_A" : "txt_yk_B";
            // width is the name's drawn width without the atlas padding. For example, atlas width
            // 80 with padding 10 on each side and a widget width of 120 gives 80*120/100 = 96,
            // using integer division.
            int width = atlasSprite.width * charaName.width / (atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight);
            int newGpWidth = charaNameGroup.width;
            // Centres the name and group sprites as one pair around x 0. With width 96 and a group
            // width of 40, setX = 48 - 68 = -20. The name then spans -68..28 and the group centre
            // is -20+48+20 = 48, so the group spans 28..68.
            float setX = (width / 2f) - ((newGpWidth + width) / 2f);
            charaName.transform.localPosition = Utility.setVectorX(charaName.transform.localPosition, setX);
            charaNameGroup.transform.localPosition = Utility.setVectorX(charaNameGroup.transform.localPosition, setX + width / 2f + newGpWidth / 2f);
        }
        else {
            // Without a group sprite, the name goes back to centre, clearing any offset left by an
            // earlier character.
            charaNameGroup.gameObject.SetActive(false);
            charaName.transform.localPosition = Utility.setVectorX(charaName.transform.localPosition, 0);
        }
    }

    //カード
    private IEnumerator _AnimCard() {
        float animeStartTime = Time.time;
        int setCharaId = 0;
        int setCharaBuddyGroup = 0;
        while (true) {
            yield return new WaitForSeconds(showCharaWaitTime);
            // The tween getter reads progress only at the start, and the setter writes the three
            // alphas without storing back into progress.
            float progress = 1f;
            DOTween.To(() => progress, (float p) => {
                charaCard.SetAlpha(p);
                charaName.alpha = p;
                charaNameGroup.alpha = p;
            }, 0.01f, showCharaChangeTime * 0.5f);
            yield return new WaitForSeconds(showCharaChangeTime * 0.5f);

            // Cycle order with charaIds {3,5} and subCharaId 9: 3, then 5 at idx 1, then 9 at idx
            // -1, and the next ++ gives idx 0 and 3 again. Without a sub character, idx 2 wraps
            // straight to 0.
            showCharaIdx++;
            if (showCharaIdx >= charaIds.Count) {
                if (subCharaId > 0) {
                    showCharaIdx = -1;
                    setCharaId = subCharaId;
                    setCharaBuddyGroup = subCharaBuddyGroup;
                }
                else {
                    showCharaIdx = 0;
                    setCharaId = charaIds[showCharaIdx];
                    setCharaBuddyGroup = charaBuddyGroup;
                }
            }
            else {
                setCharaId = charaIds[showCharaIdx];
                setCharaBuddyGroup = charaBuddyGroup;
            }

            charaCard.SetCard(setCharaId);
            SetCharaName(setCharaId, setCharaBuddyGroup);

            // The fade-in starts from the value the fade-out ended on.
            progress = 0.01f;  
            DOTween.To(() => progress, (float p) => {
                charaCard.SetAlpha(p);
                charaName.alpha = p;
                charaNameGroup.alpha = p;
            }, 1, showCharaChangeTime * 0.5f);

            yield return new WaitForSeconds(showCharaChangeTime * 0.5f);
        }
    }
    #endregion

    /// <summary>
    /// Switches the good button to its done sprite; Set undoes this the next time it runs.
    /// </summary>
    public void CompGood() {
		btn_good.GetComponent<NGUIButton>().SetBaseSprite("btn_iinesumi");
        btn_good.GetComponent<NGUIButton>().SetActive(true, false);
    }

    //フレンドボタン更新
    private void UpdateFriendStatus() {
        btn_friend.gameObject.SetActive(false);
        if (userId != UserStatus.Instance.id_user && TemporaryData.Instance.IsFriendGame() && !isDevUser)
        {
            btn_friend.gameObject.SetActive(true);
            switch (Friend.Instance.GetFriendStatus(userId)) {
				case GameConst.FRIEND_STATUS.APPLY:
					btn_friend.GetComponent<NGUIButton>().SetBaseSprite("btn_shinseityu");
					break;
				case GameConst.FRIEND_STATUS.APPLIED:
					btn_friend.GetComponent<NGUIButton>().SetBaseSprite("btn_tomodati_n");
					break;
				case GameConst.FRIEND_STATUS.REACH:
					btn_friend.GetComponent<NGUIButton>().SetBaseSprite("btn_tomodati");
					break;
				default:
					btn_friend.GetComponent<NGUIButton>().SetBaseSprite("btn_tomodati_n");
					break;
            }
        }
    }

	/// <summary>
	/// Also runs after an unblock succeeds. NONE and BLOCKED show the block sprite, and any other
	/// status shows the in-block sprite.
	/// </summary>
	public void UpdateBlockStatus() {
		btn_block.gameObject.SetActive(false);
        if (userId != UserStatus.Instance.id_user && TemporaryData.Instance.IsNetworkGame() && !isDevUser)
        {
			btn_block.gameObject.SetActive(true);
			switch (Friend.Instance.GetBlockStatus(userId)) {
				case GameConst.BLOCK_STATUS.NONE:
				case GameConst.BLOCK_STATUS.BLOCKED:
					btn_block.GetComponent<NGUIButton>().SetBaseSprite("btn_block");
					break;
				default:
					btn_block.GetComponent<NGUIButton>().SetBaseSprite("btn_blocktyu");
					break;
			}
        }
	}
	/// <summary>
	/// ブロック操作の方向性を決定する
	/// </summary>
	private void BlockProgress() {
		// Uses the same split as UpdateBlockStatus, so the action always matches the sprite on
		// screen. NONE and BLOCKED are forwarded as a block, and any other status sends an unblock
		// request.
		switch(Friend.Instance.GetBlockStatus(userId)) {
		case GameConst.BLOCK_STATUS.NONE:
		case GameConst.BLOCK_STATUS.BLOCKED:
			Block();
			break;
		default:
			BlockCancel();
			break;
		}
	}
    /// <summary>
    /// フレンド処理（表示とボタンの遷移）
    /// </summary>
	private void FriendConfirm() {
		// Each status opens a confirm dialog whose OK action is chosen by status: REACH and APPLY
		// lead to FriendCancel, while APPLIED and every other status lead to FriendApply.
		switch(Friend.Instance.GetFriendStatus(userId)) {
		case GameConst.FRIEND_STATUS.REACH:
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
				userName + "との\nフレンドを取り消しますか？",
                ()=>FriendCancel(),
				null);
			break;
		case GameConst.FRIEND_STATUS.APPLY:
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
				userName + "への\nフレンド申請を取り消しますか？",
				()=>FriendCancel(),
				null);
			break;
		case GameConst.FRIEND_STATUS.APPLIED:
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
				userName + "をフレンド承認しますか？",
                ()=>FriendApply(),
				null);
			break;
		default:
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
				userName + "にフレンド申請しますか？",
                ()=>FriendApply(),
				null);
			break;
		}
	}
    /// <summary>
    /// On success, reads the friend status again to redraw the button. The failure callback is
    /// empty, so the button keeps its previous sprite.
    /// </summary>
    private void FriendApply() {
        HttpConnecter.ConnectFriendApply(userId,
            (rc) => {
				UpdateFriendStatus();
            },
            (rc, s) => {
            }
        );
    }
    /// <summary>
    /// Mirrors FriendApply: success redraws the button, and failure leaves it unchanged.
    /// </summary>
    private void FriendCancel() {
        HttpConnecter.ConnectFriendCancel(userId,
            (rc) => {
				UpdateFriendStatus();
            },
            (rc, s) => {
            }
        );
    }
	/// <summary>
	/// Only forwards the tap; the block itself is handled by whatever receives
	/// OnTapResultObjectBlock.
	/// </summary>
	private void Block() {
        messageTarget.SendMessage("OnTapResultObjectBlock", this);
	}
	/// <summary>
	/// On success, redraws the block button before showing the notice.
	/// </summary>
	private void BlockCancel() {
        HttpConnecter.ConnectFriendUnBlock(userId,
			(rc) => {
				UpdateBlockStatus();
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ブロックを解除しました", null);
			},
			(rc, s) => {
			}
        );
	}
}
