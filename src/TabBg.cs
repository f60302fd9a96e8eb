/*
 * Sets the height of every widget in adjustWidgets to baseWidget's height, but only when Adjust is
 * called outside play mode.
 */
using UnityEngine;

public class TabBg : MonoBehaviour {
	[SerializeField]
	private UIWidget baseWidget = null;
	[SerializeField]
	private UIWidget[] adjustWidgets = null;

	public void Adjust(){
		if(!Application.isPlaying){
			foreach(UIWidget widget in adjustWidgets){
				widget.height = baseWidget.height;
			}
		}
	}
}
