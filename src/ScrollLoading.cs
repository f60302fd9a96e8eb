/*
 * Switches a scroll loading indicator between an arrow and a spinning-style circle, and ShowObject
 * always resets it to the arrow.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScrollLoading : MonoBehaviour
{
	public void ShowObject(bool show)
	{
		gameObject.SetActive(show);
		arrow.gameObject.SetActive(true);
		circle.gameObject.SetActive(false);
	}

	/// <summary>
	/// Keeps arrow and circle mutually exclusive.
	/// </summary>
	public void ShowCircle(bool show)
	{
		arrow.gameObject.SetActive(!show);
		circle.gameObject.SetActive(show);
	}
	
	[SerializeField] GameObject	arrow;
	[SerializeField] GameObject circle;
}
