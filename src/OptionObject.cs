/*
 * Abstract base for option rows. Start wires the optional help button to report optionId through
 * helpAction, then calls OnLateStart so each subclass can register its own button handlers.
 * InitBase stores optionId and sets the name sprite or label.
 */
using UnityEngine;

public abstract class OptionObject : MonoBehaviour {

	/*	--	フィールド	--	*/
	#region FIELD

	[SerializeField]
	protected UISprite sp_name;//optionの画像の名前
	[SerializeField]
	protected UILabel label_name;//optionの名前

	/// <summary>
	/// Assigned by the owner. Subclasses call it with changeActionMethodName and their own
	/// arguments, and skip it when it is null.
	/// </summary>
	public System.Action<string,object[]> changeAction;
	protected string changeActionMethodName = string.Empty;
	[SerializeField]
	private MyInputDetector btn_help;
	public System.Action<int> helpAction;

	protected int optionId;

	#endregion

	/*	--	イベント・関数	--	*/
	#region EVENT

	//transform確定
	void Start () {
		if(btn_help != null){
			btn_help.EntryTapAction (()=>{
				SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
			},()=>{
				if(this.helpAction != null){
					this.helpAction(this.optionId);
				}
			});
		}

		this.OnLateStart ();
	}

	protected virtual void OnLateStart()
	{
		
	}

	protected void InitBase(int optionId, GraphicTextMap.ID nameId){
		this.optionId = optionId;
		NGUIUtility.SetGraphicTextMap (this.sp_name, this.label_name, nameId);
	}

	#endregion

}
