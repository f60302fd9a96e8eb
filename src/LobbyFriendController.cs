/*
 * Drives the lobby screen where the host picks friends for a room. Initialize wires four buttons,
 * sets SLEEP and starts an endless per-frame coroutine that updates the scroll list only while
 * ACTIVE. LoadList builds one selected entry per eligible friend, once. The select-all,
 * release-all and per-entry taps then keep selectFriendCount and the "selected/enabled" label in
 * step. The next button needs at least three selected before it asks the owner to create a room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyFriendController : BaseMonoBehaviour
{
	private LobbyFriendController.STATE currentState;
	[SerializeField]
	private LobbyController owner;
	[SerializeField]
	private Transform root;
	[SerializeField]
	private MyInputDetector btn_friend_back;
	[SerializeField]
	private MyInputDetector btn_friend_next;
	[SerializeField]
	private MyInputDetector btn_friend_allSelect;
	[SerializeField]
	private MyInputDetector btn_friend_allRelease;
	[SerializeField]
	private UILabel selectCount;
	[SerializeField]
	private ScrollView listView;
	private bool loadedList;
	private Dictionary<int, LobbyFriendObject> objectList = new Dictionary<int, LobbyFriendObject>();
	public int selectFriendCount { get; private set; }

	/// <summary>
	/// Count of friends that passed LoadList's eligibility filter; it stays 0 until LoadList has
	/// run.
	/// </summary>
	public int enableFriendCount { get; private set; }

	public void Initialize(LobbyController owner)
	{
		this.owner = owner;
		btn_friend_back.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN), false);
		}, delegate
		{
			owner.ChangeState(LobbyController.STATE.ROOMLIST);
		});
		btn_friend_next.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN), false);
		}, delegate
		{
			// With fewer than three selected a dialog is shown instead; for example 2 stops here
			// and 3 goes on to CreateOwnerRoom.
			if (selectFriendCount < 3)
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("最低3人のフレンドを選択してください", null);
			}
			else
			{
				owner.CreateOwnerRoom(true, true);
			}
		});
		btn_friend_allSelect.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			Dictionary<int, Friend.FriendData>.KeyCollection friendUserIdList = Friend.Instance.GetFriendUserIdList();
			using (Dictionary<int, Friend.FriendData>.KeyCollection.Enumerator enumerator = friendUserIdList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int current = enumerator.Current;
					// Same filter as LoadList: skip the BLOCKING and EACH block states and keep
					// only REACH friends, so each friend touched here is one counted in
					// enableFriendCount.
					if (Friend.Instance.GetBlockStatus(current) != GameConst.BLOCK_STATUS.BLOCKING)
					{
						if (Friend.Instance.GetBlockStatus(current) != GameConst.BLOCK_STATUS.EACH)
						{
							if (Friend.Instance.GetFriendStatus(current) == GameConst.FRIEND_STATUS.REACH)
							{
								Friend.Instance.GetFriend(current).UpdateGameSelect(true);
								// Every eligible friend ends up selected, so the count is set to
								// the total rather than incremented; with no eligible friends
								// nothing runs and the label keeps its old text.
								this.selectFriendCount = this.enableFriendCount;
								this.selectCount.text = this.selectFriendCount + "/" + this.enableFriendCount;
							}
						}
					}
				}
			}
		});
		btn_friend_allRelease.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			Dictionary<int, Friend.FriendData>.KeyCollection friendUserIdList = Friend.Instance.GetFriendUserIdList();
			foreach (int current in friendUserIdList)
			{
				if (Friend.Instance.GetBlockStatus(current) != GameConst.BLOCK_STATUS.BLOCKING)
				{
					if (Friend.Instance.GetBlockStatus(current) != GameConst.BLOCK_STATUS.EACH)
					{
						if (Friend.Instance.GetFriendStatus(current) == GameConst.FRIEND_STATUS.REACH)
						{
							Friend.Instance.GetFriend(current).UpdateGameSelect(false);
							// All eligible friends are released, so the label ends as
							// 0/enableFriendCount.
							this.selectFriendCount = 0;
							this.selectCount.text = this.selectFriendCount + "/" + this.enableFriendCount;
						}
					}
				}
			}
		});
		this.currentState = LobbyFriendController.STATE.SLEEP;
		this.listView.Initialize();
		// The coroutine never ends, so it runs for the lifetime of this behaviour; SetActive only
		// decides whether it does work.
		base.StartCoroutine(this.ExecUpdate());
	}

	private IEnumerator ExecUpdate()
	{
		for (;;)
		{
			if (this.currentState == LobbyFriendController.STATE.ACTIVE)
			{
				this.listView.FrameUpdate();
			}
			yield return null;
		}
	}

	public IEnumerator LoadList()
	{
		// The list is built once; later calls return at once and keep the existing entries and
		// counts.
		if (this.loadedList)
		{
			yield break;
		}
		this.loadedList = true;
		this.enableFriendCount = 0;
		this.selectFriendCount = 0;
		float enumTime = Time.time;
		Dictionary<int, Friend.FriendData>.KeyCollection list = Friend.Instance.GetFriendUserIdList();
		foreach (int userId in list)
		{
			if (Friend.Instance.GetBlockStatus(userId) != GameConst.BLOCK_STATUS.BLOCKING)
			{
				if (Friend.Instance.GetBlockStatus(userId) != GameConst.BLOCK_STATUS.EACH)
				{
					if (Friend.Instance.GetFriendStatus(userId) == GameConst.FRIEND_STATUS.REACH)
					{
						Friend.Instance.GetFriend(userId).UpdateGameSelect(true);
						ScrollUnitObject scrollUnitObject = this.listView.CreateDataObject(base.gameObject, Friend.Instance.GetFriend(userId));
						scrollUnitObject.GetComponent<NGUIDragScrollView>().scrollView = this.listView.GetComponent<NGUIScrollView>();
						// Yields a frame whenever half a second has passed since the last yield,
						// spreading a long list over several frames; for example, at 0.6 seconds
						// the loop pauses one frame and restarts the timer.
						if (Time.time - enumTime >= 0.5f)
						{
							enumTime = Time.time;
							yield return null;
						}
						this.enableFriendCount++;
						this.selectFriendCount++;
					}
				}
			}
		}
		// The label is written only after the whole loop, not between yielded frames.
		this.selectCount.text = this.selectFriendCount + "/" + this.enableFriendCount;
		yield break;
	}

	public void SetActive(LobbyFriendController.STATE nextState)
	{
		this.root.gameObject.SetActive(nextState == LobbyFriendController.STATE.ACTIVE);
		this.listView.SetActive(nextState == LobbyFriendController.STATE.ACTIVE);
		this.currentState = nextState;
	}

	public void OnTapFriendSelect(LobbyFriendObject friendObject)
	{
		// The count follows the state before the tap: a selected entry is being released, so it
		// drops by one, otherwise it rises; the friend data is then set to the opposite state.
		if (friendObject.isSelected)
		{
			this.selectFriendCount--;
		}
		else
		{
			this.selectFriendCount++;
		}
		Friend.Instance.GetFriend(friendObject.userId).UpdateGameSelect(!friendObject.isSelected);
		this.selectCount.text = this.selectFriendCount + "/" + this.enableFriendCount;
	}

	public enum STATE
	{
		ACTIVE,
		SLEEP
	}
}
