/*
 * Draws one local user row and toggles that user's state on tap. The row keeps the
 * UserLocalUser.LocalUserData it was given and toggles selected in NORMAL mode, or deleteSelected
 * otherwise, directly on that object. It then redraws and reports the new value through
 * OnTapUserObjectAction. The buttons and the tap handler follow the copy held in currentMode, so
 * ChangeMode must run again after the data's selectMode changes. The icon file is read at most
 * once per Set or ChangeIcon, when the row first becomes active.
 */
using UnityEngine;

public class LocalUserObject : ScrollUnitObject 
{
	[SerializeField]
	private UITexture frame_default;
	[SerializeField]
	private UITexture frame_selected;
	[SerializeField] 
	private UITexture playerIcon;
	[SerializeField]
	private UILabel labelPlayerName;
	[SerializeField]
	private UILabel labelScore;
	[SerializeField]
	private MyInputDetector btn_change_icon;
	[SerializeField]
	private MyInputDetector btn_change_name;
	[SerializeField]
	private MyInputDetector btn_self;
	[SerializeField]
	private GameObject selected;
	[SerializeField]
	private UISprite name_base;
	[SerializeField]
	private UISprite score_base;
	[SerializeField]
	private UISprite score_label;

	private const uint COLOR_NAMEBASE_ACTIVE = 0x4d1b00ff;
	private const uint COLOR_SCOREBASE_ACTIVE = 0x5c280ccc;
	private const uint COLOR_SCORELABEL_ACTIVE = 0xff934bff;
	private const uint COLOR_NAMEBASE_NAGATIVE = 0x411d0aff;
	private const uint COLOR_SCOREBASE_NAGATIVE = 0x411d0acc;
	private const uint COLOR_SCORELABEL_NAGATIVE = 0xb7755fff;

	/// <summary>
	/// These pass straight through to playerData, so they reflect changes made to it elsewhere.
	/// </summary>
	public bool isSelect { get {return playerData.selected;} }

	public bool deleteSelected { get {return playerData.deleteSelected;} }

	public int localId { get {return playerData.localId;} }

	public string playerName { get {return playerData.playerName;} }

	public string iconPath { get {return playerData.getPlayerIconPath;} }

	/// <summary>
	/// This is false after Set or ChangeIcon until LoadIcon next runs, and while true it stops
	/// repeat file reads.
	/// </summary>
	private bool iconLoaded;

	private UserLocalUser.LocalUserData playerData;

	private UserLocalUser.MODE currentMode;

	void Awake ()
	{
		btn_change_icon.EntryTapAction (()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, ()=>{
			if (messageTarget != null) {
				messageTarget.SendMessage ("ChangeIconAction", this, SendMessageOptions.DontRequireReceiver);
			}
		});
		btn_change_name.EntryTapAction (()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, ()=>{
			if (messageTarget != null) {
				messageTarget.SendMessage ("ChangeNameAction", this, SendMessageOptions.DontRequireReceiver);
			}
		});
		btn_self.EntryTapAction (()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, ()=>{
			// Any mode other than NORMAL takes the delete branch here.
			if (currentMode == UserLocalUser.MODE.NORMAL)
			{
				if (playerData.selected) {
					playerData.Release ();
				} else {
					playerData.Select ();
				}
				SelectView (playerData.selected);
				if (messageTarget != null) {
					messageTarget.SendMessage ("OnTapUserObjectAction", playerData.selected, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				if (playerData.deleteSelected) {
					playerData.DeleteRelease ();
				} else {
					playerData.DeleteSelect ();
				}
				SelectView (playerData.deleteSelected);
				if (messageTarget != null) {
					messageTarget.SendMessage ("OnTapUserObjectAction", playerData.deleteSelected, SendMessageOptions.DontRequireReceiver);
				}
			}
		});
	}

	/** リストビュー上にローカルユーザーデータをセット */
	public override void Set(GameObject messageTarget ,ScrollUnitData unitData) 
	{
		this.messageTarget = messageTarget;

		Set ((UserLocalUser.LocalUserData)unitData);
	}
		
	public void Set (UserLocalUser.LocalUserData playerData)
	{
		this.playerData = playerData;

		this.id = playerData.localId;
		labelPlayerName.text = playerData.playerName;
		labelScore.text = playerData.point + "pt";
		selected.gameObject.SetActive (playerData.selected);
		// The default icon stays visible until the row becomes active and LoadIcon reads the file.
		playerIcon.mainTexture = IconManager.Instance.icon_default;
		iconLoaded = false;
		ChangeMode ();
	}

	public void ChangeMode ()
	{
		currentMode = playerData.selectMode;
		// Modes other than NORMAL and DELETE only update currentMode and leave the buttons and
		// frames as they were.
		if (currentMode == UserLocalUser.MODE.NORMAL)
		{
			btn_change_icon.gameObject.SetActive (true);
			btn_change_name.gameObject.SetActive (true);
			SelectView (isSelect);
		}
		else if (currentMode == UserLocalUser.MODE.DELETE)
		{
			btn_change_icon.gameObject.SetActive (false);
			btn_change_name.gameObject.SetActive (false);
			SelectView (deleteSelected);
		}
	}

	public void SelectView (bool isSelect)
	{
		frame_default.gameObject.SetActive (!isSelect);
		frame_selected.gameObject.SetActive (isSelect);
		// The same look of frames, selected object and three colours serves both the select
		// highlight and the delete highlight.
		selected.gameObject.SetActive (isSelect);

		name_base.color = Utility.GetColor((uint)(isSelect ? COLOR_NAMEBASE_ACTIVE : COLOR_NAMEBASE_NAGATIVE));
		score_base.color = Utility.GetColor((uint)(isSelect ? COLOR_SCOREBASE_ACTIVE : COLOR_SCOREBASE_NAGATIVE));
		score_label.color = Utility.GetColor((uint)(isSelect ? COLOR_SCORELABEL_ACTIVE : COLOR_SCORELABEL_NAGATIVE));
	}

	/** 一度だけしか自動で走らない */
	protected override void OnActive ()
	{
		LoadIcon ();
	}

	private void LoadIcon()
	{
		// 一度だけ
		if (!iconLoaded)
		{
			// The flag is set before loading, so a missing icon name or a null read leaves the
			// default icon and is not retried until Set or ChangeIcon.
			iconLoaded = true;
			if (!string.IsNullOrEmpty (playerData.playerIconName)) {
				byte[] iconBytes = LocalData.Load (iconPath);
				if (iconBytes != null) {
					// LoadImage replaces the size and format given here with those of the loaded
					// image.
					Texture2D iconTexture = new Texture2D (128, 128, TextureFormat.PVRTC_RGBA4, false);
					iconTexture.LoadImage (iconBytes);
					playerIcon.mainTexture = iconTexture;
				}
			}
		}
	}

	public void ChangeIcon (string updatePath)
	{
		playerData.ChangeIconPath (updatePath);

		// Clearing the flag makes LoadIcon read the new path at once, even if an icon was already
		// loaded.
		iconLoaded = false;
		LoadIcon ();
	}

	public void ChangeName (string updateName)
	{
		// Updates both the label and the data; nothing is sent to messageTarget.
		labelPlayerName.text = updateName;
		playerData.ChangeName (updateName);
	}
}
