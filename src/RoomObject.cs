/*
 * Displays one room as a unit in a scrolling list. Set(GameObject, ScrollUnitData) stores the
 * message target and then fills in the room's labels and character views. It picks either the
 * Enter button or the Watch button, sizes the frame, and chooses a starting state for the notices.
 * Update then runs a small state machine on currentAnim and animTimeBase, using DOTween fades to
 * cycle between the owner-name notice and the blocked-user notice. Taps on the buttons are
 * forwarded to messageTarget by SendMessage, so Set must run before the first tap.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RoomObject : ScrollUnitObject
{
	[SerializeField] private UIWidget frame;
	[SerializeField] private GameObject kazari_l;
	[SerializeField] private GameObject kazari_r;
	[SerializeField] private UISprite charaViewFrame;
	[SerializeField] private DialogCharaObject charaView;
	[SerializeField] private Transform rootExistBlockUser;
	[SerializeField] private Transform rootOwnerName;
	[SerializeField] private UILabel ownerName;
	[SerializeField] private Transform roomRules;
	[SerializeField] private UILabel matchingRateValue;
	[SerializeField] private UILabel difficultyValue;
	[SerializeField] private UILabel ngwordValue;
	[SerializeField] private Transform roomGoods;
	[SerializeField] private UILabel goodValue;

	[SerializeField] private MyInputDetector btn_enter;
	[SerializeField] private UILabel playerCountValueForEnter;
	[SerializeField] private MyInputDetector btn_watch;
	[SerializeField] private UILabel playerCountValueForWatch;

	[SerializeField] private UILabel devInfo;

	private RoomData targetRoomData;

	private bool showExistBlockUser = false;
	private bool showOwnerName = false;

	/// <summary>
	/// Holds the Time.time at which the current fully visible state began; the SHOW_ states compare
	/// against it using TIME_SHOW.
	/// </summary>
	private float animTimeBase;
	private ANIM currentAnim = ANIM.NONE;

	/// <summary>
	/// The SHOW_ states keep a notice at full alpha until TIME_SHOW has passed. The ANIM_ states
	/// last one frame and start a fade-in. NONE is used while a tween runs, or when no notice is
	/// shown.
	/// </summary>
	private enum ANIM
	{
		NONE,
		SHOW_OWNER,
		SHOW_BLOCK,
		ANIM_OWNER,
		ANIM_BLOCK
	}

	/// <summary>
	/// Both values are in seconds: TIME_ANIM is the length of each fade, and TIME_SHOW is how long
	/// a notice stays fully visible before it fades out.
	/// </summary>
	private const float TIME_ANIM = 1.5f;
	private const float TIME_SHOW = 2.5f;

    /// <summary>部屋名</summary>
    public string roomName { get; private set; }
    /// <summary>部屋名（Photon側の利用）</summary>
    public string photonRoomName { get; private set; }
    /// <summary>使用キャラ一覧</summary>
    public List<int> charaList { get; private set; }
    /// <summary>参加人数</summary>
    public int joinPlayer { get; private set; }
    /// <summary>定員数</summary>
    public int rulePlayerNum { get; private set; }
    /// <summary>部屋ルール</summary>
    public int[] rules { get; private set; }

    /// <summary>
    /// poolCharaView holds hidden character views kept for reuse, and showCharaView holds the ones
    /// currently on screen; Set passes both lists to JrUtility.createRoomDetailCharas.
    /// </summary>
    private List<DialogCharaObject> poolCharaView = new List<DialogCharaObject>();
	private List<DialogCharaObject> showCharaView = new List<DialogCharaObject>();

    /// <summary>
    /// Each button plays the decision sound in its first callback and sends its message in its
    /// second. messageTarget is read only at tap time, so it stays null until Set has run.
    /// </summary>
    private void Awake()
	{
		btn_enter.EntryTapAction(
			() =>
			{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() =>
			{
				messageTarget.SendMessage("OnTapRoomEnter", this, SendMessageOptions.DontRequireReceiver);
			}
		);

		btn_watch.EntryTapAction(
			() =>
			{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() =>
			{
				messageTarget.SendMessage("OnTapRoomWatch", this, SendMessageOptions.DontRequireReceiver);
			}
		);
	}

	/// <summary>
	/// The cast throws InvalidCastException if unitData is a ScrollUnitData that is not a RoomData.
	/// </summary>
	public override void Set(GameObject messageTarget, ScrollUnitData unitData)
	{
		this.messageTarget = messageTarget;
		Set((RoomData)unitData);
	}

	public void Set(RoomData roomData)
	{
		targetRoomData = roomData;

		id = roomData.roomId;
		roomName = roomData.roomName;
		photonRoomName = roomData.photonRoomName;

		showOwnerName = TemporaryData.Instance.IsListGame();

		ownerName.text = roomData.ownerUserName;

		matchingRateValue.text = roomData.matchingRate(UserRule.Instance.myRule) + "%";

		joinPlayer = roomData.joinPlayer;
		rulePlayerNum = roomData.rulePlayerNum;
		// Both labels show the literal "n" after the count; for example, 3 joined out of 4 shows
		// "3/4n".
		playerCountValueForWatch.text = joinPlayer + "/" + rulePlayerNum + "n";
		playerCountValueForEnter.text = joinPlayer + "/" + rulePlayerNum + "n";

		rules = roomData.rules;
		// The difficulty and NG-word values index DIFF_STR and NGWORD_STR directly, so a rule
		// value outside those arrays throws IndexOutOfRangeException.
		int difficulty = JrUtility.getRoomRules(rules, GameConst.RULEID.DIFFICULTY);
		difficultyValue.text = GameConst.DIFF_STR[difficulty] + "歓迎";

		roomGoods.gameObject.SetActive(TemporaryData.Instance.IsWorldGame());
		goodValue.text = JrUtility.parseGoodCount(roomData.totalGoodCount);

		int ngword = JrUtility.getRoomRules(rules, GameConst.RULEID.NGWORD);
		ngwordValue.text = GameConst.NGWORD_STR[ngword];

		// Because this unit is reused for other rooms, the previous room's views are hidden, put
		// back at charaView's position and returned to the pool before new views are built.
		foreach (DialogCharaObject dialogCharaObject in showCharaView)
		{
			dialogCharaObject.transform.localPosition = charaView.transform.localPosition;
			dialogCharaObject.gameObject.SetActive(false);
			poolCharaView.Add(dialogCharaObject);
		}
		showCharaView.Clear();
		
		// A new list is built, so later changes to roomData.ruleChara do not change charaList.
		charaList = new List<int>(roomData.ruleChara);
		JrUtility.createRoomDetailCharas(charaList, null, charaView, null, showCharaView, poolCharaView);

		//ゲーム中判定
		bool joinable = joinPlayer < rulePlayerNum && roomData.roomStatus == (int)BaseInfo.ROOM_STATUS.LOBBY;
		//参加済みか判定
		showExistBlockUser = false;
		// joinable starts true only when a seat is free and the room is in LOBBY. The loop then
		// ORs in whether the local user is already a member, so a member still gets Enter in a
		// full or running room.
		if (roomData.joinUserIds != null)
		{
			foreach (int userId in roomData.joinUserIds)
			{
				joinable |= userId == UserStatus.Instance.id_user;
				// Every id is checked, so a blocked user earlier in the list does not hide the
				// local user.
				GameConst.BLOCK_STATUS block = Friend.Instance.GetFriend(userId).blockStatus;
				// Any single member whose blockStatus is BLOCKING or EACH is enough to turn on the
				// blocked-user notice.
				if (block == GameConst.BLOCK_STATUS.BLOCKING || block == GameConst.BLOCK_STATUS.EACH)
				{
					showExistBlockUser = true;
				}
			}
		}

		btn_watch.gameObject.SetActive(!joinable);
		btn_enter.gameObject.SetActive(joinable);

		// Every tween in Update is created with SetTarget(this), so DOTween.Kill(this) stops any
		// fade left over from the previous room before both notices are reset to hidden.
		rootOwnerName.gameObject.SetActive(false);
		rootExistBlockUser.gameObject.SetActive(false);
		DOTween.Kill(this);
		currentAnim = ANIM.NONE;

		//ブロック表示判定
		if (showOwnerName)
		{
			// The owner name takes priority. When a blocked user is also present, Update later
			// switches from SHOW_OWNER to the blocked-user notice.
			rootOwnerName.GetComponent<NGUIParent>().SetAlpha(1, true);
			rootOwnerName.gameObject.SetActive(true);
			currentAnim = ANIM.SHOW_OWNER;
		}
		else if (showExistBlockUser)
		{
			rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(1, true);
			rootExistBlockUser.gameObject.SetActive(true);
			currentAnim = ANIM.SHOW_BLOCK;
		}

		//レイアウト調整
		float charaHeight = NGUIMath.CalculateRelativeWidgetBounds(charaView.transform.parent, true).size.y;
		float kazariHeight = NGUIMath.CalculateRelativeWidgetBounds(kazari_l.transform, true).size.y;

		// With no notice shown, the decorations are hidden and their height counts as zero, so the
		// frame shrinks by that amount.
		if (currentAnim == ANIM.NONE)
		{
			kazariHeight = 0;
			kazari_l.gameObject.SetActive(false);
			kazari_r.gameObject.SetActive(false);
		}
		else
		{
			kazari_l.gameObject.SetActive(true);
			kazari_r.gameObject.SetActive(true);
		}

		// Abs is used in case the bounds height is negative. Example: charaHeight 100 gives
		// chara1Y 122; with kazariHeight 30, height is 122 + 156 + 30 = 308, which puts roomRules
		// at -172, roomGoods at -217 and both buttons at -235.
		int chara1Y = (int)(Mathf.Abs(charaHeight) + 22);
		charaViewFrame.height = chara1Y;
		int height = chara1Y + 156 + (int)kazariHeight;

		// The character frame and views are pushed down by the decoration height; the views sit 50
		// units below the decoration, which is 37 units below the frame.
		charaViewFrame.transform.localPosition = charaViewFrame.transform.localPosition.setVectorY(-kazariHeight - 13);
		charaView.transform.parent.localPosition = charaView.transform.parent.localPosition.setVectorY(-kazariHeight - 13 - 11 - 26);
		roomRules.transform.localPosition = roomRules.transform.localPosition.setVectorY(-height + 136);
		roomGoods.transform.localPosition = roomGoods.transform.localPosition.setVectorY(-height + 91);
		btn_enter.transform.localPosition = btn_enter.transform.localPosition.setVectorY(-height + 73);
		// btn_watch receives btn_enter's full localPosition with the new Y, so both buttons occupy
		// the same spot; only one is active at a time.
		btn_watch.transform.localPosition = btn_enter.transform.localPosition.setVectorY(-height + 73);

		frame.height = height;

		// Resetting this time makes a SHOW_ state wait the full TIME_SHOW from this call.
		animTimeBase = Time.time;

		devInfo.gameObject.SetActive(roomData.isShowDevInfo);
		// Each flag that is set adds its marker on its own line, and roomStatus is added last; for
		// example, isBlocked and isNg with status 1 give "ブ\nNG\n1".
		devInfo.text = (roomData.isDifferentLobbyType ? "ロ\n" : string.Empty) +
		               (roomData.isNoPermit ? "誘\n" : string.Empty) +
		               (roomData.isBlocked ? "ブ\n" : string.Empty) +
		               (roomData.isNg ? "NG\n" : string.Empty) +
		               roomData.roomStatus;
	}

	private void Update()
	{
		if (currentAnim == ANIM.SHOW_OWNER)
		{
			// The owner name stays up indefinitely unless there is a blocked user to alternate
			// with. Setting NONE first stops this branch from starting a second tween on the
			// following frames while the fade runs.
			if (showExistBlockUser && Time.time - animTimeBase > TIME_SHOW)
			{
				currentAnim = ANIM.NONE;

				float progress = 1;
				rootOwnerName.GetComponent<NGUIParent>().SetAlpha(progress, true);
				// The notice fades from alpha 1 to 0.01 over TIME_ANIM. On completion it is
				// hidden, and the next frame's ANIM_BLOCK fades the blocked-user notice in.
				DOTween.To(
					() => progress,
					p =>
					{
						rootOwnerName.GetComponent<NGUIParent>().SetAlpha(p, true);
					},
					0.01f,
					TIME_ANIM
				).SetTarget(this).OnComplete(
					() =>
					{
						rootOwnerName.gameObject.SetActive(false);
						currentAnim = ANIM.ANIM_BLOCK;
					}
				);
			}
		}
		else if (currentAnim == ANIM.ANIM_BLOCK)
		{
			// This state runs for a single frame: the notice is shown at alpha 0.01 and fades to
			// 1, then SHOW_BLOCK restarts the timer.
			float progress = 0.01f;
			currentAnim = ANIM.NONE;

			rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(progress, true);
			rootExistBlockUser.gameObject.SetActive(true);
			DOTween.To(
				() => progress,
				p =>
				{
					rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(p, true);
				},
				1,
				TIME_ANIM
			).SetTarget(this).OnComplete(
				() =>
				{
					rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(1, true);
					currentAnim = ANIM.SHOW_BLOCK;
					animTimeBase = Time.time;
				}
			);
		}
		else if (currentAnim == ANIM.SHOW_BLOCK)
		{
			// After the fade-out, OnComplete moves to ANIM_OWNER if the owner name is used.
			// Otherwise it returns to ANIM_BLOCK, so a lone blocked-user notice fades out and back
			// in about every 2.5 + 1.5 + 1.5 = 5.5 seconds.
			if (Time.time - animTimeBase > TIME_SHOW)
			{
				currentAnim = ANIM.NONE;

				float progress = 1;
				rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(progress, true);
				DOTween.To(
					() => progress,
					p =>
					{
						rootExistBlockUser.GetComponent<NGUIParent>().SetAlpha(p, true);
					},
					0.01f,
					TIME_ANIM
				).SetTarget(this).OnComplete(
					() =>
					{
						rootExistBlockUser.gameObject.SetActive(false);
						if (showOwnerName)
						{
							currentAnim = ANIM.ANIM_OWNER;
						}
						else
						{
							currentAnim = ANIM.ANIM_BLOCK;
						}
					}
				);
			}
		}
		else if (currentAnim == ANIM.ANIM_OWNER)
		{
			// This mirrors ANIM_BLOCK for the owner name: it fades in from 0.01 to 1, then moves
			// to SHOW_OWNER with a fresh timer.
			currentAnim = ANIM.NONE;

			float progress = 0.01f;

			rootOwnerName.GetComponent<NGUIParent>().SetAlpha(progress, true);
			rootOwnerName.gameObject.SetActive(true);
			DOTween.To(
				() => progress,
				p =>
				{
					rootOwnerName.GetComponent<NGUIParent>().SetAlpha(p, true);
				},
				1,
				TIME_ANIM
			).SetTarget(this).OnComplete(
				() =>
				{
					rootOwnerName.GetComponent<NGUIParent>().SetAlpha(1, true);
					currentAnim = ANIM.SHOW_OWNER;
					animTimeBase = Time.time;
				}
			);
		}
	}
}
