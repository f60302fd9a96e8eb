using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Record screen after a friend or local game's result: one row per player with the totals, built
/// with CreateObject, then sorted and stacked by FinalAdjustment. Retry plays again (a local game
/// with the same players, a friend game from the lobby); title leaves for the title.
/// </summary>
public class DialogRoomResultRecord : DialogBase
{
	[SerializeField]
	private MyInputDetector btn_retry;
	[SerializeField]
	private MyInputDetector btn_title;

	[SerializeField]
	private ResultRecordObject prefab_resultRecordObject;
	[SerializeField]
	private Transform root_resultRecordObject;

	/// <summary>
	/// Set to true once FinalAdjustment has run.
	/// </summary>
	[HideInInspector]
	public bool setData;

	public Action<GameConst.ROOMEXITMODE> progressAction;

	List<ResultRecordObject> resultRecordObjectList = new List<ResultRecordObject>();

	protected override void OverStart()
	{
		btn_retry.EntryTapAction(
			() =>
			{
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() =>
			{
				if (progressAction != null) {
					progressAction(TemporaryData.Instance.IsLocalGame() ? GameConst.ROOMEXITMODE.TO_LOCAL_RETRY : GameConst.ROOMEXITMODE.TO_LOBBY);
				}
			}
		);

		btn_title.EntryTapAction(
			() =>
			{
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() =>
			{
				if (progressAction != null) {
					progressAction(GameConst.ROOMEXITMODE.TO_TITLE);
				}
			}
		);
	}

	public void CreateObject(int userId)
	{
		ResultRecordObject obj = Instantiate(prefab_resultRecordObject, root_resultRecordObject) as ResultRecordObject;
		obj.transform.localScale = Vector3.one;
		obj.Set(gameObject, userId);
		resultRecordObjectList.Add(obj);
		obj.gameObject.SetActive(true);
	}

	/// <summary>
	/// Call this after every CreateObject call: rows go highest total first, stacked downward with
	/// a 10-unit gap.
	/// </summary>
	public void FinalAdjustment()
	{
		setData = true;
		resultRecordObjectList.Sort((ResultRecordObject r1, ResultRecordObject r2) => { return r2.sortValue - r1.sortValue; });

		float call = 0f;
		for (int i = 0; i < resultRecordObjectList.Count; i++)
		{
			resultRecordObjectList[i].transform.localPosition = Vector3.down * call;
			call += NGUIMath.CalculateRelativeWidgetBounds(resultRecordObjectList[i].transform, true).size.y + 10f;
		}
	}
}
