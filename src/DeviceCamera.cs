/*
 * Runs an in-app camera view. Awake picks up to two device names from WebCamTexture.devices, shows
 * the switch button only when both exist, and creates a WebCamTexture for one of them. Boot starts
 * the _Prepare coroutine, which plays the camera briefly to learn its resolution, crops the UV
 * rect to a centered square, rotates the preview and shows the panel. A shot tap runs Shot, which
 * copies a rotated centered square of the current frame, resizes it to 128x128 and stores it in
 * previewTexture before shotAction receives it. Close stops the camera, hides the panel and calls
 * closeAction.
 */
using UnityEngine;
using System;
using System.Collections;

public class DeviceCamera : SingletonMonoBehaviour<DeviceCamera> {

	private enum FACE{
		FRONT,
		BACK,
	};

	[SerializeField] private GameObject all;

	[SerializeField] private UITexture camTexture;
	[SerializeField] private UITexture previewTexture;

	[SerializeField] private MyInputDetector btn_shot;
	[SerializeField] private MyInputDetector btn_close;
	[SerializeField] private MyInputDetector btn_changeCamera;

	/// <summary>
	/// shotAction receives previewTexture.mainTexture right after Shot has replaced it with the new
	/// 128x128 capture.
	/// </summary>
	public Action<Texture> shotAction;
	public Action closeAction;

	/// <summary>
	/// A name stays empty when no device fills it, and emptiness decides which camera is created
	/// and how many cameras are counted.
	/// </summary>
	private string deviceNameFront = string.Empty;
	private string deviceNameBack = string.Empty;

	/// <summary>
	/// Set once CreateCamera has run; Boot refuses to start while it is false.
	/// </summary>
	private bool createCamera = false;
	private WebCamTexture webCamTexture = null;
	/// <summary>
	/// Resolution captured in _Prepare; Shot computes its crop from these values, so _Prepare must
	/// have completed before a shot.
	/// </summary>
	private int targetTexWidth = 0;
	private int targetTexHeight = 0;
	private Rect targetRect;
	private FACE currentFace = FACE.FRONT;

	/// <summary>
	/// One WebCamTexture per face is cached and reused, so switching back to a face does not
	/// allocate a new texture.
	/// </summary>
	private WebCamTexture webCamTextureFront = null;
	private WebCamTexture webCamTextureBack = null;

	private WebCamTexture _webCamTexture{
		get{
			if( currentFace == FACE.FRONT ){
				return webCamTextureFront;
			}
			return webCamTextureBack;
		}
	}

	public override void Awake () {
		base.Awake ();

		btn_shot.EntryTapAction (() => {
			SoundManager.PlaySe( SoundStore.getSound( SoundStore.LIST.SE_SCREENSHOT ), false );
		}, () => {
			Shot ();
			if ( shotAction != null) {
				shotAction( previewTexture.mainTexture );
			}
		});
		btn_close.EntryTapAction (() => {
			SoundManager.PlaySe( SoundStore.getSound( SoundStore.LIST.SE_CANCEL ), false );
		}, () => {
			Close ();
		});
		btn_changeCamera.EntryTapAction (() => {
			SoundManager.PlaySe( SoundStore.getSound( SoundStore.LIST.SE_DECISION ), false );
		}, () => {
			// Each toggle goes through ChangeCamera, which stops the current texture before
			// re-running _Prepare for the other face.
			if( currentFace == FACE.FRONT ){
				ChangeCamera( FACE.BACK );
			}else if( currentFace == FACE.BACK ){
				ChangeCamera( FACE.FRONT );
			}
		});

		// カメラデバイスのチェック
		if( WebCamTexture.devices.Length > 0 ){
			// deviceNameFront takes the first device whose isFrontFacing is false; deviceNameBack
			// takes the first device not taken as front, and any further devices are ignored.
			for( int i = 0; i < WebCamTexture.devices.Length; ++ i ){
				if( WebCamTexture.devices[i].isFrontFacing == false && string.IsNullOrEmpty( deviceNameFront ) == true ){
					deviceNameFront = WebCamTexture.devices[i].name;
				}else if( string.IsNullOrEmpty( deviceNameBack ) == true ){
					deviceNameBack = WebCamTexture.devices[i].name;
				}
			}
			// For example, a single device gives cameraCount 1 and hides the switch button.
			int cameraCount = ( string.IsNullOrEmpty( deviceNameFront ) ? 0 : 1 ) + ( string.IsNullOrEmpty( deviceNameBack ) ? 0 : 1 );
			btn_changeCamera.gameObject.SetActive( cameraCount > 1 );
		
			if( string.IsNullOrEmpty( deviceNameFront ) == false ){
				CreateCamera( FACE.FRONT );
			}else if( string.IsNullOrEmpty( deviceNameBack ) == false ){
				CreateCamera( FACE.BACK );
			}
		}
	}

	/// <summary>
	/// Reuses the cached texture for the face, or creates one requesting 30 fps, and makes it
	/// current; it does not start playback.
	/// </summary>
	private void CreateCamera( FACE targetFace ){
		if( targetFace == FACE.FRONT ){
			if( webCamTextureFront == null ){
				webCamTextureFront = new WebCamTexture( deviceNameFront );
				webCamTextureFront.requestedFPS = 30.0f;
			}
			webCamTexture = webCamTextureFront;
		}else if( targetFace == FACE.BACK ){
			if( webCamTextureBack == null ){
				webCamTextureBack = new WebCamTexture( deviceNameBack );
				webCamTextureBack.requestedFPS = 30.0f;
			}
			webCamTexture = webCamTextureBack;
		}

		createCamera = true;
		currentFace = targetFace;
	}

	/// <summary>
	/// Relies on webCamTexture already being set, which is only the case when Awake found a device.
	/// </summary>
	private void ChangeCamera( FACE targetFace ){
		webCamTexture.Stop();
		CreateCamera(targetFace);
		StartCoroutine( _Prepare() );
	}

	/// <summary>
	/// The null check matters because webCamTexture stays null when no device exists and Boot's
	/// dialog callback still calls Close.
	/// </summary>
	private void Close(){
		if( webCamTexture != null ){
			webCamTexture.Stop();
		}
		previewTexture.mainTexture = null;
		SetActive( false );
		if (closeAction != null) {
			closeAction();
		}
	}

	private void SetActive( bool enable ){
		all.gameObject.SetActive (enable);
	}

	/// <summary>
	/// With no camera, the dialog's callback is Close, so closeAction still fires.
	/// </summary>
	public void Boot(){
		if (createCamera == false) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog( "起動できるカメラがありません", Close);
			return;
		}

		previewTexture.mainTexture = null;
		StartCoroutine(_Prepare ());
	}

	IEnumerator _Prepare(){

		SingletonMonoBehaviour<Loading>.instance.Show( true, true, false);
		// The texture plays for 0.25 s so that width and height report the real resolution; it is
		// then stopped while the UV rect is computed.
		webCamTexture.Play ();

		bool hasError = false;
		yield return new WaitForSeconds (0.25f);
		if (hasError) {
			SingletonMonoBehaviour<ForwardDialog>.instance.ShowDialog ("カメラの起動に失敗しました", ()=>{});
			yield break;
		}

		webCamTexture.Stop ();
		targetTexWidth = webCamTexture.width;
		targetTexHeight = webCamTexture.height;

		targetRect = camTexture.uvRect;
		// For a 640x480 feed, constVal is 160, xMin becomes 160/2/640 = 0.125 and width 480/640 =
		// 0.75, showing the centered 480x480 square.
		if (webCamTexture.width > webCamTexture.height) {
			float constVal = webCamTexture.width - webCamTexture.height;
			targetRect.xMin = constVal/2f/webCamTexture.width;
			targetRect.width = (float)webCamTexture.height/(float)webCamTexture.width;
		}else if (webCamTexture.width < webCamTexture.height) {
			float constVal = webCamTexture.height - webCamTexture.width;
			targetRect.yMin = constVal/2f/webCamTexture.height;
			targetRect.height = (float)webCamTexture.width/(float)webCamTexture.height;
		}
		camTexture.uvRect = targetRect;

		camTexture.mainTexture = webCamTexture;
		// Front and back get opposite 90-degree rotations around Vector3.back.
		float rotate = (currentFace == FACE.FRONT) ? 90.0f : -90.0f;
		camTexture.transform.localRotation = Quaternion.AngleAxis( rotate , Vector3.back );

		SingletonMonoBehaviour<Loading>.instance.Show(false);
		// Playback restarts only after the texture, UV rect and rotation are assigned, and then
		// the panel is shown.
		webCamTexture.Play();
		SetActive(true);
	}

	private void Shot(){
		int xOffset = 0;
		int yOffset = 0;
		int cutWidth = targetTexWidth;
		int cutHeight = targetTexHeight;
		// For 640x480, xOffset is (640-480)/2+1 = 81 and the cut is 480x480, so the crop is always
		// square.
		if (targetTexWidth > targetTexHeight) {
			xOffset = (targetTexWidth - targetTexHeight) / 2 + 1;
			cutWidth = targetTexHeight;
		} else if (targetTexWidth < targetTexHeight) {
			yOffset = (targetTexHeight - targetTexWidth) / 2 + 1;
			cutHeight = targetTexWidth;
		}
		Color[] webPixels = webCamTexture.GetPixels (xOffset,yOffset,cutWidth,cutHeight);
		Color[] cutPixels = new Color[webPixels.Length];
		// The two branches apply opposite quarter-turn rotations to the square; the index formulas
		// rely on cutWidth equaling cutHeight after the crop.
		for (int i = 0; i < cutWidth; i++) {
			for (int j = 0; j < cutHeight; j++) {
				if (currentFace == FACE.FRONT) {	// 前面時
					cutPixels [i * cutHeight + j] = webPixels [(j + 1) * cutWidth - 1 - i];
				} else {	// 背面時
					cutPixels [i * cutHeight + j] = webPixels [(cutWidth - j - 1) * cutHeight + i];
				}
			}
		}

		int newTexSize = 128;
		Color[] resizePixels = ResizeColor (cutWidth, cutHeight, cutPixels, newTexSize, newTexSize, true);


		Texture2D tex = new Texture2D (newTexSize, newTexSize);
		tex.filterMode = FilterMode.Bilinear;
		tex.SetPixels (resizePixels);
		tex.Apply ();

		previewTexture.mainTexture = tex;

		tex = null;
		
	}

	/// <summary>
	/// Returns the input array unchanged when the sizes already match. The bilinear branch maps
	/// each target pixel back to source coordinate x/xRate and blends the four surrounding pixels;
	/// e.g. 480 to 128 gives xRate of about 0.2667, so x 10 maps to 37.5, tx 37, xr 0.5. A target
	/// pixel whose source falls on the last row or column is skipped and keeps the default Color.
	/// </summary>
	private Color[] ResizeColor( int inputWidth, int inputHeight, Color[] inputColor, int targetWidth, int targetHeight, bool useBilinear ){
		if (inputWidth == targetWidth && inputHeight == targetHeight) {
			return inputColor;
		}
		Color[] targetColor = new Color[ targetWidth*targetHeight ];

		if (useBilinear) {

			float xRate = (float)targetWidth / (float)inputWidth;
			float yRate = (float)targetHeight / (float)inputHeight;

			for( int y= 0; y < targetHeight; y++ ){
				for( int x = 0; x < targetWidth; x++ ){
					int tx = (int)(x/xRate);
					int ty = (int)(y/yRate);
					if (tx >= (inputWidth-1) || ty >= (inputHeight-1)) {
						continue;
					}
					float xr = x/xRate - tx;
					float yr = y/yRate - ty;
					targetColor[ y*targetWidth + x ] = Color.Lerp (
						Color.Lerp (
							inputColor[ ty*inputWidth + tx ],
							inputColor[ ty*inputWidth + tx+1 ],
							xr),
						Color.Lerp( 
							inputColor[ (ty+1)*inputWidth + tx ],
							inputColor[ (ty+1)*inputWidth + tx+1 ],
							xr),
						yr);
				}
			}

		} else{
			// The nearest-neighbour branch picks the truncated source index
			// (int)(yRate*y)*inputWidth plus xRate*x, with no blending.
			float xRate = (float)inputWidth / (float)targetWidth;
			float yRate = (float)inputHeight / (float)targetHeight;
			for( int y= 0; y < targetHeight; y++ ){
				int offsetY= (int)(yRate * y) * inputWidth;
				for( int x = 0; x < targetWidth; x++ ){
					targetColor [y * targetWidth + x] = inputColor [(int)(offsetY + xRate * x)];
				}
			}
		}

		return targetColor;
	}
}
