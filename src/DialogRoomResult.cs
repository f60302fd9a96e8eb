/*
 * A result screen that stacks one ResultObject per player under root_resultObject and passes taps
 * on to callbacks set by its owner. Callers create rows with CreateObject, then call
 * FinalAdjustment once all rows are added, which sorts them and lays them out. The progress, save,
 * good, point-detail and character-detail taps only invoke their Action fields when those are set.
 * The block flow is handled here, passing control to the block dialog and back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class DialogRoomResult : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_progress;
	[SerializeField]
	private MyInputDetector btn_save;

	[SerializeField]
	private ResultObject prefab_resultObject;
	[SerializeField]
	private Transform root_resultObject;		// 開始位置

	[HideInInspector]
	public bool setData;

	public Action progressAction;
	public Action saveAction;
	public Action<int> goodUserAction;
	public Action<int> pointDetailUserAction;
	public Action<List<int>,int> charaDetailUserAction;
	[SerializeField]
	private DialogFriend dialog_friend;
	[SerializeField]
	private DialogBlock dialog_block;

	List<ResultObject> resultObjectList = new List<ResultObject>();

	protected override void OverStart()
	{
		btn_progress.EntryTapAction(
			() =>
			{
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() =>
			{
				if(progressAction != null){
					progressAction();
				}
			}
		);

		btn_save.EntryTapAction(
			()=>
			{
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() =>
			{
				if(saveAction != null){
					saveAction();
				}
			}
		);

		// ローカルゲーム時と観戦のみならセーブボタンを非表示
		btn_save.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame() && !TemporaryData.Instance.IsLogGame());
		btn_save.gameObject.SetActive(false);
	}

	public void CreateObject(int userId, string userName, int point, bool win, int playerId, List<int> charaIds, int charaBuddyGroup, int subCharaId, int subCharaBuddyGroup, bool isDevUser)
	{
		ResultObject obj = Instantiate(prefab_resultObject, root_resultObject) as ResultObject;
		obj.transform.localScale = Vector3.one;
		// Each row receives this dialog's gameObject along with its data.
		obj.Set(gameObject, userId, userName, point, win, playerId, charaIds, charaBuddyGroup, subCharaId, subCharaBuddyGroup, isDevUser);
		resultObjectList.Add(obj);
		obj.gameObject.SetActive(true);
	}

	public void FinalAdjustment()
	{
		setData = true;
		// Sorts rows by sortValue in descending order (r2 minus r1), then stacks them from top to
		// bottom.
		resultObjectList.Sort((ResultObject r1, ResultObject r2) => { return r2.sortValue - r1.sortValue; });

		// 最後に調整
		float call = 0f;
		// Each row is placed at y = -call, and call then grows by the row's measured height plus
		// 10. Heights of 100 and 80 put rows at 0, -110 and -200.
		for (int i = 0; i < resultObjectList.Count; i++)
		{
			resultObjectList[i].transform.localPosition = Vector3.down * call;
			call += NGUIMath.CalculateRelativeWidgetBounds(resultObjectList[i].transform, true).size.y + 10f;
		}
	}

	/// <summary>
	/// Only the first row with a matching userId is updated.
	/// </summary>
	public void CompGood(int userId)
	{
		foreach (ResultObject obj in resultObjectList)
		{
			if (obj.userId == userId)
			{
				obj.CompGood();
				break;
			}
		}
	}

	void OnTapResultObjectGood(ResultObject resultObject)
	{
		if (goodUserAction != null)
		{
			goodUserAction(resultObject.userId);
		}
	}

	void OnTapResultObjectPointDetail(ResultObject resultObject)
	{
		if (pointDetailUserAction != null)
		{
			pointDetailUserAction(resultObject.userId);
		}
	}

    void OnTapResultObjectCharaDetail(ResultObject resultObject)
    {
        if (charaDetailUserAction != null)
        {
            charaDetailUserAction(resultObject.charaIds,resultObject.subCharaId);
        }
    }

	/// <summary>
	/// Closes this dialog and rewires the block dialog's callbacks on every call, replacing the
	/// earlier ones. On success the block dialog closes and a notice shows; confirming the notice
	/// updates the row and reopens this dialog. On error it only reopens this dialog.
	/// </summary>
	void OnTapResultObjectBlock(ResultObject resultObject)
	{
		CloseDialog();
		dialog_block.closeAction = () =>
		{
			OpenDialog();
		};
		dialog_block.blockAction = (int userId, GameConst.BLOCK_REASON reasonId) =>
		{
			HttpConnecter.ConnectFriendBlock(userId, (int)reasonId,
				(int rc)=>{
					dialog_block.CloseDialog();
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(
						"ブロックしました",
						() =>
						{
							resultObject.UpdateBlockStatus();
							OpenDialog();
						}
					);
				},
				(int rc, string s)=>{	// error
					dialog_block.CloseDialog();
					OpenDialog();
				}
			);
		};
		dialog_block.SetInfo(resultObject.userId, resultObject.userName, string.Empty, Friend.Instance.GetFriendStatus(resultObject.userId));
		dialog_block.OpenDialog();
	}

	public override void OpenDialog()
	{
		OpenShade();
		transform.Find("All").gameObject.SetActive(true);
		// Rows are shown again on every open, after the panel is activated.
		foreach (ResultObject obj in resultObjectList)
		{
			obj.Show();
		}
	}

	public override void CloseDialog()
	{
		CloseShade();
		transform.Find("All").gameObject.SetActive(false);
	}
}
