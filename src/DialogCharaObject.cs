/*
 * Shows one character entry in a dialog. SetCharaId stores the id and swaps the name sprite, and a
 * tap plays the decision sound and then passes that stored id to OnTapAction.
 */
using UnityEngine;

public class DialogCharaObject : MonoBehaviour {
	[SerializeField]
	private UISprite sp_charaName;

    public System.Action<int> OnTapAction;

    public int charaId { get; private set; }

	void Start () {
		// When no MyInputDetector is attached, no tap handler is registered and OnTapAction never
		// fires.
		if (GetComponent<MyInputDetector> ()) {
			GetComponent<MyInputDetector> ().EntryTapAction (() => {
				JrUtility.PlaySe(SoundStore.LIST.SE_DECISION);
			}, () => {
				if (OnTapAction != null) OnTapAction(charaId);
			});
		}
	}

	public void SetCharaId(int charaId) {
		this.charaId = charaId;
		if(sp_charaName != null) {
			sp_charaName.spriteName = GameConst.SPNAME_CHARATEXT[charaId];
			// The sprite is rescaled from its width after the sprite name changes.
			NGUIUtility.SetPixelScale(sp_charaName, UIWidget.AspectRatioSource.BasedOnWidth, 90);
		}
	}

    public void SetCollider(bool active) {
        GetComponent<BoxCollider2D>().enabled = active;
    }
}
