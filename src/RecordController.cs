/*
 * Builds the record screen: the player's own record summary and a list of friends' records, with
 * btn_change switching between the two. LateExecStart first refetches the player's record when
 * TemporaryData.flagConnectRecord is set, and returns to the title if that fails. It then fetches
 * the friend list, creates the record views through JrUtility.createRecordViews, and lays out one
 * RecordFriendObject per eligible friend. The summary labels read win and loss totals and three
 * score entries from Record. Only after all of this does it hide the loading overlay, show the
 * RECORD view and clear waitFade.
 */
using System.Collections;
using System.Collections.Generic;
using Zensatra.Ad;
using UnityEngine;

public class RecordController : SceneBehaviour {
	private enum STATE {
		RECORD,
		FRIENDRECORD
	}

	[SerializeField] private MyInputDetector btn_back;
	[SerializeField] private MyInputDetector btn_change;

	[SerializeField] private Transform      rootRecord;
	[SerializeField] private NGUIScrollView scrollViewRecord;
	[SerializeField] private Transform      tailRecord;
	[SerializeField] private RecordObject   prefab_recordObject;
	[SerializeField] private Transform      rootRecordTotalList;
	[SerializeField] private Transform      rootRecordWorldList;
	[SerializeField] private Transform      rootRecordKeywordList;
	[SerializeField] private Transform      rootRecordFriendList;

	[SerializeField] private Transform              rootFriendRecord;
	[SerializeField] private NGUIScrollView         scrollViewFriendRecord;
	[SerializeField] private Transform              tailFriendRecord;
	[SerializeField] private RecordFriendObject     prefab_friendRecordObject;
	[SerializeField] private Transform              rootFriendRecordList;

	[SerializeField] private UITexture ownUserIcon;
	[SerializeField] private UILabel   ownUserName;
	[SerializeField] private UILabel   ownRecordCount;
	[SerializeField] private UILabel   ownRecordPointWorld;
	[SerializeField] private UILabel   ownRecordPointKeyword;
	[SerializeField] private UILabel   ownRecordPointFriend;

	/// <summary>
	/// Tracks which root is visible; btn_change flips both roots and sets the button text to the
	/// name of the other view.
	/// </summary>
	private STATE currentState;

	protected override IEnumerator LateExecStart () {
		Loading.Instance.Show(true, true);

		//リザルトからの場合は戦績情報が取得されてないので取得し直す
		btn_back.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
			},
			()=>{
				// Hides the ad before leaving for the title.
				AdManager.GetInstance("zensatra").SetVisible(false);
				SceneController.instance.NextScene(SceneController.SCENE.TITLE);
			}
		);
		btn_change.EntryTapAction(
			()=>{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			()=>{
				if (currentState == STATE.RECORD) {
					currentState = STATE.FRIENDRECORD;

					rootRecord.gameObject.SetActive(false);
					rootFriendRecord.gameObject.SetActive(true);
					// Scroll bars are refreshed for the view that has just been shown.
					scrollViewFriendRecord.UpdateScrollbars();
					btn_change.GetComponent<NGUIButton>().SetText(GraphicTextMap.ID.BUTTON_RECORD);
				} else {
					currentState = STATE.RECORD;

					rootRecord.gameObject.SetActive(true);
					rootFriendRecord.gameObject.SetActive(false);
					scrollViewRecord.UpdateScrollbars();
					btn_change.GetComponent<NGUIButton>().SetText(GraphicTextMap.ID.BUTTON_RECORD_FRIEND);
				}
			}
		);
		if(TemporaryData.Instance.flagConnectRecord){
			// enumSuccess starts true, and only the failure callback clears it.
			enumWait    = true;
			enumSuccess = true;
			HttpConnecter.ConnectGetRecord(
				(int r)=>{enumWait = false;},
				(int r, string c)=>{enumWait = false; enumSuccess = false;}
			);
			while(enumWait){
				yield return null;
			}
			if(!enumSuccess){
				Loading.Instance.Show(false);
				SceneController.instance.NextScene(SceneController.SCENE.TITLE);
				yield break;
			}
			// The flag is cleared only after a successful fetch, so a failed fetch is attempted
			// again on the next visit.
			TemporaryData.Instance.flagConnectRecord = false;
		}
		
		enumWait    = true;
		enumSuccess = true;
		// The outcome of this request does not stop the scene; after the wait, the list is built
		// from whatever Friend currently holds.
		HttpConnecter.ConnectFriendList(
			1, 
			(int r)=>{enumWait = false;},
			(int r, string c)=>{enumWait = false; enumSuccess = false;}
		);
		while(enumWait){
			yield return null;
		}

		JrUtility.createRecordViews(UserStatus.Instance.id_user,
			prefab_recordObject,
			rootRecordTotalList,
			rootRecordWorldList,
			rootRecordKeywordList,
			rootRecordFriendList,
			tailRecord
		);

		yield return null;

		Dictionary<int, Friend.FriendData>.KeyCollection friendIdList = Friend.Instance.GetFriendUserIdList();
		int createCount = 0;
		foreach (int friendUserId in friendIdList) {
			// Only friends with REACH status are listed, and friends whose block status is
			// BLOCKING or EACH are skipped.
			if(Friend.Instance.GetFriendStatus(friendUserId) != GameConst.FRIEND_STATUS.REACH){ continue;}
	
			if (Friend.Instance.GetBlockStatus(friendUserId) == GameConst.BLOCK_STATUS.BLOCKING ||
				Friend.Instance.GetBlockStatus(friendUserId) == GameConst.BLOCK_STATUS.EACH) { continue; }
	
			RecordFriendObject obj = createFriendRecordObject(rootFriendRecordList);
		
			// Rows are stacked downward by their own height plus 10; e.g. rows 170 tall sit at 0,
			// -180 and -360.
			obj.transform.localPosition = Vector3.down*createCount*(NGUIMath.CalculateRelativeWidgetBounds(obj.transform, true).size.y + 10);
			obj.Set(this.gameObject, friendUserId);
			createCount++;
		}
		// The tail uses a fixed 180 per created row, so three friends put it at -540.
		tailFriendRecord.transform.localPosition = Utility.setVectorY(tailFriendRecord.transform.localPosition, createCount*-180);
		scrollViewFriendRecord.UpdateScrollbars();
		
		SingletonMonoBehaviour<IconManager>.Instance.GetIconSelf(ownUserIcon);
		ownUserName.text        = UserStatus.Instance.name_user;
		Record.RecordData totalRecord  = Record.Instance.GetRecordAllTotal();
		int winTotal = Record.Instance.GetRecordValue(totalRecord, Record.VALUE.NUM_WIN);
		int loseTotal = Record.Instance.GetRecordValue(totalRecord, Record.VALUE.NUM_LOSE);
		ownRecordCount.text     = winTotal + "勝" + loseTotal + "敗";
		// Score entries are looked up by id: 1 for the world label, 12 for the keyword label and
		// 11 for the friend label.
		ownRecordPointWorld.text     = Record.Instance.GetScoreData(1).score + "pt";
		ownRecordPointKeyword.text   = Record.Instance.GetScoreData(12).score + "pt";
		ownRecordPointFriend.text    = Record.Instance.GetScoreData(11).score + "pt";

		rootRecord.gameObject.SetActive(true);
		rootFriendRecord.gameObject.SetActive(false);
		scrollViewRecord.UpdateScrollbars();

		currentState = STATE.RECORD;

		Loading.Instance.Show(false);

		SoundManager.PlayBGM(bgm, 0);

		waitFade = false;

		StartCoroutine(ExecUpdate());
		yield break;
	}

	private IEnumerator ExecUpdate () {
		while (true) {
			yield return null;
		}
	}

	private RecordFriendObject createFriendRecordObject(Transform parent)
	{
		RecordFriendObject newObject = Instantiate(prefab_friendRecordObject, parent);
		// The prefab's layer is copied onto the new instance, and its scale is reset to one after
		// parenting.
		newObject.gameObject.layer = prefab_friendRecordObject.gameObject.layer;

		newObject.transform.localScale = Vector3.one;
		return newObject;
	}
}
