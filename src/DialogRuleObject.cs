/*
 * One row of the rule list. SetData stores the rule id and fills the title and value labels, and a
 * tap on the help button passes the stored id to helpAction.
 */
using UnityEngine;

public class DialogRuleObject : MonoBehaviour {
    [SerializeField]
    private MyInputDetector btn_help;
    [SerializeField]
    private UISprite frame;
	[SerializeField]
	private UILabel label_title;
	[SerializeField]
	private UILabel label_value;

    public System.Action<GameConst.RULEID> helpAction;

    public GameConst.RULEID ruleId { get; private set; }

	void Start() {
		btn_help.EntryTapAction(() => {
            // The decision sound is skipped in the room scene.
            if(!SceneController.instance.isRoomScene()) SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		}, () => {
			if (helpAction != null) helpAction(ruleId);
		});
	}

	public void SetData(GameConst.RULEID ruleId, string title, string value) {
        this.ruleId = ruleId;
		label_title.text = title;
		label_value.text = value;
    }

    /// <summary>
    /// Only the help button's collider is toggled; the row itself is unaffected.
    /// </summary>
    public void SetCollider(bool active) {
        btn_help.GetComponent<BoxCollider2D>().enabled = active;
    }

    public void SetFrameSprite(string spriteName) {
        frame.spriteName = spriteName;
    }

}
