/*
 * Lays out the in-game room screen for two cases: with or without a stage banner, and local or
 * online play. SwitchUI first shows or hides the online-only areas and places the player count and
 * member area by the local-game flag. It then applies one of two fixed sets of positions, clip
 * region, scroll bounds and collider sizes, and finally hides the remaining online-only objects.
 * Every value is absolute, so calling it again with the other flag fully replaces the previous
 * layout.
 */
using UnityEngine;
using DG.Tweening;

public class RoomUISwitcher : MonoBehaviour
{
	#region 予告勝利用アニメーション3
	[SerializeField]
	private UIWidget	bgfog			= null;			//! 背景霧
	[SerializeField]
	private Transform	bgTopFrame		= null;			//! トップの信号フレーム
	[SerializeField]
	private Transform	upperInfos		= null;			//! アップパー(歯車・VOTEメッセージ・ロング時投票ボタン)
	[SerializeField]
	private Transform	upperTimers		= null;			//! アップパー(タイマー・ルール名・ルールスキル症戦)
	[SerializeField]
	private Transform	subButtons		= null;			//! サブボタン
	[SerializeField]
	private Transform	messageAreaAll	= null;			//! メッセージエリア全体
	[SerializeField]
	private UIPanel		messageAreaPanel= null;			//! メッセージエリア内のパネル
	[SerializeField]
	private Transform	messageAreaOffset = null;		//! メッセージがパネル範囲から出ないようにオフセット
	[SerializeField]
	private BoxCollider2D	messagesScrollCollider = null;		// メッセージエリアのコライダー(スクロール用)
	[SerializeField]
	private Transform	commentBtnAreaAll = null;		//! コメントエリア
	[SerializeField]
	private Transform	selectAreaAll	= null;			//! 投票・能力選択エリア全体
	[SerializeField]
	private Transform	memberFrameAreaAll = null;		//! メンバーフレームエリア全体(背景とエリア)
	[SerializeField]
	private Transform	memberArea		= null;			//! メンバーエリア
	[SerializeField]
	private	Transform	playerCount		= null;			//! 現在の人数エリア
	[SerializeField]
	private Transform	memberAreaBgOnline = null;		//! 背景オンライン
	[SerializeField]
	private Transform	memberAreaBgOffline = null;		//! 背景オフライン
	[SerializeField]
	private Transform	stageResult         = null;         //! ステージ上の勝敗メッセージ

	/// <summary>
	/// ゲーム画面の予告時のUI設定
	/// </summary>
	public void SwitchUI(bool showBanner)
	{
		messageAreaAll.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());		//! 表示・非表示切替え
		commentBtnAreaAll.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());	//! 表示・非表示切替え
		selectAreaAll.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());		//! 表示・非表示切替え
		memberFrameAreaAll.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());	//! 表示・非表示切替え
		// In a local game the player count drops to -733, below the hidden member frame; online it
		// sits at -242.
		playerCount.transform.localPosition = playerCount.transform.localPosition.setVectorY(TemporaryData.Instance.IsLocalGame() ? -733f : -242f);
		memberArea.transform.localPosition = memberArea.transform.localPosition.setVectorY(-850f);
		// Exactly one of the two member backgrounds is active: the offline one in a local game,
		// the online one otherwise.
		memberAreaBgOnline.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());
		memberAreaBgOffline.gameObject.SetActive(TemporaryData.Instance.IsLocalGame());
		memberArea.transform.localPosition = memberArea.transform.localPosition.setVectorY( TemporaryData.Instance.IsLocalGame() ? -850f : -380f );
		
		// The banner layout sits 100 units lower than the no-banner layout; upperTimers takes this
		// target after the branch, so both branches share that one move.
		float movePosYTarget = showBanner ? 376f : 476f;
		if( showBanner == true )	//! ステージバナー表示用に設定
		{
			bgfog.transform.localScale		= new Vector3(1.76f, 1.75f, 1f);	//! 背景大きさ
			bgTopFrame.transform.localPosition = upperInfos.transform.localPosition.setVectorY(547f);
			upperInfos.transform.localPosition = upperInfos.transform.localPosition.setVectorY(391f);
			subButtons.transform.localPosition = subButtons.transform.localPosition.setVectorY(0f);
			// A clip centre of 103 with height 636 spans -215 to 421, while the other branch's 153
			// and 736 span -215 to 521, so the bottom edge stays fixed and only the top gains 100
			// units.
			messageAreaPanel.baseClipRegion    = new Vector4(0f,103f,720f,636f);									//! 表示範囲
			messageAreaOffset.transform.localPosition = messageAreaOffset.transform.localPosition.setVectorY(230f);
			messageAreaPanel.GetComponent<NGUIScrollView>().constraintRect = new Rect(-360f,-208f,720f,500f);		//! スクロール範囲
			// A collider 630 high at offset 110 spans -205 to 425, and without the banner 730 at
			// 160 spans -205 to 525, following the clip region's fixed bottom and moving top.
			messagesScrollCollider.size        = new Vector2(700f,630f);											//! スクロールエリアのコライダーサイズ
			messagesScrollCollider.offset	   = new Vector2(0f,110f);											//! スクロールエリアコライダー位置修正
			stageResult.transform.localPosition = stageResult.transform.localPosition.setVectorY(0f);
		}
		else
		{
			bgfog.transform.localScale			= new Vector3(1.76f, 2f, 1f);	//! 背景大きさ
			bgTopFrame.transform.localPosition = upperInfos.transform.localPosition.setVectorY(647f);
			upperInfos.transform.localPosition = upperInfos.transform.localPosition.setVectorY(491f);
			subButtons.transform.localPosition = subButtons.transform.localPosition.setVectorY(100f);
			messageAreaPanel.baseClipRegion    = new Vector4(0f,153f,720f,736f);									//! 表示範囲
			messageAreaOffset.transform.localPosition = messageAreaOffset.transform.localPosition.setVectorY(330f);
			// The scroll constraint grows from 500 to 600 in height, in step with the clip region
			// and collider.
			messageAreaPanel.GetComponent<NGUIScrollView>().constraintRect = new Rect(-360f,-208f,720f,600f);		//! スクロール範囲
			messagesScrollCollider.size        = new Vector2(700f,730f);											//! スクロールエリアのコライダーサイズ
			messagesScrollCollider.offset	   = new Vector2(0f,160f);											//! スクロールエリアコライダー位置修正
			stageResult.transform.localPosition = stageResult.transform.localPosition.setVectorY(60f);

		}
		upperTimers.transform.localPosition = upperTimers.transform.localPosition.setVectorY(movePosYTarget); //! 全体的に移動

		//! ---------ローカルでは非表示にするUI等の設定（上部に混ぜているので呼び出しが下になっています）
		upperInfos.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());	//! 表示・非表示切替え
		// These toggles run after the branch, so objects are repositioned even when they end up
		// hidden in a local game.
		subButtons.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());	//! 表示・非表示切替え
		messageAreaPanel.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());	//! 表示・非表示切替え
		// The scroll collider is turned off along with the panel, so the hidden message area has
		// no active scroll collider.
		messagesScrollCollider.gameObject.SetActive(!TemporaryData.Instance.IsLocalGame());
	}
	#endregion
}
