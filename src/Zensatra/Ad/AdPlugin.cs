/*
 * Base for the banner adapters AdManager creates. AdManager calls SetParameter with the server's
 * list, then CreateBanner, and only after that SetVisible and Reload; DestroyBanner comes when the
 * adapters are replaced.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.Ad
{
	// バナー広告プラグインラッパー基底クラス
	public abstract class AdPlugin : MonoBehaviour
	{
		// 広告位置
		public enum Position
		{
			Top,
			Bottom,
			TopLeft,
			TopRight,
			BottomLeft,
			BottomRight,
		}

		//============================================================================================
		// バナー広告のAPIメソッド
		//

		// パラメータ設定（アダプタごとの固有版）
		public abstract void SetParameter(List<object> parameter);

		// バナー生成要求
		public abstract void CreateBanner(Position position);

		// バナー破棄要求
		public abstract void DestroyBanner();

		// バナー表示
		public abstract void SetVisible(bool visible);

		// 広告読み直し
		public abstract void Reload();
	}
}
