/*
 * Sends a float to the widget's material as "_EffParam" in play and edit mode, but only when the
 * value changes, and then invalidates the widget.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NGUICustomMaterial : MonoBehaviour
{
	public float materialParam = 0;

	/// <summary>
	/// Holds the last value sent, starting at 0, so a value of 0 is never sent until it changes.
	/// </summary>
	private float pMaterialParam = 0;

	public Material targetMaterial;
  
	void Awake ()
	{
		if ( targetMaterial == null && GetComponent<UIWidget>() != null )
		{
			targetMaterial = GetComponent<UIWidget>().material;
		}
	}

	[ExecuteInEditMode]
	void LateUpdate ()
	{
		if (targetMaterial != null )
		{
			if( materialParam != pMaterialParam)
			{
				pMaterialParam = materialParam;
				targetMaterial.SetFloat("_EffParam", materialParam);
				UIWidget widget = GetComponent<UIWidget>();
				if (widget != null) widget.Invalidate(true);
			}
		}
	}
}
