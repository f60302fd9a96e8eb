/*
 * A tappable entry for a bubble id. Set looks up the bubble's master data to load its texture and
 * text. A tap sends this component to the stored target as OnTapFukidashiSelect, and Clear zeroes
 * the id and hides the object.
 */
using UnityEngine;

public class FukidashiSelect : MonoBehaviour
{
    //タップ時のコメンフキ
    [SerializeField] private UITexture icon;
    [SerializeField] private UILabel text;

    public int fukidashiId;
    private GameObject messageTarget;

    //-------------------------

    void Awake()
    {
        this.GetComponent<MyInputDetector>().EntryTapAction(() => { }, this.OnTapSelect);
    }

    void OnTapSelect()
    {
        //ターゲットオブジェクトへ伝えに行く
        this.messageTarget.SendMessage("OnTapFukidashiSelect", this, SendMessageOptions.DontRequireReceiver);
    }

    public void Set(GameObject messageTarget, int fukidashiId)
    {
        this.messageTarget = messageTarget;
        this.fukidashiId = fukidashiId;

        this.text.text = string.Empty;

        // An id of zero or less leaves the label blank and the icon unchanged; a positive id takes
        // both texture name and text from the same master record.
        if (fukidashiId > 0)
        {
            var fukidashiData = MasterFukidashi.Instance.GetData(fukidashiId);
            this.icon.mainTexture = JrAssetBundleManager.Instance.GetFukidashiTexture(fukidashiData.texName);
            this.text.text = fukidashiData.text;
        }
    }

    /// <summary>
    /// Only the id and visibility are reset; the texture, label and target stay until the next Set.
    /// </summary>
    public void Clear()
    {
        this.fukidashiId = 0;
        this.gameObject.SetActive(false);
    }
}
