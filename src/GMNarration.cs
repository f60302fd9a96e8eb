/*
 * Plays a scripted narration. StartNavi chooses a narration list by state, sets the speaker, fades
 * in a shade and lowers the BGM, then starts the navigate coroutine, which plays entries in order.
 * Buttons advance to the next entry, jump to the last one or go back. Finishing sends NaviProgress
 * to messageTarget and going back sends NaviBack. StartNavi saves the BGM volume, and Progress or
 * CloseNavi restore it; StartVoice reuses playback without touching the panel, speaker or volume.
 */
using System.Collections;
using System.Text;
using DG.Tweening;
using UnityEngine;

public class GMNarration : MonoBehaviour
{
	//--------------------------------------------
	// Public 変更なし
	//--------------------------------------------
	// コメントの送り先 (本人の画面のみ)
	public enum DESTINATION
	{
		MY_TALK_ONLY,
	}

	/// <summary>
	/// Each value's integer indexes FILENAME, so both must keep the same order and count; several
	/// states share one file.
	/// </summary>
	public enum STATE
	{
		START = 0,				//ゲーム開始(Parentが表示)
		CHARA_HOPE,				//ゲームマスター「希望」キャラ
		CHARA_CHECK,			//ゲームマスター「確認」キャラ
		CHARA_CHECK_AFTER_HOPE,	//ゲームマスター「確認」キャラ希望後、再設定
		AFTER_CHARA_CHECK,		//キャラ決定
		PROLOG,					//プロローグ開始
		SELECT_NEXT,			//次コマンド押してねせりふ
		SELECT_NEXT_SHORT,		//次コマンド押してねせりふ(ロール情報なし)
		VOTE_SELECT,			//投票開始案内
		VOTE_END,				//投票締め切り案内
		TALENT_SELECT,			//能力開始案内
		TALENT_END,				//能力締め切り案内
		WOLF_COMING,			//襲撃後の
		MORNING_START,			//朝 開始メッセージ
		DISCUSSION_START,		//議論クール前 開始メッセージ
		FIRSTDEAD_EVENING,		//初日の夕方死亡
		FIRSTDEAD_NIGHT,		//初日の夜死亡
		CHECK_END_EVENING,		//占い師がいないので結果通知はなし
		BREAD_SEND,				//煮干していれば事実を伝える
		BREAD_NONE,				//煮干なし今日はない
		EXECUTE,				//吊られたら
		CHECK_ALLONCE_EVENING,	//夕方 全キャラにロール結果対し生存処理
		CHECK_ALLONCE_EVENING_FORGAMEEND,	//夕方 全キャラにロール対し生存＆ゲーム終了処理
		CHECK_ALLONCE_NIGHT,	//夜 全キャラにロール結果対し死亡処理
		CHECK_ALLONCE_NIGHT_FORGAMEEND,	//夜 全キャラにロール対し生存ゲーム終了処理
		CHECK_END_FORGAMEEND,	//ゲーム終了するので結果通知はなし
		TIME_AT_10,				//議論残り10分のお知らせ
		TIME_AT_30,				//議論残り30分のお知らせ
		TIME_AT_60,				//議論残り60分のお知らせ
	}

	//---------------------------------
	static readonly string[] FILENAME = new[]{
		"navi_gm_start",
		"navi_gm_charahope",
		"navi_gm_characheck",
		"navi_gm_characheck_afterhope",
		"navi_gm_aftercharacheck",
		"navi_mobg_prolog",
		"navi_gm_selectnext",
		"navi_gm_selectnextshort",
		"navi_gm_votestart",
		"navi_gm_voteend",
		"navi_gm_talentstart",
		"navi_gm_talentend",
		"navi_gm_wolfcoming",
		"navi_gm_morningstart",
		"navi_gm_discussionstart",
		"navi_gm_playerdead",
		"navi_gm_playerdead",
		"navi_gm_checkend",
		"navi_gm_breadsend",
		"navi_gm_breadnone",
		"navi_gm_execute",
		"navi_gm_checkallonce",
		"navi_gm_checkallonce",
		"navi_gm_checkallonce",
		"navi_gm_checkallonce",
		"navi_gm_checkend",
		"navi_gm_timeat10",
		"navi_gm_timeat30",
		"navi_gm_timeat60",
	};

	public STATE currentState{ get; private set; }
	/// <summary>
	/// When set, entries flagged for rule skipping are not played, and a list flagged for skipping
	/// as a whole finishes at once.
	/// </summary>
	public bool enableSkipForRule{ get; private set; }

	//---------------------------------
	[SerializeField] Transform all, dialog;
	[SerializeField] UILabel dialog_text;

	[SerializeField] MyInputDetector btn_progress, btn_back, btn_skip;
	[SerializeField] UITexture icon, iconBg;
	[SerializeField] UISprite iconFrame;
	[SerializeField] UILabel talkerName;
	[SerializeField] UISprite stageShade;

	[SerializeField] GameObject	messageTarget;

	NaviList naviList;
	int	dataIndex;
	bool nextTap = false;
	/// <summary>
	/// BGM volume from before the narration, put back by Progress and CloseNavi.
	/// </summary>
	float startBgVolume = 1f;

	void Awake()
	{
		this.btn_progress.EntryTapAction( () => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { this.Next(); } );
		// SendMessage here has no DontRequireReceiver option, so Unity logs an error if
		// messageTarget has no NaviBack.
		this.btn_back.EntryTapAction( () => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL), false); }, () => { StopAllCoroutines(); this.messageTarget.SendMessage("NaviBack"); } );
		this.btn_skip.EntryTapAction( () => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { Skip(); } );
	}

	public void SetEnableSkip(bool enableSkipForRule)
	{
		this.enableSkipForRule = enableSkipForRule;
	}

	public void StartNavi(STATE state)
	{
		StopAllCoroutines();
		int userId = 0;

		// Only PROLOG gets a player speaker; every other state keeps id 0 and the game master
		// frame and name.
		if (state == STATE.PROLOG) {
			userId = 3001;
		}


		if (userId == 0) {
			this.iconFrame.spriteName = "icon_frm_sq_bk";
			this.talkerName.text = "ゲームマスター";
		} else {
			this.iconFrame.spriteName = "icon_frm_sq_gl";
			this.talkerName.text = MasterPlayer.Instance.GetData(userId).playerName;
		}
		// The icon is looked up through MasterPlayer for either speaker, including id 0.
		this.icon.mainTexture = JrAssetBundleManager.Instance.GetPlayerTexture(MasterPlayer.Instance.GetData(userId).playerImgIdx);

		this.naviList = JrAssetBundleManager.Instance.GetNaviList(FILENAME[(int)state]);
		this.dataIndex = 0;

		all.gameObject.SetActive(true);
		this.currentState = state;
		stageShade.gameObject.SetActive(true);
		float alpha = 0.01f;
		stageShade.alpha = alpha;
		// Fades the shade from 0.01 to 0.5 over 0.5 seconds; the getter only supplies the start
		// value.
		DOTween.To(()=>alpha, (float p)=>{ stageShade.alpha = p; } , 0.5f, 0.5f);

		this.startBgVolume = SoundManager.Instance.volumeBgm;
		// Caps the BGM at 0.25 while narrating: 0.8 becomes 0.25, while 0.1 stays 0.1.
		SoundManager.Instance.volumeBgm = this.startBgVolume > 0.25f ? 0.25f : this.startBgVolume;			// NAVI再生中は音量を少し下げる

		// Skipping the whole list goes straight to Progress, so no entry plays and the volume is
		// put back at once.
		if (this.enableSkipForRule && this.naviList.enableSkipForRuleAll)
		{
			this.Progress();
		}
		else
		{
			StartCoroutine(navigate());
		}
	}

	/// <summary>
	/// The panel, speaker, shade and BGM volume are left as they are, though Play still updates the
	/// text and buttons.
	/// </summary>
	public void StartVoice(STATE state)
	{
		StopAllCoroutines();
		SoundManager.StopJG();

		this.naviList = JrAssetBundleManager.Instance.GetNaviList(FILENAME[(int)state]);
		this.dataIndex = 0;

		StartCoroutine(navigate());
	}

	public void CloseNavi()
	{
		StopAllCoroutines();

		this.dialog_text.text = string.Empty;
		this.all.gameObject.SetActive(false);
		stageShade.gameObject.SetActive(false);

		SoundManager.Instance.volumeBgm = this.startBgVolume;
	}

	/// <summary>
	/// Starts from the current dataIndex, so Next can restart it at a later entry. When the last
	/// entry's wait ends the coroutine simply stops, and only a button tap calls Progress.
	/// </summary>
	IEnumerator navigate()
	{
		yield return null;

		int	maxIndex = naviList.dataList.Length;

		while( this.dataIndex < maxIndex )
		{
			// Flagged entries are stepped over with no wait while rule skipping is on.
			if (!this.enableSkipForRule || !this.naviList.dataList[this.dataIndex].enableSkipForRule)
			{
				float waitTime = this.Play(this.dataIndex);
				yield return new WaitForSeconds(waitTime);
			}
			
			this.dataIndex++;
		}
	}

	private float Play(int index)
	{
		float waitTime = 0.0f;
		//音声データがあるかどうか
		if( this.naviList.dataList[index].data.useSound )
		{
			SoundManager.PlayJingle(this.naviList.dataList[index].data.sound, false);
			waitTime = this.naviList.dataList[index].data.sound.length;
		}
		else
		{
			waitTime = 1.0f;
		}
		waitTime += this.naviList.dataList[index].blank;

		var i = index;
		if (this.naviList.dataList[index].textWithNext)
		{
			var sb = new StringBuilder();
			for (; i < this.naviList.dataList.Length; i++)
			{
				sb.Append(this.naviList.dataList[i].data.text);
				if (!this.naviList.dataList[i].textWithNext)
					break;
				sb.AppendLine();
			}
			this.dialog_text.text = sb.ToString();
		}
		else if (index == 0 || index > 0 && !this.naviList.dataList[index - 1].textWithNext)
		{
			this.dialog_text.text = this.naviList.dataList[index].data.text;
		}

		// i is the last entry on screen, so with 5 entries and i at 4 Progress shows and Skip
		// hides.
		SetButton(this.naviList.enableBack, i >= this.naviList.dataList.Length - 1, i < this.naviList.dataList.Length - 1);
		// The progress button gets the grave label only on the last entry of DISCUSSION_START.
		this.btn_progress.GetComponent<NGUIButton>().SetText(
			this.currentState == GMNarration.STATE.DISCUSSION_START && i >= this.naviList.dataList.Length -1 ? 
				GraphicTextMap.ID.SELECT_BTN_GRAVE : GraphicTextMap.ID.SELECT_BTN_PROGRESS);

		return waitTime;
	}

	private void Next()
	{
		// Before the last entry, the current sound stops and playback restarts at the next one; on
		// the last entry it finishes instead.
		if (this.dataIndex < this.naviList.dataList.Length - 1)
		{
			StopAllCoroutines();
			SoundManager.StopJG();

			this.dataIndex++;
			this.StartCoroutine(navigate());
		}
		else
		{
			this.Progress();
		}
	}

	private void Progress()
	{
		StopAllCoroutines();
		SoundManager.StopJG();
		SoundManager.Instance.volumeBgm = this.startBgVolume;
		this.messageTarget.SendMessage("NaviProgress");

	}

	private void Skip()
	{
		StopAllCoroutines();
		SoundManager.StopJG();

		// Shows the last entry directly with no coroutine or wait, so finishing needs a tap on
		// Progress.
		this.dataIndex = this.naviList.dataList.Length - 1;
		this.Play(this.dataIndex);
	}

	private void SetButton(bool showBack, bool showProgress, bool showSkip)
	{
		this.btn_back.gameObject.SetActive(showBack);
		this.btn_progress.gameObject.SetActive(showProgress);
		this.btn_skip.gameObject.SetActive(showSkip);

		// Three buttons sit at -190, 0 and 190. With two, back stays at -110 and the other takes
		// 110, or progress -110 and skip 110 when back is hidden. A single progress or skip button
		// is centred.
		var dispCount = (showBack ? 1 : 0) + (showProgress ? 1 : 0) + (showSkip ? 1 : 0);

		float prgX = 0f;
		if (dispCount == 2) {
			if (showBack) {
				prgX = 110f;
			} else {
				prgX = -110f;
			}
		}
		this.btn_back.transform.localPosition = Utility.setVectorX(this.btn_back.transform.localPosition, dispCount == 3 ? -190f : -110f);
		this.btn_progress.transform.localPosition = Utility.setVectorX(this.btn_progress.transform.localPosition, prgX);
		this.btn_skip.transform.localPosition = Utility.setVectorX(this.btn_skip.transform.localPosition, dispCount == 3 ? 190f : (dispCount == 2 ? 110f : 0f));
	}
}
