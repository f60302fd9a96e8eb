/*
 * Scrolls a label from right to left across a frame sized to the screen when the text is wider
 * than the visible area, and places it without moving otherwise. SetData and SetLabel change the
 * content and restart through StartMove. StartMove stops any running scroll coroutine before it
 * starts another, so only one runs at a time.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ScrollLabel : MonoBehaviour {
	[SerializeField] UIWidget frame;
	[SerializeField] UIWidget frameMask;
	[SerializeField] UILabel label;
	[SerializeField] float width;

	IEnumerator enumMove;
	float viewWidth;

	const float MARGIN = 10f;
	float SPEED = -3f;

	void Start()
	{
		StartMove ();
	}

	/// <summary>
	/// 移動を開始
	/// </summary>
	void StartMove()
	{

		frame.width = UIForward.Instance.ScreenWidth;
		frameMask.width = UIForward.Instance.ScreenWidth - 70;
		// The visible width is 70 units narrower than the screen; for example, a 1000-wide screen
		// gives 930.
		viewWidth = UIForward.Instance.ScreenWidth - 70;

		// Sizes are applied even when inactive, but no coroutine is started, since Unity cannot
		// run one on an inactive object.
		if (!gameObject.activeSelf)
			return;

		//以前の移動を停止
		if (enumMove != null) {
			StopCoroutine (enumMove);
			enumMove = null;
		}

		//表示幅がラベルより広い場合は、スクロールせずに配置する
		if (viewWidth > label.width) {
			// Sets the label's x to -label.width / 2; for example, a 300-wide label goes to -150.
			label.transform.localPosition = Utility.setVectorX (label.transform.localPosition, -label.width / 2f);
			return;
		} else {
			//新しく移動を開始
			enumMove = Move ();
			StartCoroutine (enumMove);
		}
	}

	IEnumerator Move() {

		//スクロールラベルを初期位置へ
		label.transform.localPosition = Utility.setVectorX(label.transform.localPosition, viewWidth / -2f + MARGIN);

		//停止中
		yield return new WaitForSeconds(4.0f);

		while (true) {
			// 左端まで移動
			float limitx = -viewWidth / 2f - label.width;
			while (true) {
				float nextx = label.transform.localPosition.x + SPEED;
				label.transform.localPosition = Utility.setVectorX(label.transform.localPosition, nextx);
				if (nextx <= limitx)
					break;
				yield return null;
			}
			// 右端にジャンプ
			label.transform.localPosition = Utility.setVectorX(label.transform.localPosition, viewWidth / 2f);


			// 初期位置まで移動
			limitx = -viewWidth / 2f + MARGIN;
			while (true) {
				float nextx = label.transform.localPosition.x + SPEED;
				label.transform.localPosition = Utility.setVectorX(label.transform.localPosition, nextx);
				if (nextx <= limitx)
					break;
				yield return null;
			}
		}
	}

	/// <summary>
	/// ラベルを設定
	/// </summary>
	public void SetLabel(string text)
	{
		label.text = text;
		StartMove ();
	}

	/// <summary>
	/// データを設定
	/// </summary>
	public void SetData(string text, string spriteName)
	{
		//画像を変更
		if (frame.GetComponent<UISprite> () != null) {
			frame.GetComponent<UISprite> ().spriteName = spriteName;
		}

		//ラベルテキストを設定
		SetLabel (text);
	}
}
