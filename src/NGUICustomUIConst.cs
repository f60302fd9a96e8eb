using UnityEngine;
using System.Collections.Generic;

public class NGUICustomUIConst 
{
	/// <summary>
	/// Bit values, so flags can be combined.
	/// </summary>
	public enum CUSTOM_MATERIAL
	{
		NONE					= 0,
		VARIANT_TOGGLEKEYWORD 	= 1 << 0,	//머티리얼 키워드를 추가 토글 세팅하는 용
		PARAM_SET 				= 1 << 1,	//머티리얼 파라메터를 세팅하는 용
		COLOR_SET 				= 1 << 2,	//머티리얼 색 colorParam 설정하는 용
		COMBINE					= 1 << 3,
	}

	public enum CUSTOM_WRITE
	{
		NONE					= 0,
		UV2_SET_UV 				= 1,		//UID2세팅
		UV2_SET_UV_ADDPARAM 	= 2, //(기준uid.xy  + Parmam.xy)(나머지zw는  UID.zw)
		UV2_SET_UV_OVERRIDEPARAM= 3,		//Parmam.xyzw 강제 대입
		UV2_SET_UV_TILING = 4,	//tile	- shoppuing_item 아이템 창 타일맵

		UV2_SET_UV_TILING2 = 5,	//Param.xy 세로갯수 / 가로갯수 - Map창의 타일맵  ( MapTile ), Map창 MiniMapTile 아이콘 클리핑 종류별로 수정

		UV2_SET_UV_SCALEPARAM = 6, //Gauge, (기준uid.xy  * Parmam.xy)(나머지zw는  UID.zw), icon변경
	}
	/// <summary>
	/// Fills the second UV channel for this widget's vertices by write type; NONE writes nothing.
	/// </summary>
	public static void onCustomWrite(UIWidget orgWidget, CUSTOM_WRITE customWriteType, Vector4 _customWriteParam, List<Vector3> v, List<Vector2> u, List<Color> c, List<Vector3> n, List<Vector4> t, List<Vector4> u2 )
	{
		if(customWriteType != CUSTOM_WRITE.NONE)
		{
			// Buffers without a second UV channel are left untouched.
			if(u2 != null)
			{
				// Only the last verts.Count entries belong to this widget; earlier entries are
				// left as they are.
				for (int i = u.Count - orgWidget.geometry.verts.Count; i < u.Count; ++i)
				{
					if(customWriteType == CUSTOM_WRITE.UV2_SET_UV)
					{
						u2[i] = new Vector4(u[i].x, u[i].y, 0, 0);	//uv2.xy는 0~1사이값 사용하여야됨 유니티에서  이상값을 사용하면 다른값으로 바뀜
					}
					else if(customWriteType == CUSTOM_WRITE.UV2_SET_UV_ADDPARAM)
					{
						// For example, uv (0.6, 0.4) with param (0.5, 0.5) gives xy (1.1, 0.9).
						u2[i] = new Vector4(u[i].x + _customWriteParam.x, u[i].y + _customWriteParam.y, _customWriteParam.z, _customWriteParam.w);
					}
					else if(customWriteType == CUSTOM_WRITE.UV2_SET_UV_SCALEPARAM)
					{
						//UV가 넘어가는 지도, 기준것과 곱하기
						u2[i] = new Vector4(u[i].x * _customWriteParam.x, u[i].y * _customWriteParam.y, _customWriteParam.z, _customWriteParam.w);
					}
					else if(customWriteType == CUSTOM_WRITE.UV2_SET_UV_OVERRIDEPARAM)
					{
						//UV가 넘어가는 지도, 기준것으로 강제 지정
						u2[i] = new Vector4(_customWriteParam.x, _customWriteParam.y, _customWriteParam.z, _customWriteParam.w);  
					}
					else if(customWriteType == CUSTOM_WRITE.UV2_SET_UV_TILING)
					{
						//가로UV / 텍스쳐 픽셀 || 세로UV / 텍스쳐 픽셀
						u2[i] = new Vector4(u2[i].x / orgWidget.material.GetTexture("_MultiTex1").width, u2[i].y / orgWidget.material.GetTexture("_MultiTex1").height, 
						                    u2[i].x / orgWidget.width + 0.5f, u2[i].y / orgWidget.height + 0.5f);	//uv2.xy는 0~1사이값 사용하여야됨 유니티에서  이상값을 사용하면 다른값으로 바뀜
						
					}
					else if(customWriteType == CUSTOM_WRITE.UV2_SET_UV_TILING2)
					{
						//가로UV / 텍스쳐 픽셀 || 세로UV / 텍스쳐 픽셀
						u2[i] = new Vector4(u2[i].x / _customWriteParam.x , u2[i].y / _customWriteParam.y ,
											u2[i].x / orgWidget.width + 0.5f, u2[i].y / orgWidget.height + 0.5f);	//uv2.xy는 0~1사이값 사용하여야됨 유니티에서  이상값을 사용하면 다른값으로 바뀜
						
					}
				}

			}
		}
	}
}
