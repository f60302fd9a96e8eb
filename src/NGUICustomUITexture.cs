/*
 * Acts as a UITexture whose vertex output and material can be changed for each widget. In OnStart
 * it hooks onCustomWrite into the geometry when a write type is chosen.
 * NGUICustomUIConst.onCustomWrite then rewrites the vertex, UV, colour, normal, tangent and
 * second-UV lists using customWriteParam. When a material type is chosen, it hooks
 * onCustomCreateMaterial into the panel, which writes shader flags, a parameter vector and a base
 * colour into the material the panel builds. InitCallBack rebuilds both hooks for the whole panel
 * and refreshes it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 基本的にUITextureと機能は同じ。
/// 座標カスタムにShaderを使用。
/// </summary>
[ExecuteInEditMode]
public class NGUICustomUITexture : UITexture { 

	/// <summary>
	/// カスタムWriteを設定する
	/// </summary>
	[SerializeField]
	NGUICustomUIConst.CUSTOM_WRITE customWriteType = NGUICustomUIConst.CUSTOM_WRITE.NONE;
	/// <summary>
	/// Setting it calls MarkAsChanged so NGUI rebuilds the widget and the write callback sees the
	/// new value.
	/// </summary>
	public Vector4 customWriteParam{
		get{ return _customWriteParam; }
		set{ _customWriteParam = value; MarkAsChanged(); }
	}
	[SerializeField]
	Vector4 _customWriteParam = new Vector4(0.0f,0.0f,1.0f,1.0f);

	
	/// <summary>
	/// カスタムMaterialパラメータを設定する
	/// </summary>
	public NGUICustomUIConst.CUSTOM_MATERIAL customMaterialType = NGUICustomUIConst.CUSTOM_MATERIAL.NONE;
	
//	シェーダーバリアントToggles
	public int variant_toggle_Flag_CombineFront1;
	public int variant_toggle_Flag_CombineFront2;
	public int variant_toggle_Flag_CombineBack1;
	public int variant_toggle_Flag_CombineBack2;
	public int variant_toggle_Flag_Distortion;
	
	public Vector4 customMaterialParam{
		get{ return _customMaterialParam; }
		set{ _customMaterialParam = value; MarkAsChanged(); }
	}
	[SerializeField]
	Vector4 _customMaterialParam = new Vector4(0.0f,0.0f,0.0f,0.0f);

	public Color customMaterialColor = Color.white;

	/// <summary>
	/// Set in OnDestroy; after that onCustomCreateMaterial hands materials back untouched.
	/// </summary>
	private bool isDestroied = false;

	protected override void OnInit ()
	{
		base.OnInit ();
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		if(customWriteType != NGUICustomUIConst.CUSTOM_WRITE.NONE){
			geometry.onCustomWrite += onCustomWrite;
		}
		SetMaterialCallBack ();
	}

	private void OnDestroy(){
		isDestroied = true;
		if(panel != null){
			panel.onCreateMaterial -= onCustomCreateMaterial;
		}
	}

	public void InitCallBack(){
		// Assigning null instead of removing drops every handler on this geometry, so the += below
		// cannot leave a duplicate subscription.
		geometry.onCustomWrite = null;
		if(customWriteType != NGUICustomUIConst.CUSTOM_WRITE.NONE){
			geometry.onCustomWrite += onCustomWrite;
		}
		
		if(panel != null){
			// Clearing the panel delegate removes the handlers of every widget on the panel, so
			// each NGUICustomUITexture on it subscribes again below; the exact type check skips
			// subclasses.
			panel.onCreateMaterial = null;
			foreach (UIWidget widget in panel.widgets) {
				if(widget.GetType() == typeof(NGUICustomUITexture)){
					((NGUICustomUITexture)widget).SetMaterialCallBack();
				}
			}
			panel.Refresh();
		}
	}
	public void SetMaterialCallBack(){
		// Any nonzero flag subscribes; which flags take effect is checked inside the callback.
		if(customMaterialType > 0){
			panel.onCreateMaterial += onCustomCreateMaterial;
		}
	}
	
	/// <summary>
	/// カスタムWrite用のコールバック
	/// </summary>
	void onCustomWrite (List<Vector3> v, List<Vector2> u, List<Color> c, List<Vector3> n, List<Vector4> t, List<Vector4> u2)
	{
		NGUICustomUIConst.onCustomWrite (
			this,
			customWriteType,
			_customWriteParam,
			v,
			u,
			c,
			n,
			t,
			u2
		);
	}
	
	/// <summary>
	/// カスタムMaterialパラメータ用のコールバック
	/// </summary>
	Material onCustomCreateMaterial (UIWidget widget, Material mat)
	{
		if (isDestroied) {
				return mat;
		}
		if (mat == null){
			return mat;
		}
        // The panel delegate fires for the materials of its widgets and every subscribed widget
        // receives each call, so the instance-ID comparison limits the edits to the material of
        // this widget's own GameObject.
        if (
			mat != null 
			&& this.gameObject != null
			&& widget != null
			&& widget.gameObject != null
			&& widget.gameObject.GetInstanceID() == this.gameObject.GetInstanceID()
		) {

			if((customMaterialType & NGUICustomUIConst.CUSTOM_MATERIAL.COMBINE) > 0){
				mat.SetInt("_Flag_CombineBack1", variant_toggle_Flag_CombineBack1);
				mat.SetInt("_Flag_CombineBack2", variant_toggle_Flag_CombineBack2);
				mat.SetInt("_Flag_CombineFront1", variant_toggle_Flag_CombineFront1);
				mat.SetInt("_Flag_CombineFront2", variant_toggle_Flag_CombineFront2);
				mat.SetInt("_Flag_Distortion", variant_toggle_Flag_Distortion);
			}
			
			if(enabliMaterialType(NGUICustomUIConst.CUSTOM_MATERIAL.PARAM_SET)){
				mat.SetVector("_Param_Custom", _customMaterialParam);
			}
			if(enabliMaterialType(NGUICustomUIConst.CUSTOM_MATERIAL.COLOR_SET)){
				mat.SetColor("_BaseColor", customMaterialColor);
			}
        }
		return mat;
	}
	
	/// <summary>
	/// True when bit is set in customMaterialType; for example, PARAM_SET combined with COLOR_SET
	/// enables both the _Param_Custom and _BaseColor writes.
	/// </summary>
	private bool enabliMaterialType(NGUICustomUIConst.CUSTOM_MATERIAL bit){
		return (customMaterialType & bit) > 0;
	}
}
