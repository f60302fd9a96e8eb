/*
 * Shows one glossary entry as a dialog: its name, its description and a grid of buttons for
 * related entries, each of which passes its tap on through onTapRelateGlossaryAction. SetRoomInfo
 * can be called again and again. Buttons left from the previous call are hidden and pooled, then
 * reused or cloned from the btn_glossary template as the new related list needs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DialogRoomGlossary : DialogBase{
	[SerializeField] private UILabel label_name = null;
	[SerializeField] private UILabel label_desc = null;
    [SerializeField] private DialogGlossaryObject btn_glossary = null;
    public System.Action<int> onTapRelateGlossaryAction;

    [SerializeField] private MyInputDetector btn_back = null;
    public System.Action onTapBackAction;

    /// <summary>
    /// Clones of btn_glossary that are hidden and waiting for reuse; the template itself never
    /// enters either list, so it stays in place as the first button.
    /// </summary>
    private List<DialogGlossaryObject> poolObjects = new List<DialogGlossaryObject>();
    private List<DialogGlossaryObject> viewObjects = new List<DialogGlossaryObject>();

    protected override void OverStart()
    {
        btn_back.EntryTapAction(() => {
            this.PlaySe(SoundStore.LIST.SE_CANCEL);
        }, () => {
            if (onTapBackAction != null) onTapBackAction();
        });
    }

    public void SetRoomInfo(int nameId)
    {
        MasterExplain.MasterExplainData data = MasterExplain.Instance.GetData(nameId);

        label_name.text = data.name;
        label_desc.text = MasterExplain.Instance.GetDesc(data.descId).text;

        // Recycle the previous entry's clones before laying out the new one, so repeated calls do
        // not keep creating objects.
        foreach (DialogGlossaryObject relateObj in viewObjects)
        {
            relateObj.gameObject.SetActive(false);
            poolObjects.Add(relateObj);
        }

        viewObjects.Clear();

        


        List<int> list = new List<int>(data.relateList);
        btn_glossary.gameObject.SetActive(list.Count > 0);
        int listCount = 0;

		// Only in debug app builds: append nameId - 1 + CountData when nameId > 1, and nameId + 1
		// + 2 * CountData when nameId < maxId.
		if (Debug.isDebugBuild && BuildConst.APP_DEBUG) {
			if ( nameId > 1) {
				list.Add (nameId - 1 + MasterExplain.Instance.CountData ());
			}
			if (nameId < MasterExplain.Instance.maxId) {
				list.Add (nameId + 1 + MasterExplain.Instance.CountData () * 2);
			}
		}

        foreach (int id in list)
        {
            DialogGlossaryObject relateObjct = null;
            if ( listCount == 0)
            {
                relateObjct = this.btn_glossary;
            }
            else
            {
                if ( poolObjects.Count > 0)
                {
                    relateObjct = poolObjects[0];
                    poolObjects.RemoveAt(0);
                }
                else
                {
                    relateObjct = GameObject.Instantiate<DialogGlossaryObject>(this.btn_glossary, this.btn_glossary.transform.parent);
                    relateObjct.transform.localScale = Vector3.one;
                }
                viewObjects.Add(relateObjct);
            }
            relateObjct.gameObject.SetActive(true);
            // Four columns 152 units apart starting at x = -228, with rows 80 units apart; for
            // example listCount 5 is column 1, row 1, giving (-76, -80).
            relateObjct.transform.localPosition = ((Vector3.right * (-228f + 152f * (listCount % 4))) + (Vector3.down * (80f * (listCount / 4))));
            relateObjct.SetInfo(id);
            relateObjct.OnTapAction = this.onTapRelateGlossaryAction;
            listCount++;
        }
    }

}
