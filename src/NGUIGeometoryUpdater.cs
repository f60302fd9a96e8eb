/*
 * Forces the UIWidget on the same GameObject to invalidate and redraw, either every LateUpdate
 * while isUpdateGeometory is set or on a direct UpdateView call, which does nothing when no widget
 * was found.
 */
using UnityEngine;

/// <summary>
/// NGUIのwidgetにアタッチし、PrefabからインスタンスするとIndexOutオブジェクトが発生することのフォロー用
/// </summary>
[ExecuteInEditMode]
public class NGUIGeometoryUpdater : MonoBehaviour {
	
	UIWidget widget;
	
	public bool isUpdateGeometory = false;
	
	[ExecuteInEditMode]
	void Awake(){
		widget = gameObject.GetComponent<UIWidget>();
	}
	
	[ExecuteInEditMode]
	void LateUpdate(){
		if(isUpdateGeometory){
			UpdateView();
		}
	}
	
	/// <summary>
	/// 描画を更新を行うインタフェース
	/// </summary>
	[ExecuteInEditMode]
	public void UpdateView(){
		if(widget == null){
			return;
		}
		widget.Invalidate(true);
	}
}
