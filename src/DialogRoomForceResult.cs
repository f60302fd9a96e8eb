/*
 * Dialog for setting up a forced result: time of day, winning side, the setWinYouko, setWinKoibito
 * and setWinZombie flags, two extra winning characters and a wait time, all read by the caller
 * through public fields and properties. OverStart wires each pair of arrow buttons to a cycling
 * change method, fills addwinCharaIds from the character master, then calls ChangeWinGroup(0) to
 * refresh the win-group label. Exec closes the dialog and then raises execAction.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// DialogRoomForceResult
/// </summary>
public class DialogRoomForceResult : DialogBase
{
	[SerializeField] private MyInputDetector btn_exec = default;
	public System.Action execAction;

	[SerializeField] private UILabel label_time = default;
	[SerializeField] private MyInputDetector btn_time_L = default;
	[SerializeField] private MyInputDetector btn_time_R = default;
	[HideInInspector]
	public RoomBg.STATE_BG setTime = RoomBg.STATE_BG.EVENING;
	
	[SerializeField] private UILabel label_winGroup = default;
	[SerializeField] private MyInputDetector btn_winGroup_L = default;
	[SerializeField] private MyInputDetector btn_winGroup_R = default;
	[HideInInspector]
	public int setWinVil;

	[SerializeField] private UILabel label_winYouko = default;
	[SerializeField] private MyInputDetector btn_winYouko_L = default;
	[SerializeField] private MyInputDetector btn_winYouko_R = default;
	[HideInInspector]
	public bool setWinYouko;

	[SerializeField] private UILabel label_winKoibito = default;
	[SerializeField] private MyInputDetector btn_winKoibito_L = default;
	[SerializeField] private MyInputDetector btn_winKoibito_R = default;
	[HideInInspector]
	public bool setWinKoibito;

	[SerializeField] private UILabel label_winZombie = default;
	[SerializeField] private MyInputDetector btn_winZombie_L = default;
	[SerializeField] private MyInputDetector btn_winZombie_R = default;
	[HideInInspector]
	public bool setWinZombie;

	[SerializeField] private UILabel label_addWin1 = default;
	[SerializeField] private MyInputDetector btn_addWin1_L = default;
	[SerializeField] private MyInputDetector btn_addWin1_R = default;
	int setAddWinIndex1;
	/// <summary>
	/// Maps the chosen index into the list OverStart fills, so index 0 yields the placeholder 0
	/// that stands for none.
	/// </summary>
	public int setAddWin1{ get{ return addwinCharaIds[setAddWinIndex1]; } }

	[SerializeField] private UILabel label_addWin2 = default;
	[SerializeField] private MyInputDetector btn_addWin2_L = default;
	[SerializeField] private MyInputDetector btn_addWin2_R = default;
	int setAddWinIndex2;
	public int setAddWin2{ get{ return addwinCharaIds[setAddWinIndex2]; } }

	[SerializeField] private UILabel label_waitTime = default;
	[SerializeField] private MyInputDetector btn_waitTime_L = default;
	[SerializeField] private MyInputDetector btn_waitTime_R = default;
	/// <summary>
	/// Seconds from 0 to 10; the left arrow counts up and the right counts down, each wrapping,
	/// e.g. 10 then left gives 0.
	/// </summary>
	public float waitTime;


	//===================================================
	List<int> addwinCharaIds = new List<int>(){};
	//===================================================


	//=========================================================================================

	/// <summary>
	/// 上位で勝手に呼ばれる
	/// </summary>
	protected override void OverStart()
	{
		btn_exec.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
				execAction?.Invoke();
			}
		);

		// Both time arrows call the same toggle, since there are only two times.
		btn_time_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeTime();
			}
		);

		btn_time_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeTime();
			}
		);

		btn_winGroup_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinGroup(-1);
			}
		);

		btn_winGroup_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinGroup(1);
			}
		);

		btn_winYouko_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				// Both arrows of each flag row call the same toggle, because a bool has only two
				// states.
				ChangeWinOther(ref setWinYouko, ref label_winYouko);
			}
		);

		btn_winYouko_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinOther(ref setWinYouko, ref label_winYouko);
			}
		);

		btn_winKoibito_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinOther(ref setWinKoibito, ref label_winKoibito);
			}
		);

		btn_winKoibito_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinOther(ref setWinKoibito, ref label_winKoibito);
			}
		);

		btn_winZombie_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinOther(ref setWinZombie, ref label_winZombie);
			}
		);

		btn_winZombie_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeWinOther(ref setWinZombie, ref label_winZombie);
			}
		);


		btn_addWin1_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeAddWin(ref setAddWinIndex1, ref label_addWin1, -1);
			}
		);

		btn_addWin1_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeAddWin(ref setAddWinIndex1, ref label_addWin1, 1);
			}
		);

		btn_addWin2_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeAddWin(ref setAddWinIndex2, ref label_addWin2, -1);
			}
		);

		btn_addWin2_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				ChangeAddWin(ref setAddWinIndex2, ref label_addWin2, 1);
			}
		);

		btn_waitTime_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				waitTime = waitTime + 1;
				if(waitTime > 10)
				{
					waitTime = 0;
				}
				label_waitTime.text = (int)waitTime + "秒";
			}
		);

		btn_waitTime_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
				waitTime = waitTime - 1;
				if(waitTime < 0)
				{
					waitTime = 10;
				}
				label_waitTime.text = (int)waitTime + "秒";
			}
		);

		//定型データ
		//比較用空データ
		addwinCharaIds.Add(0);
		//全追加勝利キャラ
		var allKeys = MasterCharacter.Instance.GetDataKeyList();
		// Adds every character whose termAddwin is above 0 after the placeholder at index 0, in
		// the order GetDataKeyList returns them.
		foreach (int key in allKeys)
        {
			var data = MasterCharacter.Instance.GetData(key);
			if(data.termAddwin > 0)
			{
				addwinCharaIds.Add(key);
			}
        }

		//表示用
		ChangeWinGroup(0);
	}

	/// <summary>
	/// Any value other than EVENING, including one set from outside, switches back to EVENING.
	/// </summary>
	private void ChangeTime()
	{
		if(setTime == RoomBg.STATE_BG.EVENING)
		{
			setTime = RoomBg.STATE_BG.MIDNIGHT;
			label_time.text = "深夜";
		}
		else
		{
			setTime = RoomBg.STATE_BG.EVENING;
			label_time.text = "夕方";
		}
	}

	private void ChangeWinGroup(int add)
	{
		// Wraps within 0..2 in both directions, e.g. 2 + 1 gives 0 and 0 - 1 gives 2; a step of 0
		// only refreshes the label.
		setWinVil = setWinVil + add;
		if(setWinVil > 2)
		{
			setWinVil = 0;
		}
		if(setWinVil < 0)
		{
			setWinVil = 2;
		}
		ChangeWinGroup();
	}

	private void ChangeWinGroup()
	{
		// A value outside 0..2 leaves the label as it was.
		if(setWinVil == 0)
		{
			label_winGroup.text = "市民";
		}
		if(setWinVil == 1)
		{
			label_winGroup.text = "人狼";
		}
		if(setWinVil == 2)
		{
			label_winGroup.text = "引分";
		}
	}

	/// <summary>
	/// ref lets one method serve all three flag fields by writing the toggled value back into
	/// whichever field was passed.
	/// </summary>
	private void ChangeWinOther(ref bool setWin, ref UILabel label)
	{
		if(setWin)
		{
			setWin = false;
			label.text = "なし";
		}
		else
		{
			setWin = true;
			label.text = "勝利";
		}
	}

	private void ChangeAddWin(ref int addwinIndex, ref UILabel label, int add)
	{
		// Wraps over the whole list, e.g. with 4 entries, left from 0 gives 3 and right from 3
		// gives 0.
		addwinIndex = addwinIndex + add;
		if(addwinIndex < 0)
		{
			addwinIndex = addwinCharaIds.Count-1;
		}
		if(addwinIndex > addwinCharaIds.Count-1)
		{
			addwinIndex = 0;
		}

		// Index 0 is the placeholder, so it shows none instead of looking up character 0.
		if(addwinIndex == 0)
		{
			label.text = "なし";
		}
		else
		{
			label.text = MasterCharacter.Instance.GetData(addwinCharaIds[addwinIndex]).charaName;
		}
	}
}
