/*
 * Shows or hides the on widget of a single life marker.
 */
using UnityEngine;

public class LifeObject : MonoBehaviour {
	[SerializeField]
	private UIWidget on;

	public void ShowActive (bool active)
	{
		on.gameObject.SetActive(active);
	}
}
