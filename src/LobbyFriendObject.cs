/*
 * Draws one friend row in the lobby list. Set stores the Friend.FriendData, shows its name and
 * icon, and takes the selection state from isGameSelect. A tap plays the decision sound and sends
 * OnTapFriendSelect with this row to messageTarget. UpdateSelect only changes the look and
 * isSelected, and it does not write back to the friend data.
 */
using UnityEngine;

public class LobbyFriendObject : ScrollUnitObject 
{
	[SerializeField]
	private UITexture frame_default;
	[SerializeField]
	private UITexture frame_selected;
	[SerializeField]
	private MyInputDetector btn_self;
	[SerializeField] 
	private UITexture playerIcon;
	[SerializeField]
	private UILabel labelPlayerName;
	[SerializeField]
	private GameObject selected;
	[SerializeField]
	private UISprite name_base;

	private const uint COLOR_NAMEBASE_ACTIVE = 0x4d1b00ff;
	private const uint COLOR_NAMEBASE_NAGATIVE = 0x411d0aff;

	private Friend.FriendData orgData;

	/// <summary>
	/// Before Set runs, these return 0 or an empty string instead of reading the friend data.
	/// </summary>
	public int userId {get {return orgData == null ? 0 : orgData.userId;}}
	public string userName {get {return orgData == null ? string.Empty : orgData.viewName;}}
	public string friendCode {get {return orgData == null ? string.Empty : orgData.friendCode;}}
	public bool isSelected { get; private set;}

	void Awake ()
	{
		btn_self.EntryTapAction (()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, ()=>{
			messageTarget.SendMessage ("OnTapFriendSelect", this, SendMessageOptions.DontRequireReceiver);
		});
	}

	/** リストビュー上にフレンドデータをセット */
	public override void Set(GameObject messageTarget ,ScrollUnitData unitData) 
	{
		this.messageTarget = messageTarget;

		Friend.FriendData friend = (Friend.FriendData)unitData;
		orgData = friend;

		// 固有IDを同期
		this.id = friend.userId;
		labelPlayerName.text = orgData.viewName;
		// The icon is requested from IconManager with the friend's status and drawn into
		// playerIcon.
		SingletonMonoBehaviour<IconManager>.Instance.GetIcon (userId, orgData.friendStatus, playerIcon, false);

		UpdateSelect (friend.isGameSelect);
	}

	public void UpdateSelect (bool select)
	{
		isSelected = select;
		selected.gameObject.SetActive (isSelected);

		frame_default.gameObject.SetActive (!isSelected);
		frame_selected.gameObject.SetActive (isSelected);

		name_base.color = Utility.GetColor((uint)(isSelected ? COLOR_NAMEBASE_ACTIVE : COLOR_NAMEBASE_NAGATIVE));
	}
}
