using System;
using UnityEngine;

/// <summary>
/// The room's message box. The room holds two (plain and red); both show their messages through
/// the shared ForwardDialog, so a room message blocks input and closes as any other.
/// </summary>
public class DialogRoomForward : MonoBehaviour
{
	public enum ButtonText
	{
		YES = (int)ForwardDialog.ButtonText.YES,
		NO = (int)ForwardDialog.ButtonText.NO,
	}

	/// <summary>
	/// A message with no button; the room hides it when it goes on.
	/// </summary>
	public void ShowDialog(string message)
	{
		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(message);
	}

	public void ShowDialog(string message, Action okAction)
	{
		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(message, okAction);
	}

	public void ShowDialog(string message, ButtonText okLabel, ButtonText cancelLabel, Action okAction, Action cancelAction = null)
	{
		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(message, (ForwardDialog.ButtonText)okLabel, (ForwardDialog.ButtonText)cancelLabel, okAction, cancelAction);
	}
}
