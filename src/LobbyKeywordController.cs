/*
 * Drives the lobby screen for finding or inviting by keyword. Initialize wires the back, search,
 * invite and input buttons, restores the last keyword from UserStatus, shows the ticket count and
 * starts an endless per-frame coroutine. The keyboard reports back only through three fields set
 * in its callback. The coroutine consumes them while ACTIVE, re-enables the buttons and, on a
 * confirmed entry, stores the text and starts a keyword search.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyKeywordController : BaseMonoBehaviour
{
	private LobbyKeywordController.STATE currentState;
	[SerializeField]
	private LobbyController owner;
	[SerializeField]
	private Transform root;
	[SerializeField]
	private UILabel text_life;
	[SerializeField]
	private MyInputDetector btn_back;
	[SerializeField]
	private MyInputDetector btn_search;
	[SerializeField]
	private MyInputDetector btn_invite;
	[SerializeField]
	private MyInputDetector btn_input;
	[SerializeField]
	private UILabel label_input;
	/// <summary>
	/// Current keyword; label_input shows it, or a placeholder when it is empty.
	/// </summary>
	private string text_input;
	[SerializeField]
	private DialogInviteFriend dialog_invite;
	/// <summary>
	/// Set by the keyboard callback and cleared by ExecUpdate, which then applies keyboardResult
	/// and keyboardString; while the screen is SLEEP the result stays pending.
	/// </summary>
	private bool flagCloseKeyboardForInputKeyword;
	private bool keyboardResult;
	private string keyboardString = string.Empty;

	public void Initialize(LobbyController owner)
	{
		this.owner = owner;
		btn_back.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN), false);
		}, delegate
		{
			base.StartCoroutine(owner._LeaveLobby());
		});
		btn_search.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			owner._SearchKeywordRoom(text_input);
		});
		btn_invite.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			// Inviting needs a keyword; an empty one shows a dialog instead of opening the invite
			// dialog.
			if (string.IsNullOrEmpty(text_input))
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("合言葉を入力してください", null);
			}
			else
			{
				dialog_invite.SetMode(DialogInviteFriend.MODE.INVITE_KEYWORD);
				dialog_invite.SetKeyword(text_input);
				dialog_invite.OpenDialog();
			}
		});
		btn_input.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			// Button colliders stay off while the keyboard is open and are turned back on in
			// ExecUpdate once the callback has fired.
			SetCollider(false);
			SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(text_input, label_input, ConfigConst.ROOMKEYWORD_LENGTH, delegate(bool r, string c)
			{
				keyboardResult = r;
				keyboardString = c;
				flagCloseKeyboardForInputKeyword = true;
			}, TouchScreenKeyboardType.Default);
		});
		currentState = LobbyKeywordController.STATE.SLEEP;
		if (string.IsNullOrEmpty(UserStatus.Instance.last_friend_keyword))
		{
			label_input.text = "合言葉入力";
			text_input = string.Empty;
		}
		else
		{
			label_input.text = UserStatus.Instance.last_friend_keyword;
			text_input = UserStatus.Instance.last_friend_keyword;
		}
		// The ticket text, as current/max, is set only here.
		text_life.text = Ticket.Instance.GetCurrentTicket() + "/" + Ticket.Instance.maxTicket;
		base.StartCoroutine(ExecUpdate());
	}

	private IEnumerator ExecUpdate()
	{
		for (;;)
		{
			if (currentState == LobbyKeywordController.STATE.ACTIVE)
			{
				if (flagCloseKeyboardForInputKeyword)
				{
					flagCloseKeyboardForInputKeyword = false;
					SetCollider(true);
					if (keyboardResult)
					{
						text_input = keyboardString;
						label_input.text = keyboardString;
						owner._SearchKeywordRoom(text_input);
					}
					else if (string.IsNullOrEmpty(text_input))
					{
						label_input.text = "合言葉入力";
					}
					else
					{
						label_input.text = text_input;
					}
				}
			}
			yield return null;
		}
	}

	public void SetActive(LobbyKeywordController.STATE nextState)
	{
		this.root.gameObject.SetActive(nextState == LobbyKeywordController.STATE.ACTIVE);
		this.currentState = nextState;
	}

	private void SetCollider(bool enable)
	{
		btn_back.GetComponent<BoxCollider2D>().enabled = enable;
		btn_invite.GetComponent<BoxCollider2D>().enabled = enable;
		btn_search.GetComponent<BoxCollider2D>().enabled = enable;
		btn_input.GetComponent<BoxCollider2D>().enabled = enable;
	}

	public enum STATE
	{
		ACTIVE,
		SLEEP
	}
}
