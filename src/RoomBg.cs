/*
 * Holds a room background texture for each time of day and cross-fades between them, plus a tinted
 * fog overlay. LoadBg asks JrAssetBundleManager for a texture and marks it in loadInfo once it is
 * ready. _ChangeBg runs as a coroutine: it loads the target, waits on that flag, fades the change
 * texture in over bg, copies it into bg and unloads the previous state. Bundle and texture names
 * come from two parallel lookups that fall back to daytime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 部屋背景
/// </summary>
public class RoomBg : MonoBehaviour {
	public enum STATE_BG {
		NONE,
		DAY,
		EVENING,
		NIGHT,
		MIDNIGHT,
	}
	
	[SerializeField]
	private UITexture bg;

	[SerializeField]
	private UITexture change;
	
	[SerializeField]
	private UITexture fog;

	[SerializeField]
	private Transform nightLight;

	private STATE_BG currentBgState = STATE_BG.NONE;

	/// <summary>
	/// Per state: true once the texture is available, false while it is loading or after it has
	/// been unloaded.
	/// </summary>
	private Dictionary<STATE_BG, bool> loadInfo = new Dictionary<STATE_BG, bool>();
	
	void Awake() {
		change.gameObject.SetActive(false);
		// The night light is scaled once by the UI adjust factor.
		nightLight.transform.localScale *= SingletonMonoBehaviour<UIForward>.Instance.adjustScale;
	}

	public void LoadBg(STATE_BG loadingState) {
		if (!loadInfo.ContainsKey(loadingState)) {
			loadInfo.Add(loadingState, false);
		}
		string bundleName	= getAssetName(loadingState);
		string textureName	= getTexName(loadingState);
		// A cached texture is marked ready at once; otherwise the flag stays false until the async
		// load's callback sets it.
		if(JrAssetBundleManager.Instance.HaveTexture(bundleName, textureName) == false) {
			loadInfo[loadingState] = false;
			StartCoroutine(JrAssetBundleManager.Instance.GetTextureAsync(bundleName, textureName, 0, this.gameObject, null, () => {
				loadInfo[loadingState] = true;
			}));
		}
		else {
			loadInfo[loadingState] = true;
		}
	}
	
	public void UnLoadBg(STATE_BG unLoadState) {
		// Acts only on states LoadBg has seen, so the NONE state left from before the first change
		// is skipped.
		if (loadInfo.ContainsKey(unLoadState)) {
			string bundleName	= getAssetName(unLoadState);
			string textureName	= getTexName(unLoadState);
			loadInfo[unLoadState] = false;
			JrAssetBundleManager.Instance.UnloadTexture(bundleName, textureName);
		}
    }
    
    /// <summary>
    /// Steps day, evening, night, midnight and back to day; NONE and any other value give EVENING.
    /// </summary>
    private STATE_BG nextStateBg(STATE_BG current){
        switch(current)
        {
            case STATE_BG.DAY:return STATE_BG.EVENING;
            case STATE_BG.EVENING:return STATE_BG.NIGHT;
            case STATE_BG.NIGHT:return STATE_BG.MIDNIGHT;
            case STATE_BG.MIDNIGHT:return STATE_BG.DAY;
            default:return STATE_BG.EVENING;
        }
    }
	
    public IEnumerator _ChangeBg(STATE_BG targetBgState, float time)
    {
		// Captured before any waiting, so the texture unloaded at the end belongs to the state
		// shown when the call began.
		STATE_BG prevBgState = currentBgState;

		LoadBg(targetBgState);

		while (!loadInfo.ContainsKey(targetBgState) || !loadInfo[targetBgState]) {
			yield return null;
		}

		string assetName = getAssetName(targetBgState);
		string texName = getTexName(targetBgState);

		change.mainTexture = JrAssetBundleManager.Instance.GetTexture(assetName, texName);

		// currentBgState still holds the old state here. The lamp starts when entering NIGHT and
		// ends when leaving it.
		if (targetBgState == STATE_BG.NIGHT) {
			nightLight.GetComponent<Animator>().Play("Base Layer.BgEff_lamp_anim_start");
		}
		else if (currentBgState == STATE_BG.NIGHT) {
			nightLight.GetComponent<Animator>().Play("Base Layer.BgEff_lamp_anim_end");
		}

		// A time of 0 or less skips the fade and swaps the texture at once.
		if(time > 0f) {
			change.alpha = 0.001f;
			change.gameObject.SetActive(true);
			bool wait = true;
			// Tweens alpha toward 1.5 over time seconds; the loop below yields each frame until
			// OnComplete clears wait.
			DOTween.ToAlpha(() => change.color, c => change.color = c, 1.5f, time).SetEase(Ease.Linear).OnComplete(() => {
				wait = false;
			});
			while(wait) {
				yield return null;
			}
			change.alpha = 0.001f;
			change.gameObject.SetActive(false);
		}
		
		// bg takes the new texture before the previous state is unloaded.
		bg.mainTexture = change.mainTexture;
		UnLoadBg(prevBgState);
		currentBgState = targetBgState;
	}
	
	private void LightOn() {
	}
	
	/// <summary>
	/// Both lookups map the same four states and return daytime names for NONE.
	/// </summary>
	private string getAssetName(STATE_BG targetState) {
		if (targetState == STATE_BG.DAY) {
			return "room_bg_daytime";
		}
		else if (targetState == STATE_BG.EVENING) {
			return "room_bg_evening";
		}
		else if (targetState == STATE_BG.NIGHT) {
			return "room_bg_night";
		}
		else if (targetState == STATE_BG.MIDNIGHT) {
			return "room_bg_midnight";
		}
		return "room_bg_daytime";
	}
	
	private string getTexName(STATE_BG targetState) {
		if (targetState == STATE_BG.DAY) {
			return "BG_daytime";
		}
		else if (targetState == STATE_BG.EVENING) {
			return "BG_evening";
		}
		else if (targetState == STATE_BG.NIGHT) {
			return "BG_night";
		}
		else if (targetState == STATE_BG.MIDNIGHT) {
			return "BG_midnight";
		}
		return "BG_daytime";
	}

	/// <summary>
	/// The village setting hides the fog; the wolf and grave settings tint it with fixed colours
	/// and show it.
	/// </summary>
	public void setFogVillage() {
        fog.gameObject.SetActive(false);
	}

	public void setFogWolf() {
		fog.color = Utility.GetColor(0xFF1500FF);
        fog.gameObject.SetActive(true);
	}

	public void setFogGrave() {
		fog.color = Utility.GetColor(0xC0C0C0FF);
        fog.gameObject.SetActive(true);
	}
}
