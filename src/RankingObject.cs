/*
 * Scroll row for one ranking entry. Set reads the row data as Ranking.RankingData, picks the rank
 * color and suffix sprite, and places the suffix after the number. It then styles the row for the
 * local user or for another user and loads the icon. Awake makes a tap send OnTapRankingObject,
 * with this row, to the target that Set stores.
 */
using UnityEngine;

public class RankingObject : ScrollUnitObject{
	
	/*	--	フィールド	--	*/
	#region FIELDS

	//ランキング番号
	[SerializeField]
	private UISprite frame;
	[SerializeField]
	private UILabel label_rankNum;
	[SerializeField]
	private UISprite label_rankUnit;
	[SerializeField]
	private UISprite sp_point;
	[SerializeField]
	private UILabel label_pointNum;
	
	[SerializeField]
	private UITexture icon;
	[SerializeField]
	private UISprite sp_name;
	[SerializeField]
	private UILabel label_name;

	#endregion

	/*	--	定数	--	*/
	#region CONST

	private const string SPNAME_FRAME_SELF = "ranking_base_2";
	private const string SPNAME_FRAME_OTHER = "ranking_base_1";

	private const string SPNAME_RANKUNIT_ST = "txt_ranking_st";
	private const string SPNAME_RANKUNIT_ND = "txt_ranking_nd";
	private const string SPNAME_RANKUNIT_RD = "txt_ranking_rd";
	private const string SPNAME_RANKUNIT_TH = "txt_ranking_th";

	/// <summary>
	/// Packed colors passed to Utility.GetColor. The SELF values style the local user's row.
	/// </summary>
	private const uint COLOR_SP_NAME_SELF		= 0x526300FF;
	private const uint COLOR_SP_NAME_OTHER		= 0x7A401DFF;
	private const uint COLOR_SP_POINT_SELF	= 0x465500FF;
	private const uint COLOR_SP_POINT_OTHER	= 0x582303FF;
	private const uint COLOR_RANK_FIRST		= 0xFBF433FF;
	private const uint COLOR_RANK_SECOND	= 0xFFD200FF;
	private const uint COLOR_RANK_THIRD		= 0xF2A500FF;
	private const uint COLOR_RANK_SELF		= 0xA5D428FF;

	#endregion

	/*	-- Behavior --	*/
	#region BEHAVIOUR

	private void Awake()
	{
		this.GetComponent<MyInputDetector> ().EntryTapAction (() => {
			SoundManager.PlaySe (SoundStore.getSound (SoundStore.LIST.SE_DECISION), false);
		}, () => {
			// A tap before Set has given a target sends nothing. A target without the method is
			// ignored because of DontRequireReceiver.
			if (this.messageTarget != null){
				this.messageTarget.SendMessage("OnTapRankingObject", this, SendMessageOptions.DontRequireReceiver);
			}
		});
	}
	
	#endregion

	public override void Set (GameObject messageTarget, ScrollUnitData unitData)
	{
		this.messageTarget = messageTarget;
		// Throws InvalidCastException if the scroll passes any other ScrollUnitData type.
		Ranking.RankingData data = (Ranking.RankingData)unitData;

		// The icon callback below compares against this id.
		this.id					= data.userId;

		//Rankによってのメモリ色の切り替え
		if (data.rank == 1) {
			// Ranks 1 to 3 each get their own color and an st, nd or rd suffix sprite. Every other
			// rank uses the th suffix.
			this.label_rankNum.color = Utility.GetColor (COLOR_RANK_FIRST);
			this.label_rankUnit.color = Utility.GetColor (COLOR_RANK_FIRST);
			this.label_rankUnit.spriteName = SPNAME_RANKUNIT_ST;
		} else if (data.rank == 2) {
			this.label_rankNum.color = Utility.GetColor (COLOR_RANK_SECOND);
			this.label_rankUnit.color = Utility.GetColor (COLOR_RANK_SECOND);
			this.label_rankUnit.spriteName = SPNAME_RANKUNIT_ND;
		} else if (data.rank == 3) {
			this.label_rankNum.color = Utility.GetColor (COLOR_RANK_THIRD);
			this.label_rankUnit.color = Utility.GetColor (COLOR_RANK_THIRD);
			this.label_rankUnit.spriteName = SPNAME_RANKUNIT_RD;
		} else {
			this.label_rankNum.color = Utility.GetColor (COLOR_RANK_THIRD);
			this.label_rankUnit.color = Utility.GetColor (COLOR_RANK_THIRD);
			this.label_rankUnit.spriteName = SPNAME_RANKUNIT_TH;
		}
		
		this.label_rankNum.text = data.rank.ToString ();
		// Resizes the suffix sprite to its new image before its position is worked out below.
		this.label_rankUnit.MakePixelPerfect ();
		
		// Sets the suffix x to the number's x plus the number's width plus 8. For a number at x
		// -40 with width 30, the suffix goes to -2.
		this.label_rankUnit.transform.localPosition = Utility.setVectorX (
			this.label_rankUnit.transform.localPosition,
			this.label_rankNum.transform.localPosition.x + this.label_rankNum.width + 8f
		);

		//自分なら
		if(data.userId == UserStatus.Instance.id_user){
			//FriendStatusがない
			this.frame.spriteName = SPNAME_FRAME_SELF;
			this.sp_point.color = Utility.GetColor (COLOR_SP_POINT_SELF);
			this.sp_name.color = Utility.GetColor (COLOR_SP_NAME_SELF);
			// The local user's name and icon come from UserStatus and IconManager, not from the
			// ranking data.
			this.label_name.text = UserStatus.Instance.name_user;

			SingletonMonoBehaviour<IconManager>.Instance.GetIconSelf (this.icon);


			// These override the rank colors set above, so the local user's number and suffix use
			// the self color at any rank.
			this.label_rankNum.color = Utility.GetColor (COLOR_RANK_SELF);
			this.label_rankUnit.color = Utility.GetColor (COLOR_RANK_SELF);

		}else{
			//それ以外
			this.frame.spriteName = SPNAME_FRAME_OTHER;
			this.sp_point.color = Utility.GetColor (COLOR_SP_POINT_OTHER);
			this.sp_name.color = Utility.GetColor (COLOR_SP_NAME_OTHER);
			this.label_name.text = Utility.getViewName(data.userName,data.deviceName,data.nameStatus);

			SingletonMonoBehaviour<IconManager>.Instance.GetIcon (data.userId, data.friendStatus, this.icon, false, (int uid, Texture2D tex) => { 
				// The icon arrives through a callback. If Set runs again for another user first,
				// this.id no longer equals uid and the late texture is dropped, as is a null
				// texture.
				if(uid == this.id && tex != null){
					this.icon.mainTexture = tex;
				}
			});

		}

		this.label_pointNum.text = data.point.ToString ();
	}



}
