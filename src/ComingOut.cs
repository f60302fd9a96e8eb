/*
 * A tappable entry that shows a character's texture and name. Set fills it in and stores the
 * object to notify. A tap sends this component to that object as OnTapComingOutSelect, and Clear
 * zeroes the id and hides the entry. Set has to run before any tap, because OnTapSelect reads the
 * stored target.
 */
using UnityEngine;

public class ComingOut : MonoBehaviour
{
    //タップ時のコメンフキ
    [SerializeField] private UITexture icon;
    [SerializeField] private UILabel text;

    public int coCharaId;
    private GameObject messageTarget;

    //-------------------------

    void Awake()
    {
        // OnTapSelect is the second action and the first is empty; MyInputDetector decides what
        // each slot responds to.
        this.GetComponent<MyInputDetector>().EntryTapAction(() => { }, this.OnTapSelect);
    }

    void OnTapSelect()
    {
        //ターゲットオブジェクトへ伝えに行く
        this.messageTarget.SendMessage("OnTapComingOutSelect", this, SendMessageOptions.DontRequireReceiver);
    }

    public void Set(GameObject messageTarget, int coCharaId)
    {
        this.messageTarget = messageTarget;
        this.coCharaId = coCharaId;

        this.text.text = string.Empty;

        // An id of zero or less leaves the label blank and keeps whatever texture the icon already
        // had.
        if (coCharaId > 0)
        {
            this.icon.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(coCharaId);
            this.text.text = MasterCharacter.Instance.GetData(coCharaId).charaName;

            // 流動性画像表示
            var px = 1.0f;
            // py is width over height, so a 256x512 texture gives py 0.5 and uvRect (0, 0.5, 1,
            // 0.5), which shows the upper half at full width; a square texture shows whole.
            var py = (float) icon.mainTexture.width / icon.mainTexture.height;
            icon.uvRect = new Rect(0.0f, 1.0f - py, px, py);
        }
    }

    public void Clear()
    {
        this.coCharaId = 0;
        this.gameObject.SetActive(false);
    }
}
