using UnityEngine;

/// <summary>
/// Option row that only shows a value as text and has no controls of its own.
/// </summary>
public class OptionNum : OptionObject {

	[SerializeField]
	private UILabel label_value;

	protected override void OnLateStart()
	{
		
	}

	/// <summary>
	/// 自分の値を初期化
	/// </summary>
	/// <param name="nameId">名前</param>
	/// <param name="value">値</param>
	public void Init(int optionId, GraphicTextMap.ID nameId, string value)
	{
		this.InitBase (optionId,nameId);

		// Shown as given; no formatting is applied to the value here.
		this.label_value.text = value;
	}


	/// <summary>
	/// 値を更新
	/// </summary>
	/// <param name="value">値</param>
	public void UpdateValue(string value)
	{
		this.label_value.text = value;
	}

}
