/*
 * Fills a character prologue panel with the character's name sprite and group view, and lays out a
 * row of buddy slots according to how many buddy entries are given.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogRoomPrologCharacter : DialogBase
{
	public UISprite characterName;
	public GroupView groupView;
    [SerializeField]
    private DialogRoomPrologCharacterBuddy[] buddies;

	public void SetData(int charaId, List<DialogRoomPrologCharacterBuddy.BuddyData> buddieDatas)
	{
		MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData(charaId);
		characterName.spriteName = GameConst.SPNAME_CHARATEXT[charaId];

	    Vector3 scale = Vector3.one;
	    float posX = 0;
	    float interval = 0f;
		// The row starts at posX and steps by interval. Three entries give x = -160, 0 and 160,
		// and five give -250 to 250 in steps of 125 at 0.85 scale. Any other count leaves both
		// values at 0, so every shown slot sits at x = 0.
		if (buddieDatas.Count == 2)
	    {
	        posX = -110f;
	        interval = 220f;
	    }
	    else if (buddieDatas.Count == 3)
	    {
	        posX = -160f;
	        interval = 160f;
	    }
	    else if (buddieDatas.Count == 4)
	    {
	        posX = -225f;
	        interval = 150f;
	    }
	    else if (buddieDatas.Count == 5)
	    {
	        posX = -250f;
	        interval = 125f;
	        scale = Vector3.one*0.85f;
	    }

	    // Every slot is scaled and positioned, but only the first buddieDatas.Count slots are
	    // shown and filled. Entries beyond buddies.Length are ignored.
	    for(int i = 0; i < buddies.Length; i++)
	    {
	        buddies[i].transform.localScale = scale;
	        buddies[i].gameObject.SetActive(i < buddieDatas.Count);
	        buddies[i].transform.localPosition = Utility.setVectorX(buddies[i].transform.localPosition, posX + i*interval);
	        if (i < buddieDatas.Count)
	        {
	            buddies[i].setData(buddieDatas[i]);
	        }
	    }
		groupView.SetAll(data.groupId);
	}
}
