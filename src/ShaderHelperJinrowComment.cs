/*
 * Gives a UI widget's shader the viewport position of a target transform every frame. Start gives
 * the widget its own copy of the material if none was assigned, and disables the component when
 * the shader or the references don't fit. Update then projects the target through the camera and
 * writes the x and y values to _BaseScreenPoint.
 */
using UnityEngine;

/// <summary>
/// 人狼_決戦投票にあるコメント部への演出シェーダ指定スクリプト
/// </summary>
public class ShaderHelperJinrowComment : NGUICustomShader {
	[SerializeField] private Transform target;
	[SerializeField] private Camera targetCamera;
	[SerializeField] private Material targetMaterial;

	private const string TARGET_SHADER = "Zensatra/Jinrow/Comment";
	private int shaderTargetNameId;

	private void OnDestroy() {
		if (targetMaterial != null) {
			// Detaches the material from the widget before destroying it.
			GetComponent<UIWidget>().material = null;
			DestroyImmediate(targetMaterial);
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Start() {
		// Disables the component when the widget's material uses a different shader; the setup
		// steps below still run.
		if( TARGET_SHADER.CompareTo(GetComponent<UIWidget>().material.shader.name) != 0) {
			enabled = false;
		}

		if (target == null) {
			target = transform;
		}

		if (targetCamera == null) {
			targetCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
		}

		if (targetMaterial == null) {

			// Copying the material keeps this per-widget vector from changing other widgets that
			// share the original material.
			targetMaterial = new Material(GetComponent<UIWidget>().material);
			
			GetComponent<UIWidget>().material = targetMaterial;

		}

		if (target == null || targetCamera == null || targetMaterial == null) {
			enabled = false;
		}

		shaderTargetNameId = Shader.PropertyToID("_BaseScreenPoint");

		// マテリアルができない場合は何もしない
		if (shaderTargetNameId == 0) {
			enabled = false;
		}

	}

	// Unity API
	void Update() {
		
		Vector3 screenPos = targetCamera.WorldToViewportPoint(target.position);
		
		// Viewport x and y run from 0 to 1 across the camera view; z and w are passed as 0.
		targetMaterial.SetVector(shaderTargetNameId, new Vector4(screenPos.x, screenPos.y, 0f, 0f));
	}

}
