/*
 * Draws one character row in the pick list and turns taps on it into messages for the list owner.
 * Set copies the count, cap and ownership in from a CharaData. UpdateInfo then works out the count
 * label, the add, reduce and purchase buttons and the selected frame, and UpdateEnable layers the
 * enabled or disabled look on top. CharaData calls the Update methods so the row follows its data,
 * and the row never writes back to that data.
 */
using UnityEngine;

public class CharaObject : ScrollUnitObject
{
	[SerializeField]
	private UIWidget frame_default;
	[SerializeField]
	private UIWidget frame_selected;
	[SerializeField]
	private UIWidget charaNameBase;
	[SerializeField]
	private CharaCard charaIcon;
	[SerializeField]
	private UISprite charaName;
	[SerializeField]
	private GroupView groupname;
	[SerializeField]
	private UILabel charastatus;
	[SerializeField]
	private MyInputDetector btn_detail;
	[SerializeField]
	private MyInputDetector btn_add;
	[SerializeField]
	private MyInputDetector btn_reduce;
	[SerializeField]
	private MyInputDetector btn_purchase;
	[SerializeField]
	private UISprite text_unable;
	[SerializeField]
	private UISprite unableIcon;

	private const uint COLOR_CHARABASE_ACTIVE = 0xac3d00e5;
	private const uint COLOR_CHARABASE_NAGATIVE = 0xc67d2fe5;

	public int usePlayer { get; private set;}
	public int maxPlayer { get; private set;}
	public bool own { get; private set;}
	public bool enable { get; private set; }

	void Awake ()
	{
		// Each button first plays the decision sound, then forwards the tap to messageTarget by
		// SendMessage with this row as the argument; messageTarget is only assigned in Set.
		btn_detail.EntryTapAction (() => {
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}
		, OnTapDetail);
		btn_add.EntryTapAction(()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}
		,OnTapAdd);
		btn_reduce.EntryTapAction(()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}
		,OnTapReduce);
		btn_purchase.EntryTapAction(()=>{
			// SE
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}
		,OnTapPurchase);

		// The icon also opens the detail view, but only when it carries its own input detector.
		if (charaIcon.GetComponent<MyInputDetector> ()) {
			charaIcon.GetComponent<MyInputDetector> ().EntryTapAction(()=>{
				// SE
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
			}
			,OnTapDetail);
		}
	}

	private void OnTapDetail ()
	{
		messageTarget.SendMessage("OnTapCharaDetailRole", this);

		return;
	}

	private void OnTapAdd ()
	{
		messageTarget.SendMessage("OnTapCharaAdd", this);
	}

	private void OnTapReduce ()
	{
		messageTarget.SendMessage("OnTapCharaReduce", this);
	}

	private void OnTapPurchase ()
	{
		messageTarget.SendMessage("OnTapCharaPurchase", this);
	}

	/** リストビュー上にキャラクターデータをセット */
	public override void Set(GameObject messageTarget ,ScrollUnitData unitData) 
	{

		this.messageTarget = messageTarget;
		CharaData charaData = (CharaData)unitData;

		// Outside a local game, every character is shown as owned whatever the data says.
		bool localOwn = charaData.own || !TemporaryData.Instance.IsLocalGame();
		Set (charaData.charaId, charaData.usePlayer, charaData.maxPlayer, localOwn, charaData.enableUse);
	}

	/** 初期状態：キャラクターを選択状態にする */
	public void Set (int charaId, int usePlayer, int maxPlayer, bool own, bool enableSelect)
	{
		MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData (charaId);

		this.id = charaId;

		this.charaIcon.SetCard(charaId);
		// The character id indexes GameConst.SPNAME_CHARATEXT directly, so it must be within that
		// array's range.
		this.charaName.spriteName = GameConst.SPNAME_CHARATEXT [charaId];
		NGUIUtility.SetPixelScale (this.charaName, UIWidget.AspectRatioSource.BasedOnWidth, 120);

		groupname.SetGroup(data.groupId);

		this.own = own;
		this.usePlayer = usePlayer;
		this.maxPlayer = maxPlayer;
		UpdateInfo ();
		// UpdateEnable runs last, so right after Set the purchase button follows its rule (enabled
		// and not owned) rather than the rule in UpdateInfo.
		UpdateEnable (enableSelect);
	}

	/** キャラクターを所持状態にする */
	public void Purchase ()
	{
		this.own = true;
		UpdateInfo ();
	}

	/** この個体が選択中であることを表示するぞお */
	public void UpdateUsePlayer (int usePlayer)
	{
		this.usePlayer = usePlayer;
		UpdateInfo ();
	}

	public void UpdateMaxPlayer (int maxPlayer)
	{
		this.maxPlayer = maxPlayer;
		UpdateInfo ();
	}

	/** 数字ぼんやり */
	public void UpdateInfo ()
	{
		MasterCharacter.MasterCharacterData charaData = MasterCharacter.Instance.GetData (id);

		btn_add.gameObject.SetActive (enableAdd());
		btn_reduce.gameObject.SetActive (enableSub());
		// Purchase is offered only for an unowned, non-default character in a local game whose
		// open flags have the bit of value 2 set.
		var isEnableBuy = (!own && !charaData.useDefault && TemporaryData.Instance.IsLocalGame() && (charaData.open & 2) > 0); 
		btn_purchase.gameObject.SetActive (isEnableBuy);
		if (own) {
			// Id 1 shows no cap, so 3 users read "3 / -", while other ids read like "1 / 1". An
			// unowned row reads "- / -" and is never drawn as selected.
			if (id == 1) {
				charastatus.text = usePlayer + " / -";
			} else {
				charastatus.text = usePlayer + " / " + maxPlayer;
			}

			SelectView (usePlayer > 0);
		} else {
			charastatus.text = "- / -";
			SelectView (false);
		}
	}

	public void SelectView (bool isSelect)
	{
		frame_default.gameObject.SetActive (!isSelect);
		frame_selected.gameObject.SetActive (isSelect);

		charaNameBase.color = Utility.GetColor((uint)(isSelect ? COLOR_CHARABASE_ACTIVE : COLOR_CHARABASE_NAGATIVE));
	}

	public void UpdateEnable (bool enable)
	{
		this.enable = enable;

		btn_add.gameObject.SetActive (enableAdd());
		btn_reduce.gameObject.SetActive (enableSub());
		btn_purchase.gameObject.SetActive (enable && !own);
		charastatus.gameObject.SetActive (enable);
		text_unable.gameObject.SetActive (!enable);
		unableIcon.gameObject.SetActive (!enable);
	}

	/** プラス表示 */
	private bool enableAdd(){
		// Add shows only while below the cap, owned, enabled and not id 1; reduce uses the same
		// rule but needs usePlayer above 0.
		return (usePlayer < maxPlayer) && own && enable && (id != 1);
	}
	/** マイナス表示 */
	private bool enableSub(){
		return (usePlayer > 0) && own && enable && (id != 1);
	}

	public void SetScrollTarget (NGUIScrollView targetScrollView)
	{
		// Lets drags that start on the icon scroll the given view, when the icon has a drag
		// component.
		if (charaIcon.GetComponent<NGUIDragScrollView>()) {
			charaIcon.GetComponent<NGUIDragScrollView>().scrollView = targetScrollView;
		}
	}


}
