using UnityEngine;

/// <summary>
/// Moves the listed transforms by the same world displacement as this object each LateUpdate. The
/// children are not parented to it.
/// </summary>
public class TrackingPosition : MonoBehaviour {

	[SerializeField]
	private Transform[]	childs;

	private Vector3		prevPosition;

	//========================================================
	//	共通
	void Awake() {
		this.prevPosition	= this.transform.position;
	}

	//========================================================
	//	更新
	public bool		lastUpdate;
	void LateUpdate() {
		// Only the difference since the last frame is applied, so the children keep their own
		// offsets and movement.
		if( this.prevPosition != this.transform.position ) {
			for( int i=0; i<this.childs.Length; ++i ) {
				// Translate in world space, so a rotated child moves by the same world
				// displacement as this object.
				this.childs[i].Translate(this.transform.position - this.prevPosition, Space.World);
			}

			this.prevPosition	= this.transform.position;
		}

		// Setting lastUpdate lets one more frame of tracking run, then disables the component.
		if( this.lastUpdate ) {
			this.lastUpdate		= false;
			this.enabled		= false;
		}
	}
}
