/*
 * Drives the lobby screen for managing locally stored players before a local game. It switches
 * between a select mode, where players are added, renamed, given icons and picked, and a delete
 * mode, where picked players are removed. selectCount and totalCount mirror the list and feed the
 * "N selected" label, and LoadList rebuilds them from UserLocalUser once per load. The next button
 * checks that 4 to 20 are picked, may offer to clear their points, then sets the rule's player
 * count and asks the owner to create a room.
 */
using System.Text;
using UnityEngine;

public class LobbyLocalUserController : BaseMonoBehaviour
{
	private LobbyLocalUserController.STATE currentState;
	private UserLocalUser.MODE currentMode;
	[SerializeField]
	private LobbyController owner;
	[SerializeField]
	private Transform root;
	[SerializeField]
	private UILabel messageText;
	[SerializeField]
	private MyInputDetector btn_back;
	[SerializeField]
	private MyInputDetector btn_next;
	[SerializeField]
	private MyInputDetector btn_delete_ok;
	[SerializeField]
	private MyInputDetector btn_deleteUser;
	[SerializeField]
	private MyInputDetector btn_addUser;
	[SerializeField]
	private UILabel userCount;
	[SerializeField]
	private ScrollView listView;
	private bool loadedList;
	/// <summary>
	/// Players currently picked in the active mode; reset to 0 on entering delete mode.
	/// </summary>
	private int selectCount;
	/// <summary>
	/// Number of list entries; adding is refused once it reaches 50.
	/// </summary>
	private int totalCount;
	[SerializeField]
	private DialogThreeButton dialog_confirmPoint;
	[SerializeField]
	private DialogLobbyLocalIconSelect dialog_confirmIconSelect;
	/// <summary>
	/// Set by any add, delete, rename or icon change; on leaving from select mode it brings up the
	/// save-or-rollback dialog.
	/// </summary>
	private bool isChange;

	public void Initialize(LobbyController owner)
	{
		this.owner = owner;
		btn_back.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL), false);
		}, delegate
		{
			if (currentMode == UserLocalUser.MODE.SELECT)
			{
				// With unsaved changes the dialog's first action saves and the second rolls back;
				// either way the lobby is left afterwards.
				if (isChange)
				{
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("変更があります\n保存しますか", delegate
					{
						UserLocalUser.Instance.Save();
						base.StartCoroutine(owner._LeaveLobby());
					}, delegate
					{
						UserLocalUser.Instance.Rollback();
						base.StartCoroutine(owner._LeaveLobby());
					});
				}
				else
				{
					base.StartCoroutine(owner._LeaveLobby());
				}
			}
			else
			{
				// In delete mode the back button returns to select mode instead of leaving.
				ChangeMode();
			}
		});
		btn_next.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN), false);
		}, delegate
		{
			NextConfirm();
		});
		btn_deleteUser.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			ChangeMode();
		});
		btn_delete_ok.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			if (selectCount == 0)
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("削除するプレイヤーを\n選択してください", null);
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("選択された");
				stringBuilder.Append(selectCount);
				stringBuilder.AppendLine("人の情報を削除します");
				stringBuilder.Append("よろしいですか？");
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(stringBuilder.ToString(), ForwardDialog.ButtonText.YES, ForwardDialog.ButtonText.NO, delegate
				{
					// The view is emptied and the data deleted, then loadedList is cleared so that
					// LoadList really rebuilds; without that reset its guard would return at once
					// and nothing would be rebuilt.
					listView.UnsetUnitObjectsSoon();
					listView.ResetScrollDatas();
					listView.ResetData();
					UserLocalUser.Instance.DeleteSelect();
					ChangeMode();
					loadedList = false;
					LoadList();
					isChange = true;
				}, null);
			}
		});
		btn_addUser.EntryTapAction(delegate
		{
			SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false);
		}, delegate
		{
			// The cap counts every entry, selected or not; for example, with 50 stored players a
			// dialog is shown instead of adding.
			if (totalCount >= 50)
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("登録上限を超えています", null);
			}
			else
			{
				isChange = true;
				CreateUserObject();
			}
		});
		// The point dialog's A action keeps points; its B action clears them for selected players
		// before going on.
		dialog_confirmPoint.execAAction = new System.Action(Next);
		dialog_confirmPoint.execBAction = new System.Action(InitAndNext);
		dialog_confirmIconSelect.cameraAction = new System.Action<LocalUserObject>(OpenCamera);
		dialog_confirmIconSelect.libraryAction = new System.Action<LocalUserObject>(OpenLibrary);
		currentState = LobbyLocalUserController.STATE.SLEEP;
		listView.Initialize();
		base.StartCoroutine(ExecUpdate());
	}

	private System.Collections.IEnumerator ExecUpdate()
	{
		for (;;)
		{
			if (currentState == LobbyLocalUserController.STATE.ACTIVE)
			{
				listView.FrameUpdate();
			}
			yield return null;
		}
	}

	public void LoadList()
	{
		if (loadedList)
		{
			return;
		}
		loadedList = true;
		selectCount = 0;
		totalCount = 0;
		// Counts are rebuilt from the objects created from the sorted data, so they match what is
		// shown.
		UserLocalUser.Instance.Sort();
		for (int i = 0; i < UserLocalUser.Instance.dataList.Count; i++)
		{
			LocalUserObject localUserObject = (LocalUserObject)listView.CreateDataObject(base.gameObject, UserLocalUser.Instance.dataList[i]);
			if (localUserObject.isSelect)
			{
				selectCount++;
			}
			totalCount++;
		}
		listView.GetComponent<NGUIScrollView>().UpdateScrollbars();
		userCount.text = selectCount + "人選択";
	}

	public void SetActive(LobbyLocalUserController.STATE nextState)
	{
		this.root.gameObject.SetActive(nextState == LobbyLocalUserController.STATE.ACTIVE);
		this.listView.SetActive(nextState == LobbyLocalUserController.STATE.ACTIVE);
		this.currentState = nextState;
		// Activating also loads the list, which does nothing after the first load until loadedList
		// is cleared.
		if (nextState == LobbyLocalUserController.STATE.ACTIVE)
		{
			this.LoadList();
		}
	}

	public void SetMessageText()
	{
		if (currentMode == UserLocalUser.MODE.SELECT)
		{
			messageText.text = "プレイ人数を設定してください\n新しく登録する場合は「新規登録」\n既に登録している場合は\nリストから選択してください";
		}
		else
		{
			messageText.text = "削除するプレイヤーを\nリストから選択してください";
		}
	}

	public void ChangeMode()
	{
		if (currentMode == UserLocalUser.MODE.SELECT)
		{
			currentMode = UserLocalUser.MODE.DELETE;
			UserLocalUser.Instance.SetDeleteMode();
			selectCount = 0;
		}
		else
		{
			currentMode = UserLocalUser.MODE.SELECT;
			// Leaving delete mode takes the selected count from SetSelectMode rather than keeping
			// the delete-mode count.
			selectCount = UserLocalUser.Instance.SetSelectMode();
		}
		// Add, delete and next show only in select mode; the delete-confirm button shows only in
		// delete mode.
		btn_addUser.gameObject.SetActive(currentMode == UserLocalUser.MODE.SELECT);
		btn_deleteUser.gameObject.SetActive(currentMode == UserLocalUser.MODE.SELECT);
		btn_next.gameObject.SetActive(currentMode == UserLocalUser.MODE.SELECT);
		btn_delete_ok.gameObject.SetActive(currentMode != UserLocalUser.MODE.SELECT);
		userCount.text = selectCount + "人選択";
		SetMessageText();
	}

	private void CreateUserObject()
	{
		// A new player is only selected while fewer than 20 are selected, and only then does the
		// count rise. For example, 20 stays 20 after an add.
		bool result = selectCount < 20;
		ScrollUnitObject scrollUnitObject = listView.CreateDataObject(base.gameObject, UserLocalUser.Instance.AddNewData(result));
		StartCoroutine(listView.AutoScroll(true, 0, 0.3f, false, null, null));
		selectCount += result ? 1 : 0;
		totalCount++;
		userCount.text = selectCount + "人選択";
		// Scrollbars are refreshed after the same 0.3 seconds given to AutoScroll.
		base.Invoke("UpdateScrollbars", 0.3f);
	}

	private void UpdateScrollbars()
	{
		listView.UpdateScrollbars();
	}

	private void ChangeIconAction(LocalUserObject userObject)
	{
		dialog_confirmIconSelect.SetTargetObject(userObject);
		dialog_confirmIconSelect.OpenDialog();
	}

	private void OpenCamera(LocalUserObject userObject)
	{
		SingletonMonoBehaviour<DeviceCamera>.Instance.shotAction = delegate(Texture tex)
		{
			byte[] bytes = ((Texture2D)tex).EncodeToPNG();
			if (bytes == null)
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("画像の保存に失敗しました", null);
			}
			else
			{
				// The icon file name depends only on localId, so each player keeps one icon file,
				// which a new picture overwrites.
				string iconFileName = "locic_" + userObject.localId + ".bin";
				string savePath = Utility.getSavePath(iconFileName);
				LocalData.Save(savePath, bytes);
				userObject.ChangeIcon(iconFileName);
				isChange = true;
			}
		};
		SingletonMonoBehaviour<DeviceCamera>.Instance.closeAction = delegate
		{
		};
		SingletonMonoBehaviour<DeviceCamera>.Instance.Boot();
		dialog_confirmIconSelect.CloseDialog();
	}

	private void OpenLibrary(LocalUserObject userObject)
	{
		// Resume handling is off while the photo picker is open and back on when it answers.
		SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;
		PluginActivity.instance.accessCameraRoll(delegate(string path, bool result)
		{
			SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = true;
			if (result)
			{
				byte[] iconBytes = LocalData.Load(path);
				string iconFileName = "locic_" + userObject.localId + ".bin";
				string savePath = Utility.getSavePath(iconFileName);
				// The icon changes only when reading the picked file and writing the copy both
				// succeed.
				if (iconBytes != null && LocalData.Save(savePath, iconBytes))
				{
					userObject.ChangeIcon(iconFileName);
					isChange = true;
				}
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("画像の選択が行えない場合には\niPhoneの設定をご確認ください。\n\n[設定]→[プライバシー]→[写真]\nから「人狼ジャッジメント」の設定を\n「オン」にしてください。", null);
			}
		});
		dialog_confirmIconSelect.CloseDialog();
	}

	private void ChangeNameAction(LocalUserObject userObject)
	{
		SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(userObject.playerName, null, ConfigConst.USERNAME_LENGTH, delegate(bool r, string s)
		{
			// Only a confirmed, non-empty name is applied; cancelling keeps the old name.
			if (r && !string.IsNullOrEmpty(s))
			{
				userObject.ChangeName(s);
				isChange = true;
			}
		}, TouchScreenKeyboardType.Default);
	}

	private void OnTapUserObjectAction(bool selected)
	{
		// True adds one to the selected count and false subtracts one.
		selectCount += ((!selected) ? (-1) : 1);
		userCount.text = selectCount + "人選択";
	}

	private void NextConfirm()
	{
		// Accepts 4 to 20 selected players inclusive; for example 3 or 21 show a dialog, and 4
		// continues.
		if (selectCount < 4)
		{
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("4人以上のプレイヤーを\n選択してください", null);
		}
		else if (selectCount > 20)
		{
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("人数が多すぎます\n20人以下にしてください", null);
		}
		else
		{
			// If any selected player has points, the three-button dialog lets the user keep or
			// clear them; otherwise it goes straight to Next.
			bool anySelectedHasPoints = false;
			for (int i = 0; i < UserLocalUser.Instance.dataList.Count; i++)
			{
				if (UserLocalUser.Instance.dataList[i].selected && UserLocalUser.Instance.dataList[i].point > 0)
				{
					anySelectedHasPoints = true;
					break;
				}
			}
			if (anySelectedHasPoints)
			{
				dialog_confirmPoint.OpenDialog();
			}
			else
			{
				Next();
			}
		}
	}

	private void InitAndNext()
	{
		for (int i = 0; i < UserLocalUser.Instance.dataList.Count; i++)
		{
			if (UserLocalUser.Instance.dataList[i].selected)
			{
				UserLocalUser.Instance.dataList[i].ClearPoint();
			}
		}
		Next();
	}

	private void Next()
	{
		dialog_confirmPoint.CloseDialog();
		// When reached from NextConfirm, selectCount has already been checked to lie between 4 and
		// 20.
		UserRule.Instance.currentRule.SetPlayerNum(selectCount);
		owner.CreateOwnerRoom(false, false);
	}

	public enum STATE
	{
		ACTIVE,
		SLEEP
	}
}
