/*
 * Displays one selectable stamp tile and reports taps on it. Set stores the target object, group
 * and id, then picks a child view by group: a character texture for group 2, a player icon for
 * groups 3 and 4, or an asynchronously loaded master-stamp texture otherwise. A tap sends
 * OnTapStampSelect with this component to the stored target. Clear zeroes the id and group so that
 * late texture loads are ignored.
 */
using System;
using UnityEngine;

public class Stamp : MonoBehaviour
{
    [SerializeField] private Transform face          = null;
    [SerializeField] private UITexture icon_face     = null;
    [SerializeField] private UISprite icon_frame     = null;
    [SerializeField] private Transform chara         = null;
    [SerializeField] private UITexture icon_chara    = null;
    [SerializeField] private Transform other         = null;
    [SerializeField] private UITexture icon_other    = null;
    [SerializeField] private UILabel text            = null;
    private GameObject messageTarget                 = null;
    /// <summary>
    /// Both properties are 0 after Clear, and the async texture callback in Set compares against
    /// them.
    /// </summary>
    public int stampId                               { get; private set; }
    public int stampGroup                            { get; private set; }
    private static Action sharedAction               = null;


    private void Awake()
    {
        // Registered once in Awake, so a tap reads messageTarget at tap time and follows whatever
        // Set last stored.
        GetComponent<MyInputDetector>().EntryTapAction(() => { }, OnTapSelect);
    }


    private void OnTapSelect()
    {
        // Set must run before any tap, since messageTarget starts null. DontRequireReceiver means
        // a target without the handler is not an error.
        messageTarget.SendMessage("OnTapStampSelect", this, SendMessageOptions.DontRequireReceiver);
    }


    public void Set(GameObject messageTarget, int groupId, int stampId, string showText)
    {
        this.messageTarget  = messageTarget;
        this.stampGroup     = groupId;
        this.stampId        = stampId;
        bool showStamp      = true;
        // A non-positive stampId skips all view setup, leaving the children as they were and
        // showing showText as given.
        if (stampId > 0)
        {
            face.gameObject.SetActive((stampGroup == 3 || stampGroup == 4));
            chara.gameObject.SetActive((stampGroup == 2));
            other.gameObject.SetActive((stampGroup != 3 && stampGroup == 4 && stampGroup == 2));
            if (stampGroup == 2)
            {
                icon_chara.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(stampId);
                showText = MasterCharacter.Instance.GetData(stampId).charaName;
                float targetWidth = 1.0f;
                // Width over height gives the visible fraction, taken from the top. A 256×512
                // texture gives 0.5, so the rect covers the top half at full width; a square
                // texture shows all of it.
                float orgTexHarfRate = (float)icon_chara.mainTexture.width / (float)icon_chara.mainTexture.height;
                icon_chara.uvRect = new Rect(0.0f, 1.0f - orgTexHarfRate, targetWidth, orgTexHarfRate);
            }
            else if (stampGroup == 3)
            {
                JrUtility.SetRectPlayerIcon(false, 0, stampId, icon_face, icon_frame, 72);
                showText = MasterPlayer.Instance.GetData(stampId).playerName;
            }
            else if (stampGroup == 4)
            {
                // Group 4 keeps the caller's showText, unlike groups 2 and 3, which replace it
                // with a name.
                JrUtility.SetRectPlayerIcon(false, stampId, 1001, icon_face, icon_frame, 72);
            }
            else
            {
                MasterStamp.MasterStampData masterData = MasterStamp.Instance.GetData(stampId);
                string texName = masterData.texName;
                if (string.IsNullOrEmpty(texName))
                {
                    // Without a texture name the collider is turned off below, so the tile shows
                    // only its text and cannot be tapped.
                    showStamp = false;
                }
                else
                {
                    // The other view stays hidden until the load callback supplies a texture.
                    other.gameObject.SetActive(false);
                    JrAssetBundleManager.Instance.GetStampTextureAsync(stampGroup, texName, stampId, this.gameObject, delegate (int id, Texture tex)
                    {
                        // This compares against the current stampId and group, so a load started
                        // for an earlier stamp is dropped.
                        if (this.stampId == id && this.stampGroup == groupId)
                        {
                            icon_other.mainTexture = tex;
                            other.gameObject.SetActive(true);
                        }
                    });
                }
                showText = masterData.text;
            }
        }
        text.text = showText;
        GetComponent<BoxCollider2D>().enabled = showStamp;
    }


    public void Clear()
    {
        // A load only starts for a positive id, so zeroing the id makes any pending texture
        // callback fail its id check.
        this.stampId    = 0;
        this.stampGroup = 0;
        gameObject.SetActive(false);
    }
}
