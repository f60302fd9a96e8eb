/*
 * Shows one message's date, title and paged text through the inherited paging.
 */
using UnityEngine;
public class DialogMessages : DialogMessageBase{
	public void SetInfo(Message.MessageData messageData) {
        SetTexts(messageData.date, messageData.title, messageData.text);
	}
}
