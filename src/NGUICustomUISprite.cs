/*
 * Hooks the geometry's custom-write callback during init, so that NGUICustomUIConst.onCustomWrite
 * fills the UV2 stream from this sprite's write type and parameter.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUICustomUISprite : UISprite 
{
    [SerializeField]
    NGUICustomUIConst.CUSTOM_WRITE customWriteType  = NGUICustomUIConst.CUSTOM_WRITE.NONE;

    [SerializeField]
	Vector4 _customWriteParam = new Vector4(0, 0, 1, 1);		//customWrite관련 파라메터

	public Vector4 customWriteParam
	{
        // Marks the sprite changed so that the new parameter reaches the next geometry write.
        set { _customWriteParam = value; base.MarkAsChanged(); }
        get { return _customWriteParam; }
	}


	protected override void OnInit ()
	{
		base.OnInit ();

		//UV2 세팅
		geometry.onCustomWrite += onCustomWrite; 
	}

	/// <summary>
	/// Passes this sprite and its stored settings through, along with the vertex stream lists.
	/// </summary>
	void onCustomWrite(List<Vector3> v, List<Vector2> u, List<Color> c, List<Vector3> n, List<Vector4> t, List<Vector4> u2 )
	{
		NGUICustomUIConst.onCustomWrite(this, customWriteType, _customWriteParam, v, u, c, n, t, u2);
	}
}
