using UnityEngine;

/// <summary>
/// Fits the NGUI root to the device safe area. When the safe area is narrower than 640:1136, it
/// switches the root to fit by width. It then hands UIForward the root's scale before and after the
/// change.
/// </summary>
[RequireComponent(typeof(UIRoot))]
public class UIRootAdjuster : MonoBehaviour
{
	/// <summary>
	/// 作成時に想定した垂直 Resolution (高さ：UIRootの高さ)。
	/// </summary>
	private const int manualHeight = 1136;

	/// <summary>
	/// 作成時に想定した水平 Resolution (幅：UIRootの幅)。
	/// </summary>
	private const int manualWidth = 640;

	/// <summary>
	/// アスペクト比の定数。つまり(16:9)
	/// </summary>
	private const float ASPECT_IPHONE5_LATER = 1.775f;

	/// <summary>
	/// アスペクト比の定数。つまり(3:2)
	/// </summary>
	private const float ASPECT_IPHONE4_ONCE = 1.5f;

	/// <summary>
	/// 実際の端末のアスペクト比と想定するアスペクト比の比率(端末のアスペクト比/想定アスペクト比)、h/w。
	/// </summary>
	public float r { get; private set; }

	/// <summary>
	/// 実際の端末と想定環境の比率(端末の大きさ/想定環境)。
	/// </summary>
	public float adjustScale { get { return 1.0f; } }

	// ------------------------------------
	// MonoBehaviour methods
	// ------------------------------------
	private void Start()
	{
		// activeHeight is read once before and once after the fit settings change. Both values go
		// to UIForward as 2 / activeHeight.
		UIRoot root = GetComponent<UIRoot>();

		// 変更前の高さ情報を保存しておく(比率への影響を見るのに必要)。
		float oldHeight = 2f / root.activeHeight;
		// 実際の端末のResolusion。縦と横それぞれで比較する情報が必要。
		Rect safeArea = PluginUtility.GetSafeArea();
		// The ratio uses the safe area, not the full screen. For example, a 1080x2340 safe area
		// gives r = 2340*640 / (1080*1136), about 1.22. That is above 1, so the root fits by
		// width.
		float hegiht = safeArea.height;
		float width = safeArea.width;
		int appliHeight = manualHeight;

		// 想定Resolutionと端末Resolutionの比率を求める。
		//w: manualWidth = h: manualHeight
		r = hegiht * manualWidth / (width * manualHeight);

		// 1以上の場合 は、横長と判断し、UIRootを再調整する必要がある。そうしないとはみ出てしまう。
		if (r > 1f)
		{
			// FitIn で指定する。
			// FitInにすることで、Width & Height を Auto & Resizeable にする (仕様なので)。
			// Width & Height を Auto & Resizeable にすると、適用された親のResolutionに従うようになるからはみ出ない。
			root.fitWidth = true;
			// Only width drives the scale here. If height were also fitted, the taller screen
			// would shrink the layout again.
			root.fitHeight = false;
		}

		//---- Resolution.Auto & Resizeable で指定。

		// 小さいサイズを1にすることで、Resolusion の Widthを大きくしても Height を広げられるようにする。
		// 有効化する意味がなさそうだが
		if (root.minimumHeight > 1)
		{
			root.minimumHeight = 1;
		}

		// 大きいサイズを int の最大値にすることで、Resolusion の Width を小さくしても Height をデカくできるようにする。
		// 有効化する意味がなさそうだが。
		if (root.maximumHeight < int.MaxValue)
		{
			root.maximumHeight = int.MaxValue;
		}

		// 変更後の高さ情報を取得しておく。
		float newHeight = 2f / root.activeHeight;

		// 回転対応
		if (GetComponent<UIForward>() != null) 
		{
			// 大きさ倍率を設定する。
			GetComponent<UIForward>().SetScaleInfo (oldHeight, newHeight);
		}
	}
}
