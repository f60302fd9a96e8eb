/*
 * Base dialog that opens and closes by toggling a child named All and an optional shade. It wires
 * an optional close button that plays the configured sound, closes the dialog, then calls
 * closeAction. Subclasses add their own setup in OverStart, which runs from Start after the close
 * button is wired.
 */
using UnityEngine;
using System;

public class DialogBase : MonoBehaviour
{
	[SerializeField]
	protected GameObject shade;

	[SerializeField]
	protected MyInputDetector btn_close;
	public Action			  closeAction;

	[SerializeField]
	private SE closeSe = SE.CANCEL;

	private enum SE
	{
		DECISION,
		CANCEL
	};

	void Start()
	{
		if(btn_close != null) {
			btn_close.EntryTapAction(() => {
				if(closeSe == SE.DECISION) {
					PlaySe(SoundStore.LIST.SE_DECISION);
				} else {
					PlaySe(SoundStore.LIST.SE_CANCEL);
				}
			}, () => {
				CloseDialog();
				if(closeAction != null) {
					closeAction();
				}
			});
		}

		OverStart();
	}
	protected virtual void OverStart(){}

	protected void OpenShade()
	{
		if(shade != null) {
			shade.gameObject.SetActive(true);
		}
	}

	protected void CloseShade()
	{
		if(shade != null) {
			shade.gameObject.SetActive(false);
		}
	}

	public virtual void OpenDialog()
	{
		OpenShade();
		transform.Find("All").gameObject.SetActive(true);
	}

	public virtual void CloseDialog()
	{
		CloseShade();
		transform.Find("All").gameObject.SetActive(false);
	}

	protected void PlaySe(SoundStore.LIST file)
	{
		JrUtility.PlaySe(file);
	}
}
