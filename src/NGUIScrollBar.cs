/*
 * Extends UIScrollBar with one alpha value shared by the bar, its background, the thumb, an area
 * widget and the up and down buttons.
 */
using UnityEngine;

/// <summary>
/// マスクテクスチャの底上げ対応などを含めた追加機能
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/NGUI Scroll Bar Ex")]
public class NGUIScrollBar : UIScrollBar {
	
	[SerializeField] private UIWidget mArea;
	[SerializeField] private UIWidget mThumbUp;
	[SerializeField] private UIWidget mThumbDown;

	public float _alpha {
		get {
			// Reads the foreground alpha first, then the background alpha, and reports 1 when
			// neither exists.
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}

		set {

			// バー
			if (mFG != null)
			{
				mFG.alpha = value;
				// Colliders are turned off at alpha 0.001 or below, so a faded-out part stops
				// receiving input; a Collider2D is checked only when there is no 3D Collider.
				if (mFG.GetComponent<Collider>() != null) mFG.GetComponent<Collider>().enabled = (mFG.alpha > 0.001f);
				else if (mFG.GetComponent<Collider2D>() != null) mFG.GetComponent<Collider2D>().enabled = (mFG.alpha > 0.001f);
			}
			
			// バー
			if (mBG != null)
			{
				mBG.alpha = value;
				if (mBG.GetComponent<Collider>() != null) mBG.GetComponent<Collider>().enabled = (mBG.alpha > 0.001f);
				else if (mBG.GetComponent<Collider2D>() != null) mBG.GetComponent<Collider2D>().enabled = (mBG.alpha > 0.001f);
			}

			// ボタン
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null)
				{
					w.alpha = value;
					if (w.GetComponent<Collider>() != null) w.GetComponent<Collider>().enabled = (w.alpha > 0.001f);
					else if (w.GetComponent<Collider2D>() != null) w.GetComponent<Collider2D>().enabled = (w.alpha > 0.001f);
				}
			}

			// エリア（マスク）
			if (null != mArea)
			{
				// The area and the up and down widgets only receive alpha; their colliders are
				// left as they are.
				mArea.alpha = value;
			}

			// 上下ボタン
			if (null != mThumbUp)
			{
				mThumbUp.alpha = value;
			}
			if (null != mThumbDown)
			{
				mThumbDown.alpha = value;
			}
		}
	}
}
