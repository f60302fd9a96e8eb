/*
 * A scroll list cell for one friend. Set stores the FriendData, shows the name and applies its
 * status. A tap plays the decision sound and sends OnTapFriendSelect with this cell to
 * messageTarget. SetFriendStatus updates the icon and the request and hold badges, then writes the
 * status back into the stored data; UpdateFriendStatus reapplies the stored status.
 */
using UnityEngine;

public class FriendObject : ScrollUnitObject {
	[SerializeField]
	private UITexture icon;
	[SerializeField]
	private UILabel viewname;
	[SerializeField]
	private UISprite requestIcon;
	[SerializeField]
	private UISprite holdIcon;

	/// <summary>
	/// These return 0 or empty before Set runs, but isBlockList reads orgData directly and needs
	/// Set to have run first.
	/// </summary>
	public int userId { get { return orgData == null ? 0 : orgData.userId; } }
	public string userName { get { return orgData == null ? string.Empty : orgData.viewName; } }
	public string friendCode { get { return orgData == null ? string.Empty : orgData.friendCode; } }
	public bool isBlockList { get { return orgData.blockStatus == GameConst.BLOCK_STATUS.BLOCKING || orgData.blockStatus == GameConst.BLOCK_STATUS.EACH; } }

	public Friend.FriendData orgData { get; private set; }

	void Awake () {
		GetComponent<MyInputDetector>().EntryTapAction( () => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
        }, OnTapSelect);
	}

	private void OnTapSelect() {
		// DontRequireReceiver lets the tap pass without error when the target has no such method.
		messageTarget.SendMessage ("OnTapFriendSelect", this, SendMessageOptions.DontRequireReceiver);
	}

	public override void Set(GameObject messageTarget, ScrollUnitData unitData) {
		this.messageTarget = messageTarget;
		var data = (Friend.FriendData)unitData;
		orgData = data;
		id = data.userId;
		viewname.text = orgData.viewName;
		SetFriendStatus (orgData.friendStatus, orgData.blockStatus);
	}

	public void UpdateFriendStatus() {
		SetFriendStatus (orgData.friendStatus, orgData.blockStatus);
	}

	public void SetFriendStatus(GameConst.FRIEND_STATUS friendStatus, GameConst.BLOCK_STATUS blockStatus) {
		SingletonMonoBehaviour<IconManager>.Instance.GetIcon(userId, friendStatus, icon);
		// The request badge shows for APPLY when blockStatus is NONE or BLOCKED. The hold badge
		// shows for APPLIED only when blockStatus is NONE.
		requestIcon.gameObject.SetActive (friendStatus == GameConst.FRIEND_STATUS.APPLY
			&& (blockStatus == GameConst.BLOCK_STATUS.NONE || blockStatus == GameConst.BLOCK_STATUS.BLOCKED));
		holdIcon.gameObject.SetActive (friendStatus == GameConst.FRIEND_STATUS.APPLIED && blockStatus == GameConst.BLOCK_STATUS.NONE);
		// The shown status is written into orgData, so a later UpdateFriendStatus redraws the same
		// state.
		orgData.UpdateRecentData (friendStatus, blockStatus);
	}
}
