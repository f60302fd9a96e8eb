/*
 * Shows one timer digit: Set assigns the digit image and puts the effect textures on its material,
 * and SetAlpha fades the custom texture component and the main image together.
 */
using UnityEngine;

public class TimerUnitObject : MonoBehaviour 
{
	[SerializeField] UITexture mainTex;

	[SerializeField] Material unitMaterial;

	public void Set(Texture main, Texture efMain, Texture efMask)
	{
		mainTex.mainTexture = main;
		unitMaterial.SetTexture("_MainTex", efMain);
		unitMaterial.SetTexture("_EfMaskTex", efMask);
	}

	public void SetAlpha(float alpha)
	{
		GetComponent<NGUICustomUITexture>().alpha = alpha;
		mainTex.alpha = alpha;
	}

}
