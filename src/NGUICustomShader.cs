/*
 * Rebuilds the panel's draw calls for the attached widget on every late update; a widget without a
 * panel is marked changed and given a new panel.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NGUICustomShader : MonoBehaviour
{
	private UIWidget widget = null;
  
	void Awake()
	{
		widget = GetComponent<UIWidget>();
	}

	void LateUpdate()
	{
		UpdateView();
	}

	public void UpdateView()
	{
		if(widget == null)
		{
			return;
		}
		if (widget.panel != null)
		{
			widget.panel.RebuildAllDrawCalls();
		}
		else
		{
			widget.MarkAsChanged();
			widget.RemoveFromPanel();
			widget.CreatePanel();
		}
	}
}
