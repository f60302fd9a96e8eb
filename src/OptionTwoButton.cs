/*
 * Option row with a positive and a negative button acting as a two-way switch. Tapping positive
 * stores 1 and tapping negative stores 0; both buttons are then restyled from the value, and
 * changeAction receives it.
 */
using UnityEngine;

public class OptionTwoButton : OptionObject {

	/*	--	フィールド	--	*/
	#region FIELD

	[SerializeField]
	private MyInputDetector btn_change_positive;
	[SerializeField]
	private MyInputDetector btn_change_negative;

	private int value;

	#endregion

	protected override void OnLateStart()
	{
		//タッチ
		this.btn_change_positive.EntryTapAction (()=>{
			JrUtility.PlaySe(SoundStore.LIST.SE_DECISION);
		},()=>{
			this.value = 1;
			// The positive button gets SetActive(value > 0, value == 0) and the negative button
			// the reverse. With value 1, positive gets (true, false) and negative gets (false,
			// true).
			this.btn_change_positive.GetComponent<NGUIButton>().SetActive((this.value > 0),(this.value == 0));
			this.btn_change_negative.GetComponent<NGUIButton>().SetActive((this.value == 0),(this.value > 0));

			if(this.changeAction != null){
				this.changeAction(this.changeActionMethodName,new object[]{this.value});
			}
		});

		this.btn_change_negative.EntryTapAction (()=>{
			JrUtility.PlaySe(SoundStore.LIST.SE_DECISION);
		},()=>{
			this.value = 0;
			this.btn_change_positive.GetComponent<NGUIButton>().SetActive((this.value > 0),(this.value == 0));
			this.btn_change_negative.GetComponent<NGUIButton>().SetActive((this.value == 0),(this.value > 0));

			if(this.changeAction != null){
				this.changeAction(this.changeActionMethodName,new object[]{this.value});
			}
		});

	}

	/// <summary>
	/// 自分の値を初期化
	/// </summary>
	/// <param name="nameId">名前</param>
	/// <param name="value">値</param>
	public void Init(int optionId,GraphicTextMap.ID nameId,int value, GraphicTextMap.ID btnPositiveLabel, GraphicTextMap.ID btnNegativeLabel, string changeActionMethodName)
	{
		this.InitBase (optionId,nameId);
		this.btn_change_positive.GetComponent<NGUIButton> ().SetText (btnPositiveLabel);
		this.btn_change_negative.GetComponent<NGUIButton> ().SetText (btnNegativeLabel);
		this.changeActionMethodName = changeActionMethodName;
		// Init counts any positive value as the positive state, while taps only ever store 1 or 0.
		this.value = value;
		this.btn_change_positive.GetComponent<NGUIButton>().SetActive((value > 0),(value == 0));
		this.btn_change_negative.GetComponent<NGUIButton>().SetActive((value == 0),(value > 0));
	}
}
