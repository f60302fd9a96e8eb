/*
 * Debug toggle that switches Time.timeScale between 1 and 2.5 on each tap and updates the button
 * label to match.
 */
using UnityEngine;

public class DevPlaySpeed : SingletonMonoBehaviour<DevPlaySpeed> {

	[SerializeField] private MyInputDetector btn;
	private bool isFastSpeed = false;

	public override void Awake () {
		base.Awake ();
		btn.EntryTapAction (() =>{}, () => {
			if( isFastSpeed == true ){
				isFastSpeed = false;
			}else{
				isFastSpeed = true;
			}
			// Time.timeScale is global, so fast mode speeds up every scaled timer and animation
			// until it is toggled back.
			Time.timeScale = ( isFastSpeed ) ? 2.5f : 1.0f;
			btn.GetComponent<NGUIButton>().SetTextLabel( (isFastSpeed)?"x2.5":"x1" );
		});

		if( BuildConst.APP_DEBUG == false || Debug.isDebugBuild == false ){
			gameObject.SetActive(false);
		}
		gameObject.SetActive(false);
	}
}
