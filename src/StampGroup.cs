/*
 * Displays one stamp group as a tappable pair of on and off icons and reports taps to another
 * object. Set must run before any tap, since the tap handler sends "OnTapGroupSelect" with this
 * component to the target that Set stores; Clear resets the id and hides the object.
 */
using UnityEngine;

public class StampGroup : MonoBehaviour 
{
	[SerializeField] UITexture iconOn;
	[SerializeField] UITexture iconOff;
	public int groupId { get; private set; }

	GameObject messageTarget;
	// Use this for initialization
	void Awake() 
	{
		GetComponent<MyInputDetector>().EntryTapAction(() => { }, OnTapSelect);
	}

	void OnTapSelect()
	{
		messageTarget.SendMessage("OnTapGroupSelect", this, SendMessageOptions.DontRequireReceiver);
	}

	public void Set(GameObject messageTarget, int stampGroupId)
	{
		this.messageTarget = messageTarget;

		groupId = stampGroupId;

		var groupData = MasterStamp.Instance.GetGroupData(groupId);

		iconOn.mainTexture = JrAssetBundleManager.Instance.GetTexture("img_stampgroup", groupData.texNameOn);
		iconOn.MakePixelPerfect();
		// Each icon is first sized to its texture's pixels, then shrunk to 90 percent.
		iconOn.transform.localScale = Vector3.one * 0.9f;

		iconOff.mainTexture = JrAssetBundleManager.Instance.GetTexture("img_stampgroup", groupData.texNameOff);
		iconOff.MakePixelPerfect();
		iconOff.transform.localScale = Vector3.one * 0.9f;
	}

	public void Clear()
	{
		groupId = 0;
		gameObject.SetActive(false);
	}
		
}
