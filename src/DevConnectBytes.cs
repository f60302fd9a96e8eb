/*
 * Each frame, redraws HttpConnecter's running byte total as text, and tapping the detector hides
 * this whole object.
 */
using UnityEngine;
using System;

public class DevConnectBytes : MonoBehaviour {

	[SerializeField] private MyInputDetector col;
	[SerializeField] private UILabel bytes;

	void Start(){
		col.EntryTapAction(() =>{}, () => {
			gameObject.SetActive(false);
		});
	}

	void Update(){
		UInt64 size = SingletonMonoBehaviour<HttpConnecter>.Instance.totalBytes;
		bytes.text = size + "byte";
		// Each step divides by 1024 only while the quotient is nonzero, and units truncate:
		// 5,000,000 bytes gives 4882 Kbyte, then 4 Mbyte.
		if( size/1024 > 0 ){
			size = size / 1024;
			bytes.text = size + "Kbyte";
		}
		if( size/1024 > 0 ){
			size = size / 1024;
			bytes.text = size + "Mbyte";
		}
		if( size/1024 > 0 ){
			size = size / 1024;
			bytes.text = size + "Gbyte";
		}
		if( size/1024 > 0 ){
			size = size / 1024;
			bytes.text = size + "Tbyte";
		}
	}

}
