/*
 * Wires the back button, if one is assigned, to play a cancel sound and return to the title scene,
 * then clears waitFade after 0.2 seconds.
 */
using UnityEngine;

/// <summary>
/// テストシーン
/// </summary>
public class TestController : SceneBehaviour {
	[SerializeField]
	private MyInputDetector btn_back;

	protected override System.Collections.IEnumerator LateExecStart() {
		if(btn_back != null) {
			btn_back.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL), false); }, () => {
				SceneController.instance.NextScene(SceneController.SCENE.TITLE);
			});
		}
		yield return new WaitForSeconds(0.2f);
		waitFade = false;
	}
}
