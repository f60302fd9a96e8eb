/*
 * Shifts the depths of a widget subtree together and sets alpha across a Transform subtree; while
 * _animatedAlpha is set, Update pushes _animatedAlphaValue to the whole subtree every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NGUIParent : MonoBehaviour
{
	public int parentDepth { get; private set; }
	
	/// <summary>
	/// アニメーション時の透明度変更フラグ
	/// </summary>
	public bool _animatedAlpha = false;
	/// <summary>
	/// アニメーション時の透明度変更数値
	/// </summary>
	public float _animatedAlphaValue = 0.0f;

	void Awake ()
	{
	}
	
	void Update(){
		if(_animatedAlpha){
			SetChildAlpha(_animatedAlphaValue, this.transform, true);
		}
	}

	// 深度値の変動
	public void changeParentDepth(int setDepth){
		// Only the difference is applied: from parentDepth 0, setting 5 adds 5 to each widget, and
		// then setting 2 subtracts 3.
		int offsetDepth = setDepth - parentDepth;
		
		if(GetComponent<UIWidget>()){
			GetComponent<UIWidget>().depth += offsetDepth;
		}
		UIWidget[] allWidget = transform.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget widget in allWidget) {
			// This object's own widget was already shifted above, so skipping it avoids a double
			// shift; inactive children are included.
			if (widget.gameObject == gameObject) continue;
			widget.depth += offsetDepth;
		}
		parentDepth = setDepth;
	}

	// 深度値の初期化
	public void initParentDepth(){
		changeParentDepth(0);
	}

	/// <summary>
	/// パネル内すべてのレイヤーの不透明度を切り替えるインターフェース
	/// </summary>
	public void SetAlpha(float alpha, bool includeChildren = true)
	{
		SetChildAlpha(alpha, this.transform, includeChildren);
	}

	public void SetChildAlpha(float alpha, Transform trn, bool includeChildren = true)
	{
		if(trn.GetComponent<UIWidget>() != null)
		{
			trn.GetComponent<UIWidget>().alpha = alpha;
		}
		if(includeChildren)
		{
			for(int i=0; i<trn.childCount; i++)
			{
				SetChildAlpha(alpha, trn.GetChild(i), includeChildren);
			}
		}
	}
}
