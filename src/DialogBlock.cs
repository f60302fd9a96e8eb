/*
 * Block-confirmation dialog that shows a user's icon, name and formatted friend code, with a
 * selectable reason that resets to OTHER each time SetInfo runs. The block button closes the
 * dialog and passes the user id and the chosen reason to blockAction. The reason button hides this
 * dialog and opens the reason picker. When the picker is closed, this dialog reopens; when a
 * reason is picked, that reason is stored and then this dialog reopens.
 */
using System;
using UnityEngine;

/// <summary>
/// ブロック用ダイアログ
/// </summary>
public class DialogBlock : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_block;

	// ブロック理由
	[SerializeField]
	private MyInputDetector btn_block_reason;

	[SerializeField]
	private UITexture icon;

	[SerializeField]
	private UILabel label_name;

	[SerializeField]
	private UILabel label_code;

	[SerializeField]
	private UILabel label_block_reason;

	[SerializeField]
	private DialogBlockReason dialog_block_reason;

	public Action<int, GameConst.BLOCK_REASON> blockAction;

	// 処理対象ユーザーのID
	private int targetUserId;
	// 処理対象ユーザーのステータス
	private GameConst.FRIEND_STATUS targetFriendStatus;

	/// <summary>
	///ブロック済み or ブロックされているか
	/// </summary>
	private GameConst.BLOCK_STATUS targetBlockStatus;

	// 理由ID
	private GameConst.BLOCK_REASON reasonId = GameConst.BLOCK_REASON.OTHER;

	protected override void OverStart()
	{
		btn_block.EntryTapAction(()=>
		{
			PlaySe(SoundStore.LIST.SE_DECISION);
		},
		()=>
		{
			// 閉じる
			CloseDialog();

			// アクション
			if(blockAction != null)
			{
				blockAction(targetUserId, reasonId);
			}
		});

		btn_block_reason.EntryTapAction(()=>
		{
			PlaySe(SoundStore.LIST.SE_DECISION);
		},
		()=>
		{
			CloseDialog();
			
			// Both callbacks are reassigned on every tap, so the picker always returns to this
			// dialog.
			dialog_block_reason.closeAction = ()=>
			{
				// 自分を開く
				OpenDialog();
			};
			dialog_block_reason.reasonAction = (reasonId)=>
			{
				SetBlockReason(reasonId);
				OpenDialog();
			};
			dialog_block_reason.OpenDialog();
		});
	}

	/// <summary>
	/// フレンドステータスによる設定
	/// </summary>
	/// <param name="friendData">Friend data.</param>
	public void SetInfo(Friend.FriendData friendData)
	{
		SetInfo(friendData.userId, friendData.viewName, friendData.friendCode, friendData.friendStatus);
	}

	public void SetInfo(int userId, string userName, string friendCode, GameConst.FRIEND_STATUS friendStatus)
	{
		SingletonMonoBehaviour<IconManager>.Instance.GetIcon(userId, friendStatus, icon);
		targetUserId = userId;

		label_name.text = userName;
		label_code.text = Utility.convertFriendCode(friendCode);
		// Resetting here keeps a reason picked for an earlier user from carrying over.
		SetBlockReason(GameConst.BLOCK_REASON.OTHER);
	}

	private void SetBlockReason(GameConst.BLOCK_REASON reasonId)
	{
		this.reasonId = reasonId;
		label_block_reason.text = GameConst.BLOCK_REASON_TEXT(reasonId);
	}
}
