/*
 * Scales a player panel made of a frame, a background and an icon, relative to the scale that Mem
 * records.
 */
using UnityEngine;

public class PlayerRect : MonoBehaviour 
{
	public UISprite frame;
	public UITexture bg;
	public UITexture icon;

	private Vector3 orgCharaScale;

	private	float	orgFrameScaleWidth	= 1.0f;	//オリジナル縦横配分スケール
	private	float	orgFrameScaleHeight	= 1.0f;
	
private Vector3 orgAllScale;
	public bool frameScaleConstant;
	private int addFrameScale = 2;
	private int orgBgScale = 2;
	private int orgIconScale = 2;
	private float _scale = 1.0f;

	/// <summary>
	/// Records the current widths and scales. It must run before scale is set, since orgAllScale
	/// otherwise stays Vector3.zero and every scale gives zero size.
	/// </summary>
	public void Mem()
	{
		orgBgScale = bg.width;
		orgIconScale = icon.width;
		// How far the frame's width exceeds the background's; for example, frame 110 and bg 100
		// give 10.
		addFrameScale = frame.width - bg.width;
		orgFrameScaleWidth = frame.transform.localScale.x;
		orgFrameScaleHeight = frame.transform.localScale.y;

		orgAllScale = transform.localScale;
	}

	public float scale
	{
		get
		{
			return _scale;
		}
		set
		{
			_scale = value;
			// Scale is relative to the recorded size, not cumulative. Setting 0.5 twice on an
			// original (2, 2, 1) gives (1, 1, 0.5) both times.
			transform.localScale = orgAllScale * _scale;
		}
	}
}
