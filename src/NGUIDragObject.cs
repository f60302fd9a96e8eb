/*
 * Moves a target UI widget with a pointer, axis by axis, and can keep it inside a 2D box. OnPress
 * with touchStart true snaps the target to the press point, and later calls with touchStart false
 * move it by the pointer delta through OnDrag. value_horizontal and value_vertical read or set the
 * position as a fraction of the box. LateUpdate clamps to the box computed in Awake, and changes
 * raise onChangeValue.
 */
using UnityEngine;

/// <summary>
/// NGUIオブジェクトをドラッグ移動させるスクリプト
/// </summary>
[ExecuteInEditMode]
public class NGUIDragObject : MonoBehaviour
{
	public delegate void ChangeValue();
	/// <summary>
	/// 変更通知
	/// </summary>
	public ChangeValue onChangeValue;

	/// <summary>
	/// ドラッグさせるオブジェクト
	/// </summary>
	[SerializeField] protected UIWidget targetObject;
	/// <summary>
	/// ドラッグ移動を行う軸方向
	/// </summary>
	[SerializeField] protected Vector2 movement = Vector2.one;
	/// <summary>
	/// ドラッグ移動を制限する際のコライダー
	/// </summary>
	[SerializeField] protected BoxCollider2D restrictArea;

	/// <summary>
	/// True only when restrictArea was assigned at Awake; otherwise restrictBounds keeps its
	/// default.
	/// </summary>
	bool restrict;
	Bounds restrictBounds;
	Camera targetObjectCamera;
	Vector2 pressInitWorldPosition;
	
	void Awake(){
		if(restrictArea != null){
			restrict = true;
			// Only the x component of lossyScale is used, for both axes; the box is read once, so
			// moving the collider later has no effect.
			float scale = restrictArea.transform.lossyScale.x;
			restrictBounds.center = restrictArea.transform.position 
				+ new Vector3(
					restrictArea.offset.x * scale,
					restrictArea.offset.y * scale,
					0.0f
				);
			restrictBounds.extents = new Vector3(
				restrictArea.size.x / 2.0f * scale,
				restrictArea.size.y / 2.0f * scale,
				1.0f
			);
		}
	}
	
	/// <summary>
	/// タッチ操作
	/// </summary>
	public void OnPress(bool touchStart, Vector2 worldPosition){
		if(touchStart){
			targetObjectCamera = NGUITools.FindCameraForLayer(targetObject.gameObject.layer);
			pressInitWorldPosition = worldPosition;
			// Axes whose movement component is 0 keep their current coordinate; z is always kept.
			targetObject.transform.position = 
				Vector3.right * (movement.x == 0 ? targetObject.transform.position.x : worldPosition.x)
			  + Vector3.up * (movement.y == 0 ? targetObject.transform.position.y : worldPosition.y)
			  + Vector3.forward * targetObject.transform.position.z;
			changeValue();
		}else{
			// Moves by the delta since the previous call, then makes this position the new
			// reference.
			OnDrag(worldPosition-pressInitWorldPosition);
			pressInitWorldPosition = worldPosition;
		}
	}
	
	/// <summary>
	/// ドラッグ操作
	/// </summary>
	public void OnDrag (Vector2 delta)
	{
		// movement scales the delta on each axis: with movement (1,0), a delta of (3,4) moves the
		// target 3 along x and not at all along y.
		targetObject.transform.position += new Vector3(delta.x*movement.x, delta.y*movement.y, 0.0f);
		changeValue();
	}
	
	public float value_horizontal{
		get{
		// Fraction across the box: with min.x -2, size.x 4 and position x 0, this gives 0.5; a
		// value outside 0–1 means the target lies beyond the box.
		return (targetObject.transform.position.x-restrictBounds.min.x) / restrictBounds.size.x;
		}
		set{
			// Inverse of the getter: a value of 0.25 with the box above places x at -1.
			float positionX = restrictBounds.min.x + restrictBounds.size.x * value;
			targetObject.transform.position = 
				Vector3.right * positionX
			  + Vector3.up * targetObject.transform.position.y
			  + Vector3.forward * targetObject.transform.position.z;
			changeValue();
		}
	}
	
	public float value_vertical{
		get{
		return (targetObject.transform.position.y-restrictBounds.min.y) / restrictBounds.size.y;
		}
		set{
			float positionY = restrictBounds.min.y + restrictBounds.size.y * value;
			targetObject.transform.position = 
				Vector3.right * targetObject.transform.position.x
			  + Vector3.up * positionY
			  + Vector3.forward * targetObject.transform.position.z;
			changeValue();
		}
	}
	
	public virtual void LateUpdate(){
		if (restrict) {
			Vector3 pos= targetObject.transform.position;
			if(movement.x != 0){
				// Each movable axis is clamped to the range center minus extents to center plus
				// extents; fixed axes are left as they are.
				if(restrictBounds.center.x-restrictBounds.extents.x > pos.x)
				{
					pos.x = restrictBounds.center.x-restrictBounds.extents.x;
				}
				if(restrictBounds.center.x+restrictBounds.extents.x < pos.x)
				{
					pos.x = restrictBounds.center.x+restrictBounds.extents.x;
				}
			}
			if(movement.y != 0){
				if(restrictBounds.center.y-restrictBounds.extents.y > pos.y)
				{
					pos.y = restrictBounds.center.y-restrictBounds.extents.y;
				}
				if(restrictBounds.center.y+restrictBounds.extents.y < pos.y)
				{
					pos.y = restrictBounds.center.y+restrictBounds.extents.y;
				}
			}
			// Writes the position and raises onChangeValue every frame while restrict is set, even
			// when nothing moved.
			targetObject.transform.position = pos;
			changeValue();
		}
	}
	
	public virtual void changeValue(){
		if(onChangeValue != null){
			onChangeValue();
		}
	}
}
