/*
 * Fills one buddy row in the room prolog dialog from a BuddyData: the player's icon, the user
 * name, and the chosen character's role text.
 */
using UnityEngine;

public class DialogRoomPrologCharacterBuddy : MonoBehaviour {
	[SerializeField]
	private UITexture	icon;
	[SerializeField]
	private UILabel		showName;
	[SerializeField]
	private RoomMemberCharaInfos	role;

	public class BuddyData {
		// ユーザID
		public int playerId;
		// ユーザ名
		public string userName;
		// 選択キャラ
		public int charaId;

		public BuddyData(int playerId, string userName, int charaId) {
			this.playerId = playerId;
			this.userName = userName;
			this.charaId = charaId;
		}
	}

	public void setData(BuddyData data) {
		icon.mainTexture = UserLocalUser.Instance.GetIcon(data.playerId);
		showName.text = data.userName;
		role.Set(GameConst.SPNAME_CHARATEXT[data.charaId]);
		// SetColor receives true only when the character's master groupId is 2.
		role.SetColor(MasterCharacter.Instance.GetData(data.charaId).groupId==2);
	}
}
