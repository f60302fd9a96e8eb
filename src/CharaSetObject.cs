/*
 * Renders one character set row. Each character is expanded into one icon per player, and the
 * icons, a count label and a name button are laid out in a frame whose height comes from their
 * measured bounds. Taps send OnTapCharaSetDecide or OnTapCharaSetDetail to the message target.
 * Icon objects are recycled through a pool between Set calls. In a local game the decide button is
 * disabled unless every character checked is both enabled and owned, and a tap then shows a notice
 * instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaSetObject : ScrollUnitObject
{
	[SerializeField]
	private UITexture frame;

	[SerializeField]
	private DialogCharaObject charaView;

	[SerializeField]
	private MyInputDetector btn_setNameDecide;

	[SerializeField]
	private UILabel label_groupCount;

	private List<DialogCharaObject> poolCharaView = new List<DialogCharaObject>();
	private List<DialogCharaObject> showCharaView = new List<DialogCharaObject>();
	private bool enableSetUse = true;

	private void Awake()
	{
		btn_setNameDecide.EntryTapAction(() => {
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
		}, () => {
			if(enableSetUse) {
				messageTarget.SendMessage("OnTapCharaSetDecide", id);
			} else {
				ForwardDialog.Instance.ShowDialog("使用できない役職があります\n役職を購入してください");
			}
		});
	}

	public override void Set(GameObject messageTarget, ScrollUnitData unitData)
	{
		this.messageTarget = messageTarget;
		CharaSetData charaSetData = (CharaSetData)unitData;

		id = charaSetData.setId;
		btn_setNameDecide.GetComponent<NGUIButton>().SetTextLabel(charaSetData.setName);
		// Icons from the previous Set are moved back to the template position, hidden and returned
		// to the pool before the new set is built.
		foreach(DialogCharaObject item in showCharaView) {
			item.transform.localPosition = charaView.transform.localPosition;
			item.gameObject.SetActive(false);
			poolCharaView.Add(item);
		}
		showCharaView.Clear();

		List<int> groupCharaList = new List<int>();
		// Example: entries of 3 players of id 1 and 1 player of id 5 become the list 1,1,1,5.
		for(int i = 0; i < charaSetData.charaData.Count; i++) {
			for(int j = 0; j < charaSetData.charaData[i].playerCount; j++) {
				groupCharaList.Add(charaSetData.charaData[i].charaId);
			}
		}
		JrUtility.createRoomDetailCharas(groupCharaList, label_groupCount, charaView, onTapCharaDetail, showCharaView, poolCharaView, 45f, 65f);
		UpdateEnable();

		// サイズ調整
		float distSpace = 15f;	// 一つ目のSpace
		float nameSpace = 30f;	// キャラクリストの下の余白
		float charaHeight	 = NGUIMath.CalculateRelativeWidgetBounds(charaView.transform.parent, true).size.y;
		float countHeight    = NGUIMath.CalculateRelativeWidgetBounds(label_groupCount.transform, true).size.y;
		float buttonHeight   = NGUIMath.CalculateRelativeWidgetBounds(btn_setNameDecide.transform, true).size.y;

		// 更新高さ
		float updateHeight = charaHeight + countHeight + buttonHeight +
							 distSpace * 2f + nameSpace * 2f;
		// The frame height is the three measured heights plus two top spaces and two name spaces,
		// for example 100+20+60+30+60 = 270.
		frame.height = (int)updateHeight;

		charaView.transform.parent.localPosition  = charaView.transform.parent.localPosition.setVectorY(-distSpace);
		label_groupCount.transform.localPosition  = label_groupCount.transform.localPosition.setVectorY(-(distSpace + charaHeight + nameSpace + countHeight / 2f));
		// The button is centred distSpace plus half its own height above the frame bottom.
		btn_setNameDecide.transform.localPosition = btn_setNameDecide.transform.localPosition.setVectorY(-updateHeight + (distSpace + buttonHeight / 2f));
	}

	public void SetScrollTargetForButton(NGUIScrollView targetScrollView)
	{
		foreach(DialogCharaObject chara in showCharaView) {
			chara.GetComponent<NGUIDragScrollView>().scrollView = targetScrollView;
		}
		btn_setNameDecide.GetComponent<NGUIDragScrollView>().scrollView = targetScrollView;
	}

	public void UpdateEnable()
	{
		enableSetUse = true;
		// The template charaView is checked as well as every shown icon.
		enableSetUse &= UpdateEnableChara(charaView);
		foreach(DialogCharaObject charaObject in showCharaView) {
			enableSetUse &= UpdateEnableChara(charaObject);
		}
		// ボタンの状態を更新
		btn_setNameDecide.GetComponent<NGUIButton>().SetActive(enableSetUse);
	}

	private bool UpdateEnableChara(DialogCharaObject mCharaObject)
	{
		bool enableUse = true;
		// Outside local games, every character counts as usable.
		if(TemporaryData.Instance.IsLocalGame()) {
			enableUse = (TemporaryData.Instance.charaList[mCharaObject.charaId].enableUse &&
						 TemporaryData.Instance.charaList[mCharaObject.charaId].own);
		}
		// ボタンの状態を更新
		mCharaObject.GetComponent<NGUIButton>().SetActive(enableUse);
		return enableUse;
	}
	
	private void onTapCharaDetail(int tapCharaId)
	{
		if(messageTarget != null) {
			messageTarget.SendMessage("OnTapCharaSetDetail", tapCharaId, SendMessageOptions.DontRequireReceiver);
		}
	}
}
