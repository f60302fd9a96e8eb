/*
 * Modal dialog singleton with one or two buttons. ShowDialog sets the message, sizes the frame to
 * the text, labels the buttons through ButtonTextId, stores the callbacks and enables the
 * input-blocking board and the panel. Button taps play a sound and then run OnButtonA or
 * OnButtonB.
 */
using System;
using UnityEngine;

public class ErrorDialog : SingletonMonoBehaviour<ErrorDialog> {

	/// <summary>
	/// Indexed by (int)ButtonText, so both lists must keep the same order; ButtonText.OK is index
	/// 2, which gives BUTTON_OK.
	/// </summary>
	static private GraphicTextMap.ID[] ButtonTextId = new GraphicTextMap.ID[] { 
		GraphicTextMap.ID.BUTTON_YES,
		GraphicTextMap.ID.BUTTON_TITLE,
		GraphicTextMap.ID.BUTTON_OK,
		GraphicTextMap.ID.BUTTON_QUIT,
		GraphicTextMap.ID.BUTTON_TOIAWASE
	};

	public enum ButtonText{
		YES,
		TITLE,
		OK,
		QUIT,
		TOIAWASE,
	}

	[SerializeField] private Collider2D boardCollider;
	[SerializeField] private UIWidget board;
	[SerializeField] private MyInputDetector btn_A;
	[SerializeField] private MyInputDetector btn_B;

	[SerializeField] private Transform dialog;
	[SerializeField] private UIWidget dialog_frame;
	[SerializeField] private UILabel dialog_text;

	private Action AAction;
	private Action BAction;

	public override void Awake(){
		base.Awake();
		// If either board reference is unset, the object is disabled and no button handlers are
		// wired.
		if (boardCollider == null || board == null) {
			gameObject.SetActive (false);
			return;
		}

		// The board starts off so it does not block input until SetActive(true).
		boardCollider.enabled = false;
		board.enabled = false;
		btn_A.EntryTapAction (() =>{
			SoundManager.PlaySe( SoundStore.getSound( SoundStore.LIST.SE_DECISION ), false );
		}, () => {
			OnButtonA();
		});
		btn_B.EntryTapAction (() =>{
			SoundManager.PlaySe( SoundStore.getSound( SoundStore.LIST.SE_DECISION ), false );
		}, () => {
			OnButtonB();
		});
	}

	// ダイアログの表示 
	public void ShowDialog( string message, ButtonText aLabel, Action AAction )
	{
		dialog_text.text = message;

		SetSize ();

		btn_A.GetComponent<NGUIButton>().SetText( ButtonTextId[(int)aLabel] );
		// The single button is centered at x 0 and button B is hidden.
		btn_A.transform.localPosition = Utility.setVectorX( btn_A.transform.localPosition, 0 );

		btn_B.gameObject.SetActive (false);

		// Assigning null before += leaves only the new callback, and clearing BAction keeps a
		// callback from an earlier call from running.
		this.AAction = null;
		this.AAction += AAction;
		BAction = null;
		SetActive (true);
	}

	// ダイアログの表示 
	public void ShowDialog( string message, ButtonText aLabel, ButtonText bLabel, Action AAction, Action BAction )
	{
		dialog_text.text = message;

		SetSize ();

		btn_A.GetComponent<NGUIButton>().SetText( ButtonTextId[(int)aLabel] );
		btn_A.transform.localPosition = Utility.setVectorX( btn_A.transform.localPosition, -110f );

		btn_B.GetComponent<NGUIButton>().SetText( ButtonTextId[(int)bLabel] );
		btn_B.transform.localPosition = Utility.setVectorX( btn_A.transform.localPosition, 110f );
		btn_B.gameObject.SetActive (true);

		this.AAction = null;
		this.AAction += AAction;
		this.BAction = null;
		this.BAction += BAction;
		SetActive( true );
	}

	private void SetSize(){
		// Text 60 tall gives a height of 204, text at y 67 and buttons at y -47.
		int totalHeight = ((144) + (int)dialog_text.printedSize.y);	// ボタンの影の距離を考慮した値	指定サイズの根拠は不明
		float textY = (totalHeight/2f) - 35f;	// テキストの上部に間隔を開けている
		dialog_frame.height = totalHeight;
		dialog_text.transform.localPosition = Vector3.up * textY;
		btn_A.transform.localPosition = Utility.setVectorY( btn_A.transform.localPosition, -(totalHeight/2f) + 55f );
		btn_B.transform.localPosition = Utility.setVectorY( btn_B.transform.localPosition, -(totalHeight/2f) + 55f );
	}

	private void OnButtonA()
	{
		// A hides the dialog before running its callback, so the callback can open another dialog.
		SetActive (false);
		if (AAction != null) {
			AAction ();
		}
	}

	private void OnButtonB()
	{
		// B runs its callback without hiding the dialog; the callback has to close it if needed.
		if (BAction != null) {
			BAction ();
		}
	}

	/// <summary>
	/// The collider and board widget block input behind the dialog, and the dialog object holds its
	/// visible content.
	/// </summary>
	public void SetActive( bool isActive )
	{

		boardCollider.enabled = isActive;
		board.enabled = isActive;
		dialog.gameObject.SetActive ( isActive );
	}
}
