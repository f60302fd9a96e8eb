/*
 * Shows a server-fetched score ranking as a scrollable list, filtered by an all/friend tab and by
 * a total, this-month or last-month term. Every tap handler sets the selection fields and restarts
 * CreateList. CreateList clears the scroll view, refreshes the tab and term buttons, and waits on
 * HttpConnecter.ConnectRankingGet through the shared enumWait flag before building one row per
 * entry. If the player is not among the shown rows but has a positive rank, an extra own-rank row
 * is placed below a gap marked by the threedot object. Tapping a row opens a detail dialog,
 * fetching that user's record first when its lists are empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

public class RankingController : SceneBehaviour {
	/// <summary>
	/// The enum values are cast to int and sent as request parameters, so their numbers must match
	/// what the server expects.
	/// </summary>
	private enum TAB {
		ALL = 1,
		FRIEND = 2,
	}
	
	private enum TYPE {
		SCORE = 1,
	}
	
	private enum TERM {
		TOTAL = 1,
		MONTH   = 11,
		MONTH_PREV = 12,
	}

	[SerializeField] private MyInputDetector btn_back;
	[SerializeField] private MyInputDetector btn_type_left;
	[SerializeField] private MyInputDetector btn_type_right;
	[SerializeField] private UILabel label_ranking_title;
	[SerializeField] private MyInputDetector tab_all, tab_friend;
	[SerializeField] private MyInputDetector btn_term_total, btn_term_month, btn_term_month_prev;
	[SerializeField] private ScrollView rankingView;
	[SerializeField] private MyInputDetector btn_view_all;
	[SerializeField] private UILabel  label_message;
	[SerializeField] private Transform threedot;
	[SerializeField] private DialogRankingDetail dialog_ranking_detail;

	private TYPE currentType = TYPE.SCORE;
	private TAB  currentTab  = TAB.ALL;
	private TERM currentTerm = TERM.TOTAL;
	/// <summary>
	/// Set true by the view-all button, which raises the requested row count from 5 to 100; every
	/// tab or term change resets it to false.
	/// </summary>
	private bool showMore;

	protected override IEnumerator LateExecStart () {
		// EntryTapAction takes two callbacks: in every registration here the first only plays a
		// sound effect and the second does the work.
		btn_back.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
			},
			()=>{
				SceneController.instance.NextScene(SceneController.SCENE.TITLE);
			}
		);
		btn_view_all.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
			},
			()=>{
				// Keeps the current tab and term; only the row count changes.
				showMore = true;
				StartCoroutine(CreateList());
			}
		);
		tab_all.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				currentTab = TAB.ALL;
				showMore   = false;
				StartCoroutine(CreateList());
			}
		);
		tab_friend.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				currentTab = TAB.FRIEND;
				showMore   = false;
				StartCoroutine(CreateList());
			}
		);
		btn_term_total.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				currentTerm = TERM.TOTAL;
				showMore    = false;
				StartCoroutine(CreateList());
			}
		);
		btn_term_month.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				currentTerm = TERM.MONTH;
				showMore    = false;
				StartCoroutine(CreateList());
			}
		);
		btn_term_month_prev.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				currentTerm = TERM.MONTH_PREV;
				showMore    = false;
				StartCoroutine(CreateList());
			}
		);

		// 他のランキングを非表示にする（将来用）
		btn_type_left.gameObject.SetActive(false);
		btn_type_right.gameObject.SetActive(false);

		SoundManager.PlayBGM(bgm, 0);

		rankingView.Initialize();

		// The first list uses the current-month term, not the field's TOTAL default, and it is
		// fully built before waitFade is cleared.
		currentType = TYPE.SCORE;
		currentTab  = TAB.ALL;
		currentTerm = TERM.MONTH;
		yield return StartCoroutine(CreateList());

		waitFade = false;

		// From here on, rankingView.FrameUpdate runs once per frame for the rest of the scene.
		StartCoroutine(ExecUpdate());
		yield break;
	}

	private IEnumerator ExecUpdate () {
		while (true) {
			rankingView.FrameUpdate();
			yield return null;
		}
	}

	private IEnumerator CreateList () {
		Loading.Instance.Show(true, true);

		// FrameUpdate keeps running while this coroutine works, so view updates are switched off
		// while old rows are removed and the data is reset.
		rankingView.enableUpdateView = false;

		yield return StartCoroutine(rankingView.UnsetUnitObjects());
		rankingView.ResetScrollDatas();
		rankingView.ResetData();
		
		rankingView.enableUpdateView = true;

		tab_all.GetComponent<NGUITab>().SetSelected(currentTab == TAB.ALL);
		tab_friend.GetComponent<NGUITab>().SetSelected(currentTab == TAB.FRIEND);
		// The chosen term's button gets SetActive(true, false) and the other two get (false,
		// true).
		btn_term_total.GetComponent<NGUIButton>().SetActive(currentTerm == TERM.TOTAL, currentTerm != TERM.TOTAL);
		btn_term_total.GetComponent<NGUIButton>().SetSelected(currentTerm == TERM.TOTAL);
		btn_term_month.GetComponent<NGUIButton>().SetActive(currentTerm == TERM.MONTH, currentTerm != TERM.MONTH);
		btn_term_month.GetComponent<NGUIButton>().SetSelected(currentTerm == TERM.MONTH);
		btn_term_month_prev.GetComponent<NGUIButton>().SetActive(currentTerm == TERM.MONTH_PREV, currentTerm != TERM.MONTH_PREV);
		btn_term_month_prev.GetComponent<NGUIButton>().SetSelected(currentTerm == TERM.MONTH_PREV);

		// The same number is sent as the request count and caps how many rows are created.
		int showCount = showMore ? 100 : 5;
		bool showSelf = false;
		
		Ranking.Instance.ClearRanking();
		// enumWait is set before the request; each callback clears it and records success or
		// failure, and the loop below polls it every frame.
		enumWait = true;
		HttpConnecter.ConnectRankingGet(
			((int)currentTerm),
			((int)currentType),
			((int)currentTab),
			showCount,
			(int r)=>{enumWait = false; enumSuccess = true;},
			(int r, string c)=>{enumWait = false; enumSuccess = false;}
		);
		while (enumWait) {
			yield return null;
		}

		// Title for the TOTAL term; the other terms replace it with a month number.
		string rankingTitleText = "フリールール 通算";
		
		if (currentTerm != TERM.TOTAL) {
			// The month comes from Ranking.execDate when the response has one, otherwise from
			// server time; MONTH_PREV then subtracts one month, so an execDate in January gives
			// 12.
			DateTime current = TemporaryData.Instance.serverDateTime;
			if (!string.IsNullOrEmpty(Ranking.Instance.execDate)) {
				current = DateTime.Parse(Ranking.Instance.execDate);
			}
			if (currentTerm == TERM.MONTH_PREV) {
				current = current.AddMonths(-1);
			}
			// "%M" formats only the month number without a leading zero, e.g. 3 for March.
			rankingTitleText = "フリールール " + current.ToString("%M");
			rankingTitleText += "月";
		}

		label_ranking_title.text = rankingTitleText;

		if (!enumSuccess) {
			threedot.gameObject.SetActive(false);
			btn_view_all.gameObject.SetActive(false);
			label_message.gameObject.SetActive(true);
			label_message.text       = "ランキングデータの\n受信に失敗しました";
		}else{
			// enumTime now marks the start of a build time slice.
			enumTime = Time.time;
			
			List<Ranking.RankingData> rankingList = Ranking.Instance.GetRanking();
			
			if(rankingList.Count == 0){
				threedot.gameObject.SetActive(false);
				btn_view_all.gameObject.SetActive(false);
				label_message.gameObject.SetActive(true);
				label_message.text       = "ランキングデータは集計中\nもしくは存在していません";
			}else{
				float lastOffset = 0;

				// The server may return fewer rows than requested.
				int realShowCount = Mathf.Min(showCount, rankingList.Count);

				for(int i = 0; i < realShowCount; i++){
					RankingObject obj    = (RankingObject)rankingView.CreateDataObject(this.gameObject, rankingList[i]);
					// Holds the y of the last created row, used later to centre threedot.
					lastOffset = obj.transform.localPosition.y;
			
					// Becomes true if any displayed row belongs to the player.
					showSelf |= rankingList[i].userId == UserStatus.Instance.id_user;

					// Once 0.5 seconds of building has passed, yields a frame and starts a new
					// slice, spreading long lists of up to 100 rows over several frames.
					if(Time.time - enumTime >= 0.5f){
						enumTime = Time.time;
						yield return null;
					}
				}
			
				float addOffset = 0;

				if(!showSelf && Ranking.Instance.selfRankData.rank > 0){
					// addOffset is threedot's height plus DIST_OBJECT; e.g. a height of 40 with
					// DIST_OBJECT 10 moves the own-rank row 50 below where CreateDataObject put
					// it.
					float       thisSize = NGUIMath.CalculateRelativeWidgetBounds(threedot, true).extents.y*2;
					addOffset = thisSize + rankingView.DIST_OBJECT;
			
					RankingObject obj    = (RankingObject)rankingView.CreateDataObject(this.gameObject, Ranking.Instance.selfRankData);
					obj.GetComponent<NGUIDragScrollView>().scrollView = rankingView.GetComponent<NGUIScrollView>();
					obj.transform.localPosition = Utility.setVectorY(obj.transform.localPosition, obj.transform.localPosition.y - addOffset);
			
					// Centres threedot halfway between the last listed row and the own-rank row.
					threedot.transform.localPosition = Utility.setVectorY(obj.transform.localPosition, (obj.transform.localPosition.y + lastOffset)/2);
					threedot.gameObject.SetActive(true);
				}else{
					threedot.gameObject.SetActive(false);
				}
			
				btn_view_all.gameObject.SetActive(!showMore);
				// Places the view-all button at -nextPosition, pushed down by addOffset when an
				// own-rank row was added; it is hidden once showMore is set.
				btn_view_all.transform.localPosition = Utility.setVectorY(btn_view_all.transform.localPosition, -rankingView.nextPosition - addOffset);
				label_message.gameObject.SetActive(false);
			}
		}

		// Runs on every path, including a failed request and an empty list.
		rankingView.UpdateScrollbars();

		Loading.Instance.Show(false);
	}

	private void OnTapRankingObject (RankingObject mRankingObject) {
		// The dialog opens at once only when both the record list and the param list of the cached
		// data are non-empty.
		Ranking.RankingData rankingData = Ranking.Instance.GetRankingData(mRankingObject.id);
		
		if(rankingData.recordList.Count > 0 && rankingData.paramList.Count > 0){
			OpenRankingDetail(mRankingObject.id);	
		}else{
			Loading.Instance.Show(true, true);
			// Otherwise fetches that user's record first; the loading overlay is hidden in both
			// outcomes, and the dialog opens only on success.
			HttpConnecter.ConnectGetRecordOtehr(
				mRankingObject.id,
				delegate (int r) {
					OpenRankingDetail(mRankingObject.id);
					Loading.Instance.Show(false);
				},
				delegate (int r, string c) {
					Loading.Instance.Show(false);
					return;
				}
			);
		}
	}

	private void OpenRankingDetail (int targetUserId) {
		dialog_ranking_detail.SetInfo(targetUserId);
		dialog_ranking_detail.OpenDialog();
	}
}
