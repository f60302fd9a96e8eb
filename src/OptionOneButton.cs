/*
 * Option row with one button whose label Init sets. A tap plays a sound and calls changeAction
 * with the stored method name.
 */
using UnityEngine;

public class OptionOneButton : OptionObject {

	/*	--	フィールド	--	*/
	#region FIELD

	[SerializeField]
	private MyInputDetector btn_positive;

	#endregion

	protected override void OnLateStart()
	{
		//タッチ
		this.btn_positive.EntryTapAction (()=>{
			SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		},()=>{
			if(this.changeAction != null){
				// No value is involved, so the argument array passed is null.
				this.changeAction(this.changeActionMethodName,null);
			}
		});

	}

	/// <summary>
	/// 自分の値を初期化
	/// </summary>
	/// <param name="nameId">名前</param>
	/// <param name="btnLabel">ボタンの表示</param>
	public void Init(int optionId, GraphicTextMap.ID nameId, GraphicTextMap.ID btnLabel, string changeActionMethodName)
	{
		this.InitBase (optionId, nameId);
		this.btn_positive.GetComponent<NGUIButton> ().SetText (btnLabel);
		this.changeActionMethodName = changeActionMethodName;
	}
}
