/*
 * Fills a friend record row from Friend.Instance data: the icon through IconManager, the view
 * name, win and loss counts, and three point totals.
 */
using UnityEngine;

public class RecordFriendObject : MonoBehaviour {

	[SerializeField]
	private UITexture userIcon;
	[SerializeField]
	private UILabel userName;
	[SerializeField]
	private UILabel totalWinCount;
	[SerializeField]
	private UILabel worldPoint;
	[SerializeField]
	private UILabel keywordPoint;
	[SerializeField]
	private UILabel friendPoint;

	private GameObject messageTarget;

	private void Awake(){
	}

	public void Set(GameObject messageTarget,int userId)
	{
		this.messageTarget = messageTarget;

		//アイコンセット
		SingletonMonoBehaviour<IconManager>.Instance.GetIcon (userId, Friend.Instance.GetFriend (userId).friendStatus, this.userIcon, false);

		Friend.FriendData data = Friend.Instance.GetFriend (userId);
		this.userName.text = data.viewName;
		// Shows wins then losses with the 勝 and 敗 suffixes, so 5 and 3 give 5勝3敗. Points get a pt
		// suffix, for example 120pt.
		this.totalWinCount.text = data.totalWinCount + "勝" + data.totalLoseCount + "敗";
		this.worldPoint.text = data.scoreWorld + "pt";
		this.keywordPoint.text = data.scoreKeyword + "pt";
		this.friendPoint.text = data.scoreFriend + "pt";
	}

}
