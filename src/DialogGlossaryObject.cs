/*
 * Shows a glossary entry name and reports its id on tap. SetInfo picks the label text, fits it
 * within 130 units of width, and stores a wrapped id for the tap callback.
 */
using UnityEngine;

public class DialogGlossaryObject : MonoBehaviour {
	[SerializeField]
	private UILabel nameText;

  public System.Action<int> OnTapAction;

  	public int nameId { get; private set; }

	void Start () {
		if (GetComponent<MyInputDetector> ()) {
			GetComponent<MyInputDetector> ().EntryTapAction (() => {
				JrUtility.PlaySe(SoundStore.LIST.SE_DECISION);
			}, () => {
				if (OnTapAction != null) OnTapAction(nameId);
			});
		}
	}

	public void SetInfo(int nameId) {
		// Ids above maxId*2 show a next label and ids above maxId show a previous label; other ids
		// show the master entry's name.
		if (nameId > MasterExplain.Instance.maxId*2) nameText.text = "[DEV]次へ";
		else if (nameId > MasterExplain.Instance.maxId) nameText.text = "[DEV]前へ";
		else nameText.text = MasterExplain.Instance.GetData(nameId).name;
		var scale = 1f;
		// Only the x axis is scaled: a printed width of 260 gives a scale of 0.5, and a width of
		// 130 or less keeps 1.
		if (nameText.printedSize.x > 130f) scale = 130f / nameText.printedSize.x;
		nameText.transform.localScale = new Vector3(scale, 1f, 1f);
		// The stored id wraps modulo CountData, and a remainder of 0 maps to maxId.
		this.nameId = nameId % MasterExplain.Instance.CountData();
		if (this.nameId == 0) this.nameId = MasterExplain.Instance.maxId;
    }
}
