/*
 * Holds one character's selection state for a scrolling pick list: whether it is owned, how many
 * players use it, the per-character cap and whether it may be picked. Each change is pushed to the
 * linked CharaObject row when one is attached through SetObject. SetMax and UpdateEnableUse also
 * pull usePlayer back into range as they go.
 */
using UnityEngine;

public class CharaData : ScrollUnitData
{
	bool _own;

	public CharaData() {}
	public CharaData(int charaId, bool own)
	{
		this.charaId = charaId;
		this._own = own;
		// Character id 1 gets a cap of 99, and every other id gets a cap of 1.
		if (charaId == 1) {
			maxPlayer = 99;
		} else {
			maxPlayer = 1;
		}
		this.enableUse = true;
	}
	public int charaId { get; private set;}
	public int usePlayer { get; private set;}
	public int maxPlayer { get; private set;}
	public bool own {
		get {
			// This returns true while the FREEROLE event runs for the current game mode, even when
			// _own is false.
			return (
				_own
			// フリーロールイベント中はすべてのキャラクター使用可能 
			|| MasterEvent.Instance.InEvent(MasterEvent.EVENT.FREEROLE, TemporaryData.Instance.currentGameMode)
			)
			;
		}
	}
	/** 選択可能ですか　*/
	public bool enableUse { get; private set;}

	public override int getId()
	{
		return charaId;
	}

	public override void SetObject(GameObject messageTarget ,ScrollUnitObject unitObject) 
	{
		this.unitObject = unitObject;

		unitObject.Set (messageTarget, this);

		unitObject.ActiveObject (true);
		unitObject.transform.localPosition = new Vector3 (0f, -1f, 0f) * yposition;
	}

	/** キャラクター使用可能人数を変更 */
	public void SetMax(int maxPlayer)
	{
		this.maxPlayer = maxPlayer;
		if (unitObject != null) {
			((CharaObject)unitObject).UpdateMaxPlayer (maxPlayer);
		}

		// Lowers usePlayer to the new cap: for example, 3 users with the cap set to 2 leaves 2,
		// and the row is told the new count.
		if (usePlayer > maxPlayer) {
			usePlayer = maxPlayer;
			if (unitObject != null) {
				((CharaObject)unitObject).UpdateUsePlayer (usePlayer);
			}
		}
	}

	/** キャラクターを使う人数を追加 */
	public void Add(int addPlayerCount)
	{
		usePlayer += addPlayerCount;
	}

	/** キャラクターを使う人数を減らす */
	public void Sub(int subPlayerCount)
	{
		usePlayer -= subPlayerCount;
	}

	/** 選択可能かをアプデ */
	public void UpdateEnableUse(bool enable)
	{
		enableUse = enable;


		// Disabling clears the count, and the row then shows a cap of 0 while maxPlayer itself
		// keeps its value.
		if (usePlayer > 0 && !enable)
		{
			usePlayer = 0;
		}


		if (unitObject != null) {
			((CharaObject)unitObject).UpdateMaxPlayer (enable ? maxPlayer : 0);
			((CharaObject)unitObject).UpdateUsePlayer (usePlayer);
			((CharaObject)unitObject).UpdateEnable (enable);
		}
	}

	/** キャラクター所持状態 */
	public void Purchase()
	{
		this.enableUse = true;
		this._own = true;

		if (unitObject != null)
		{
			((CharaObject)unitObject).Purchase ();
		}
	}

	public void ForceInterLock (int targetCount)
	{
		ForceUpdateUseCount (targetCount);
	}

	public void ForceUpdateUseCount (int forcePlayerCount)
	{
		usePlayer = forcePlayerCount;

		if (unitObject != null) {
			((CharaObject)unitObject).UpdateUsePlayer (forcePlayerCount);
		}
	}
}
