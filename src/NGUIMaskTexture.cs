/*
 * Shows the target UITexture's image through this widget's own texture used as a mask. Awake moves
 * this widget's texture into the material's _MaskTex slot and sets the target's texture as the
 * main texture. It disables the component when the target, a usable material or the _MaskTex
 * property is missing. Each LateUpdate, UpdateViewRect maps this widget's rectangle into the
 * target's rectangle as main-texture offset and scale, so the visible part of the target lines up
 * with where this widget sits.
 */
using UnityEngine;

/// <summary>
/// 指定したテクスチャをマスクする
/// </summary>
[RequireComponent (typeof(UITexture))]
public class NGUIMaskTexture : NGUICustomShader {

	/// <summary>
	/// マスクシェーダー
	/// </summary>
	[SerializeField] Shader maskShader;

	/// <summary>
	/// ターゲットテクスチャ。これをマスクする
	/// </summary>
	[SerializeField] UITexture targetTexture;

	UITexture selfTexture;

	void Awake () {
		//ターゲットがない場合は、終了
		if(targetTexture == null){
			this.enabled = false;
			return;
		}

		selfTexture = GetComponent<UITexture>();
		//元のマテリアルがない場合は、シェーダーをアタッチしておく
		if(selfTexture.material == null){
			if(maskShader == null){
				this.enabled = false;
				return;
			}
			selfTexture.material = new Material(maskShader);
		}
		//マスクシェーダーをセットする
		if (maskShader != null && selfTexture.material.shader != maskShader) {
			selfTexture.material.shader = maskShader;
		}
		
		//マスクパラメーターがない場合は、終了
		if (!selfTexture.material.HasProperty("_MaskTex")){
			this.enabled = false;
			return;
		}

		//マスク用テクスチャがなければ、中身に元のテクスチャを持っておく
		if (selfTexture.material.GetTexture("_MaskTex") == null && selfTexture.mainTexture != null) {
			selfTexture.material.SetTexture("_MaskTex", selfTexture.mainTexture);
		}
		
		selfTexture.mainTexture = null;
		selfTexture.material.mainTexture = targetTexture.mainTexture; 

		UpdateViewRect ();
		UpdateView ();
	}

	//毎フレーム毎に適用
	void LateUpdate(){
		UpdateViewRect ();
		UpdateView ();
	}

	/// <summary>
	/// マスク画像の頂点・拡大率を親基準で
	/// </summary>
	public void UpdateViewRect() {
		Rect parentRect = GetBounds(targetTexture);
		Rect selfRect = GetBounds(selfTexture);

		// Example: a target rect with x 0 and width 200 and an own rect with x 50 and width 100
		// give offset 0.25 and scale 0.5, sampling the middle half of the target.
		float x = (selfRect.x - parentRect.x) / parentRect.width;
		float width = selfRect.width / parentRect.width;
		float y = (selfRect.y - parentRect.y) / parentRect.height;
		float height = selfRect.height / parentRect.height;

		selfTexture.material.SetTextureOffset("_MainTex", new Vector2(x, y));
		selfTexture.material.SetTextureScale("_MainTex", new Vector2(width, height));
		selfTexture.material.SetColor("_MainColor", selfTexture.color);
	}

	
	/// <summary>
	/// PivotからRectに落とし込む
	/// </summary>
	private Rect GetBounds(UIWidget targetWidget) {
		// Turns localPosition and pivot into the bottom-left corner: a Center pivot at (10,20)
		// with size 100×40 gives x -40 and y 0.
		float x = targetWidget.transform.localPosition.x;
		if ((targetWidget.pivot == UIWidget.Pivot.Center) 
		 || (targetWidget.pivot == UIWidget.Pivot.Bottom) 
		 || (targetWidget.pivot == UIWidget.Pivot.Top) 
		) {
			x -= targetWidget.width / 2f;
		} else if (
			  (targetWidget.pivot == UIWidget.Pivot.Right) 
		   || (targetWidget.pivot == UIWidget.Pivot.BottomRight) 
		   || (targetWidget.pivot == UIWidget.Pivot.TopRight) 
		) {
			x -= targetWidget.width;
		}

		float y = targetWidget.transform.localPosition.y;
		if ((targetWidget.pivot == UIWidget.Pivot.Center) 
		 || (targetWidget.pivot == UIWidget.Pivot.Right) 
		 || (targetWidget.pivot == UIWidget.Pivot.Left)
		) {
			y -= targetWidget.height / 2f;
		} else if (
			  (targetWidget.pivot == UIWidget.Pivot.Top) 
		   || (targetWidget.pivot == UIWidget.Pivot.TopRight) 
		   || (targetWidget.pivot == UIWidget.Pivot.TopLeft)
		) {
			y -= targetWidget.height;
		}
		return new Rect(x, y, targetWidget.width, targetWidget.height);
	}
}
