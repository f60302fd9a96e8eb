/*
 * Integer option row with plus and minus buttons bounded by valueMin and valueMax. Each tap clamps
 * the value, updates the label, hides any button that can no longer move the value, and passes the
 * new value to changeAction.
 */
using UnityEngine;

public class OptionNumButton : OptionObject {

	/*	--	フィールド	--	*/
	#region FIELD

	[SerializeField]
	private UILabel label_value;

	[SerializeField]
	private MyInputDetector btn_positive;
	[SerializeField]
	private MyInputDetector btn_negative;

	private int valueMin;
	private int valueMax;

	private int value;

	#endregion

	protected override void OnLateStart()
	{
		//タッチ
		this.btn_positive.EntryTapAction (()=>{
			JrUtility.PlaySe(SoundStore.LIST.SE_SCROLL);
		},()=>{
			// Mathf.Min holds the value at valueMax. For example, with min 0, max 3 and value 2, a
			// tap gives 3, hides the plus button and shows the minus button.
			this.value = Mathf.Min(this.value+1,this.valueMax);
			this.label_value.text = this.value.ToString();

			this.btn_positive.gameObject.SetActive((this.value < this.valueMax));
			this.btn_negative.gameObject.SetActive((this.value > this.valueMin));

			if(this.changeAction != null){
				// The new value is sent boxed in a one-element array, together with the method
				// name that Init stored.
				this.changeAction(this.changeActionMethodName,new object[]{this.value});
			}
		});

		this.btn_negative.EntryTapAction (()=>{
			JrUtility.PlaySe(SoundStore.LIST.SE_SCROLL);
		},()=>{
			this.value = Mathf.Max(this.value-1,this.valueMin);
			this.label_value.text = this.value.ToString();

			this.btn_positive.gameObject.SetActive((this.value < this.valueMax));
			this.btn_negative.gameObject.SetActive((this.value > this.valueMin));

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
	public void Init(int optionId, GraphicTextMap.ID nameId, int value,int valueMin,int valueMax, string changeActionMethodName)
	{
		// The tap handlers read these fields only when tapped, so Init may run before or after
		// Start wires them.
		this.InitBase (optionId,nameId);

		this.label_value.text = value.ToString();
		this.changeActionMethodName = changeActionMethodName;
		this.value = value;
		this.valueMin = valueMin;
		this.valueMax = valueMax;

		this.btn_positive.gameObject.SetActive((value < valueMax));
		this.btn_negative.gameObject.SetActive((value > valueMin));
	}
}
