/*
 * Runs the lobby screen where the player picks how many of each character role a room uses, sets
 * the player count, and then moves on to rule creation or goes back. Initialize must run first: it
 * wires every tap handler, builds the sorted display list and starts the per-frame scroll loop.
 * LoadRole rebuilds the pooled scroll view for one filter tab. Add and reduce taps change role
 * counts, apply exclusion and linkage rules between specific character ids, and end in
 * UpdatePlayerNum, which recomputes limits and labels. All room state lives in the TemporaryData
 * and UserRule singletons, so these handlers read and change shared data rather than local copies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using DG.Tweening;

public class LobbyRoleController : BaseMonoBehaviour {
	/// <summary>
	/// ACTIVE shows the root and lets ExecUpdate drive the scroll view each frame; SLEEP hides
	/// both.
	/// </summary>
	public enum STATE {
		ACTIVE,
		SLEEP
	}

	/// <summary>
	/// Filter tabs for LoadRole: VILLAGE keeps master groupId 1, WOLF keeps groupId 2, OTHER keeps
	/// every other groupId, and ALL keeps every open character.
	/// </summary>
	public enum SORT {
		ALL,
		VILLAGE,
		WOLF,
		OTHER
	}

	private STATE currentState;
	/// <summary>
	/// Re-entry guard: it is false while a LoadRole rebuild is running, so a tab tap during loading
	/// is ignored instead of interleaving with the running rebuild.
	/// </summary>
	private bool enableLoadRole = true;
	[SerializeField]
	private LobbyController owner;
	[SerializeField]
	private Transform root;
	[SerializeField]
	private NGUIScrollView scrollRoot;
	[SerializeField]
	private UILabel label_playerCount;
	[SerializeField]
	private UILabel label_groupPlayerCount;
	[SerializeField]
	private MyInputDetector btn_player_add;
	[SerializeField]
	private MyInputDetector btn_player_sub;
	[SerializeField]
	private MyInputDetector tab_role_all;
	[SerializeField]
	private MyInputDetector tab_role_village;
	[SerializeField]
	private MyInputDetector tab_role_wolf;
	[SerializeField]
	private MyInputDetector tab_role_other;
	[SerializeField]
	private MyInputDetector btn_role_back;
	[SerializeField]
	private MyInputDetector btn_role_saveback;
	[SerializeField]
	private MyInputDetector btn_role_next;
	[SerializeField]
	private MyInputDetector btn_role_check;
	[SerializeField]
	private MyInputDetector btn_role_set;
	[SerializeField]
	private ScrollView roleView;
	[SerializeField]
	private Transform roleViewHead;

	/// <summary>
	/// Display order for the role list, built once in Initialize as a sorted copy of the pairs in
	/// TemporaryData's charaList; entries added to that dictionary later do not appear here.
	/// </summary>
	private List<KeyValuePair<int, CharaData>> sortRoleList;
	private SORT currentSortRoleStatus;

	/// <summary>
	/// Base local Y of roleViewHead; UpdatePlayerNum adds the chara-set banner height to it.
	/// </summary>
	private const float POS_ROLEVIEWHEAD = 20f;

	[SerializeField]
	private Transform charaSetView;
	[SerializeField]
	private UILabel label_charaSetName;
	/// <summary>
	/// Set in UpdatePlayerNum and read by addHeightOnCharaSetActive to push the list down by the
	/// banner's height.
	/// </summary>
	private bool showCharaSetView;

    [SerializeField]
    private DialogLobbyRoleCheck dialog_roleCheck;
    /// <summary>
    /// Gates ExecUpdate's FrameUpdate call together with currentState.
    /// </summary>
    private bool enableScroll = true;

    /// <summary>
    /// Registers each button's two callbacks (the first plays a sound, the second performs the
    /// action), builds sortRoleList and starts ExecUpdate; the screen starts in SLEEP with the ALL
    /// tab remembered.
    /// </summary>
    public void Initialize(LobbyController owner) {
        this.owner = owner;
        btn_role_back.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
        }, () => {
            BackState(false);
        });
        btn_role_saveback.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            BackState(true);
        });
        btn_role_next.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            NextState();
        });
        btn_role_check.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            // Gives the dialog a callback so tapping a role in it opens the detail view that can
            // jump to that role in this list.
            dialog_roleCheck.openDetailAction = OpenCharaDetailForJump;
            dialog_roleCheck.SetInfo(UserRule.Instance.currentRule.playerNum);
            dialog_roleCheck.OpenDialog();
        });
        btn_role_set.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            owner.ChangeState(LobbyController.STATE.ROLESET);
        });
        btn_player_add.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            // The value is passed through unchecked; UpdatePlayerNum hides the add button at 20
            // and the sub button at 4, which keeps taps within that range.
            UpdatePlayerNum(UserRule.Instance.currentRule.playerNum + 1);
        });
        btn_player_sub.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            UpdatePlayerNum(UserRule.Instance.currentRule.playerNum - 1);
        });
        tab_role_all.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            StartCoroutine(LoadRole(SORT.ALL));
        });
        tab_role_village.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            StartCoroutine(LoadRole(SORT.VILLAGE));
        });
        tab_role_wolf.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            StartCoroutine(LoadRole(SORT.WOLF));
        });
        tab_role_other.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            StartCoroutine(LoadRole(SORT.OTHER));
        });

        sortRoleList = new List<KeyValuePair<int, CharaData>>(TemporaryData.Instance.charaList);
        // In local games, entries whose master open flags have bit 1 (0b10) set come first, then
        // owned characters; after that, and in every other game type, master sortOrder decides.
        sortRoleList.Sort(delegate (KeyValuePair<int, CharaData> p1, KeyValuePair<int, CharaData> p2) {
            if (TemporaryData.Instance.IsLocalGame()) {
                MasterCharacter.MasterCharacterData p1ch = MasterCharacter.Instance.GetData(p1.Value.charaId);
                MasterCharacter.MasterCharacterData p2ch = MasterCharacter.Instance.GetData(p2.Value.charaId);
                bool p1_30off = (p1ch.open & 0b10) > 0;
                bool p2_30off = (p2ch.open & 0b10) > 0;
                if (p1_30off && !p2_30off) {
                    return -1;
                } else if (!p1_30off && p2_30off) {
                    return 1;
                }
                if (p1.Value.own && !p2.Value.own) {
                    return -1;
                } else if (!p1.Value.own && p2.Value.own) {
                    return 1;
                }
            }
            // Subtraction comparer: a positive result places p1 after p2. Example: sortOrder 5 and
            // 3 give 5 - 3 = 2, so the sortOrder-3 entry comes first.
            return MasterCharacter.Instance.GetData(p1.Key).sortOrder - MasterCharacter.Instance.GetData(p2.Key).sortOrder;
        });

        currentState = STATE.SLEEP;
        currentSortRoleStatus = SORT.ALL;
        roleView.Initialize();
        StartCoroutine(ExecUpdate());
        return;
    }

    /// <summary>
    /// Loops for the component's whole life, one pass per frame, and calls roleView.FrameUpdate
    /// only while the screen is ACTIVE and enableScroll is set.
    /// </summary>
    private IEnumerator ExecUpdate() {
        while (true) {
            if(currentState == STATE.ACTIVE && enableScroll) {
                roleView.FrameUpdate();
            }
            yield return null;
        }
    }

	/// <summary>
	/// On activation, exactly one of the save-and-back and role-set buttons is shown, chosen by
	/// TemporaryData.isEditRuleMode.
	/// </summary>
	public void SetActive(STATE nextState) {
		root.gameObject.SetActive(nextState == STATE.ACTIVE);
		roleView.SetActive(nextState == STATE.ACTIVE);
		currentState = nextState;
		if(currentState == STATE.ACTIVE) {
			btn_role_saveback.gameObject.SetActive(TemporaryData.Instance.isEditRuleMode);
			btn_role_set.gameObject.SetActive(!TemporaryData.Instance.isEditRuleMode);
		}
	}

	/// <summary>
	/// Checks the selection before moving on to RULE_CREATE. The least required player count must
	/// not exceed the player count, at least one wolf-talent character must be in use, and the wolf
	/// count must not exceed getWolfMax for the player count. Each failure shows a dialog and stays
	/// on this screen.
	/// </summary>
	private void NextState() {
	 	if(TemporaryData.Instance.roomLeastPlayer > UserRule.Instance.currentRule.playerNum) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("役職数が多すぎます\n役職を減らしてください", null);
			return;
		}
        // Counts each entry of usedCharaList whose id is a wolf talent; for example, entries for
        // two wolf ids give 2.
        int wolfCount = 0;
        for (int i = 0; i < TemporaryData.Instance.usedCharaList().Count; i++) {
            int charaId = TemporaryData.Instance.usedCharaList()[i];
            if (JrUtility.isTalentWolfFromCharaId(charaId)) {
                wolfCount++;
            }
        }
        if (wolfCount == 0) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("人狼を少なくとも一種類\n追加してください", null);
            return;
        }
        if (wolfCount > JrUtility.getWolfMax(UserRule.Instance.currentRule.playerNum)) {
            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("人狼系が多すぎます\n人狼系を減らしてください", null);
            return;
        }
        owner.ChangeState(LobbyController.STATE.RULE_CREATE);
	}

	/// <summary>
	/// Leaves the screen. With save, the same player-count check as NextState can block leaving.
	/// Edit mode is then cleared on both paths. Without save nothing is persisted, so changes
	/// remain only in TemporaryData. The target state follows the game type: keyword games go to
	/// KEYWORD, list and world games to ROOMLIST, and local games to LOCALUSER.
	/// </summary>
	private void BackState(bool save) {
		if(save && TemporaryData.Instance.roomLeastPlayer > UserRule.Instance.currentRule.playerNum) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("役職数が多すぎます\n役職を減らしてください", null);
			return;
		}
		TemporaryData.Instance.isEditRuleMode = false;
		if(save) {
            // Order matters here: currentRule receives the used ids first so that the Copy into
            // myRule includes them before Save.
            UserRule.Instance.currentRule.SetRuleChara(TemporaryData.Instance.usedCharaList().ToArray());
			UserRule.Instance.myRule.Copy(UserRule.Instance.currentRule);
			UserRule.Instance.Save();
		}
        if (TemporaryData.Instance.IsKeywordGame()) {
            owner.ChangeState(LobbyController.STATE.KEYWORD);
        } else if (TemporaryData.Instance.IsListGame()) {
            owner.ChangeState(LobbyController.STATE.ROOMLIST);
        } else if(TemporaryData.Instance.IsWorldGame()) {
            owner.ChangeState(LobbyController.STATE.ROOMLIST);
        } else if (TemporaryData.Instance.IsLocalGame()) {
            owner.ChangeState(LobbyController.STATE.LOCALUSER);
        }
    }

    /// <summary>
    /// Public entry that reloads the list with the current tab and finishes only when the inner
    /// rebuild finishes.
    /// </summary>
    public IEnumerator LoadRole() {
        yield return StartCoroutine(LoadRole(currentSortRoleStatus));
    }

    /// <summary>
    /// Rebuilds the list for one tab. Existing unit objects are detached from their data and
    /// returned to roleView's pool, the tab highlights are set and the scroll data is reset. Then
    /// each sorted, open character that matches the tab gets a data object. The loop yields one
    /// frame whenever 0.5 s of Time.time has passed since the last yield, which spreads a long list
    /// over several frames behind the loading overlay.
    /// </summary>
    private IEnumerator LoadRole(SORT sortStatus) {
        if (!enableLoadRole) {
            yield break;
        }
        enableLoadRole = false;
		SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
		var tmpCharaObjectList = new List<ScrollUnitObject>();
		// Objects are gathered and unset from their data here, and pooled only after the tab
		// highlights are updated.
		foreach (CharaData cd in TemporaryData.Instance.charaList.Values) {
			if (cd.unitObject != null) {
				tmpCharaObjectList.Add(cd.unitObject);
				cd.UnsetObject(true);
			}
		}
		currentSortRoleStatus = sortStatus;
		tab_role_all.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.ALL);
		tab_role_village.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.VILLAGE);
		tab_role_wolf.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.WOLF);
		tab_role_other.GetComponent<NGUITab>().SetSelected(sortStatus == SORT.OTHER);
        tmpCount = tmpCharaObjectList.Count;
        for(int i = 0; i < tmpCount; i++) {
			roleView.PoolUnitObject(tmpCharaObjectList[i]);
		}
		tmpCharaObjectList.Clear();
		roleView.ResetScrollDatas();
		roleView.ResetData();
        enumTime = Time.time;
        foreach (KeyValuePair<int, CharaData> pair in sortRoleList) {
            CharaData charaData = pair.Value;
            MasterCharacter.MasterCharacterData charaMaster = MasterCharacter.Instance.GetData(charaData.charaId);
            // A zero open mask hides the character in every tab.
            if (charaMaster.open == 0) {
                continue;
            }
			if (sortStatus == SORT.VILLAGE) {
				if (charaMaster.groupId != 1) {
					continue;
				}
			} else if(sortStatus == SORT.WOLF) {
				if (charaMaster.groupId != 2) {
					continue;
				}
			} else if (sortStatus == SORT.OTHER) {
				if (charaMaster.groupId == 1 || charaMaster.groupId == 2) {
					continue;
				}
			}
            if (charaMaster.open == 0) {
                continue;
            }
            // enableUse is taken from one bit of open: bit 0 for network games and bit 1 for local
            // games. Example: open = 0b01 lists the role as usable online but as unusable in a
            // local game.
            bool enableUse = true;
            if (TemporaryData.Instance.IsNetworkGame()) {
                enableUse = (charaMaster.open & 0b01) > 0;
            }
            if (TemporaryData.Instance.IsLocalGame()) {
                enableUse = (charaMaster.open & 0b10) > 0;
            }
            charaData.UpdateEnableUse(enableUse);
            // The result is cast to CharaObject, so roleView must create CharaObject units for
            // this data.
            CharaObject charactorObject = (CharaObject)roleView.CreateDataObject(gameObject, charaData);
            charactorObject.SetScrollTarget(scrollRoot);
            if (Time.time - enumTime >= 0.5f) {
                enumTime = Time.time;
                yield return null;
            }
        }
		// Runs before the offset below because addHeightOnCharaSetActive reads the
		// showCharaSetView value that UpdatePlayerNum sets.
		UpdatePlayerNum(UserRule.Instance.currentRule.playerNum);
		// Moves the view down by the banner height and the clip offset up by the same amount, so
		// the panel's clip region stays in place while the content shifts below the banner.
		roleView.transform.localPosition = Utility.setVectorY(roleView.transform.localPosition, roleView.transform.localPosition.y - addHeightOnCharaSetActive());
		Vector2 clipOffset = roleView.GetComponent<UIPanel>().clipOffset;
		clipOffset.y += addHeightOnCharaSetActive();
		roleView.GetComponent<UIPanel>().clipOffset = clipOffset;
		scrollRoot.UpdateScrollbars();
		SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        // Loading is allowed again only after the full rebuild and the overlay hide.
        enableLoadRole = true;
    }

	public void OnTapCharaDetailRole(CharaObject charaObject) {
		owner.OpenCharaDetailEnablePurchase(charaObject.id);
	}

	/// <summary>
	/// Closes the check dialog while the detail view is open; the last callback reopens it, and
	/// JumpTargetCharacter is passed in as the jump action.
	/// </summary>
	public void OpenCharaDetailForJump(int charaId) {
		dialog_roleCheck.CloseDialog();
		owner.OpenCharaDetailEnableJump(charaId, JumpTargetCharacter, () => {
			dialog_roleCheck.OpenDialog();
		});
	}

	/// <summary>
	/// The overlay is shown before the coroutine starts, and _JumpTargetCharacter hides it when the
	/// scroll ends.
	/// </summary>
	private void JumpTargetCharacter(int charaId) {
		SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);
		StartCoroutine(_JumpTargetCharacter(charaId));
	}

	/// <summary>
	/// Scrolls the list so the given character is visible. When a filter tab is active and the
	/// groupId test below holds, the list is first reloaded with ALL. The target is that
	/// character's yposition. When the target is too near the bottom to fill the panel, it is
	/// clamped to bottom minus panel height plus one unit height. Example: bottom 3600, panel
	/// height 1000 and target 3000 give 3000 + 1000 &gt; 3600, so the target becomes 3600 - 1000 +
	/// 180 = 2780.
	/// </summary>
	private IEnumerator _JumpTargetCharacter(int charaId) {
		if(currentSortRoleStatus != SORT.ALL) {
			int groupId = MasterCharacter.Instance.GetData(charaId).groupId;
			if(groupId == 1 && currentSortRoleStatus != SORT.VILLAGE
			|| groupId == 2 && currentSortRoleStatus != SORT.WOLF
			|| groupId != 2 && currentSortRoleStatus != SORT.OTHER) {
				yield return StartCoroutine(LoadRole(SORT.ALL));
			}
		}
		float unitHeight = 180f;
		float scrollTargetYPosition = 0f;
		float scrollBottomYPosition = 0f;
		// If the id is not in charaList, the target stays 0, which scrolls to the top.
		foreach(var charaData in TemporaryData.Instance.charaList.Values) {
			if(charaData.charaId == charaId) {
				scrollTargetYPosition = charaData.yposition;
			}
			scrollBottomYPosition = Mathf.Max(charaData.yposition, scrollBottomYPosition);
		}
		if(scrollTargetYPosition + scrollRoot.GetComponent<UIPanel>().baseClipRegion.w > scrollBottomYPosition) {
			scrollTargetYPosition = scrollBottomYPosition - scrollRoot.GetComponent<UIPanel>().baseClipRegion.w + unitHeight;
		}
		// enumWait holds this coroutine until the tween's OnComplete clears it.
		enumWait = true;
		float scrollStartPosition = scrollRoot.transform.localPosition.y;
		// Speed is 30 unit heights (5400 units) per second; for example, a distance of 2700 gives
		// a 0.5 s tween.
		float scrollTime = Mathf.Abs(scrollTargetYPosition - scrollStartPosition) / (30f * unitHeight);
		// Each tween step sets the scroll root Y to p and the clip offset Y to -p, so the clip
		// region stays put while the content scrolls.
		DOTween.To(p => {
			scrollRoot.transform.localPosition = Utility.setVectorY(scrollRoot.transform.localPosition, p);
			scrollRoot.GetComponent<UIPanel>().clipOffset = Vector2.down * p;
			scrollRoot.UpdateScrollbars(false);
		}, scrollStartPosition, scrollTargetYPosition, scrollTime).SetEase(Ease.OutCubic).OnComplete(() => {
			// Snaps to the exact target and refreshes the scrollbars with true, where each step
			// used false.
			scrollRoot.transform.localPosition = Utility.setVectorY(scrollRoot.transform.localPosition, scrollTargetYPosition);
			scrollRoot.GetComponent<UIPanel>().clipOffset = Vector2.down * scrollTargetYPosition;
			scrollRoot.UpdateScrollbars(true);
			enumWait = false;
		});
		while(enumWait) {
			yield return null;
		}
		SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
	}

	/// <summary>
	/// Adds one step of a character. Exclusion rules run first, and each failing rule shows a
	/// dialog naming the conflicting characters and returns without changing any count. Id 23 is
	/// blocked while 28, 45 or 52 is used. Id 49 is blocked while 28, 45, 52 or 18 is used. Ids 28,
	/// 45 and 52 are blocked while 23 or 49 is used. Id 45 is also blocked while 18 is used, and id
	/// 18 while 45 or 49 is used.
	/// </summary>
	public void OnTapCharaAdd(CharaObject charaObject) {
        if (charaObject.id == 23) {
            if (
                TemporaryData.Instance.charaList[28].usePlayer > 0 ||
				TemporaryData.Instance.charaList[45].usePlayer > 0 ||
				TemporaryData.Instance.charaList[52].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
                errorText.Append(MasterCharacter.Instance.GetData(28).charaName);
                errorText.Append(",");
                errorText.Append(MasterCharacter.Instance.GetData(45).charaName);
                errorText.Append(",");
                errorText.Append(MasterCharacter.Instance.GetData(52).charaName);
                errorText.AppendLine("を");
                errorText.Append("使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(23).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            }
        }
        if (charaObject.id == 49) {
            if (
                TemporaryData.Instance.charaList[28].usePlayer > 0 ||
				TemporaryData.Instance.charaList[45].usePlayer > 0 ||
				TemporaryData.Instance.charaList[52].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
                errorText.Append(MasterCharacter.Instance.GetData(28).charaName);
                errorText.Append(",");
                errorText.Append(MasterCharacter.Instance.GetData(45).charaName);
                errorText.Append(",");
                errorText.Append(MasterCharacter.Instance.GetData(52).charaName);
                errorText.AppendLine("を");
                errorText.Append("使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(49).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            } else if (
				TemporaryData.Instance.charaList[18].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
                errorText.Append(MasterCharacter.Instance.GetData(18).charaName);
                errorText.AppendLine("を");
                errorText.Append("使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(49).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            }
        }
        // When both 23 and 49 are in use, the message names only 23.
        if (charaObject.id == 28 || charaObject.id == 45 || charaObject.id == 52) {
            if (TemporaryData.Instance.charaList[23].usePlayer > 0 || TemporaryData.Instance.charaList[49].usePlayer > 0) {
                StringBuilder errorText = new StringBuilder();
                if (TemporaryData.Instance.charaList[23].usePlayer > 0) {
                    errorText.Append(MasterCharacter.Instance.GetData(23).charaName);
                } else if (TemporaryData.Instance.charaList[49].usePlayer > 0) {
                    errorText.Append(MasterCharacter.Instance.GetData(49).charaName);
                }
                errorText.AppendLine("を使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(28).charaName);
                errorText.Append(",");
                errorText.Append(MasterCharacter.Instance.GetData(45).charaName);
                errorText.Append(",");
                errorText.AppendLine(MasterCharacter.Instance.GetData(52).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            }
        }
        if (charaObject.id == 45) {
            if (
                TemporaryData.Instance.charaList[18].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
                errorText.Append(MasterCharacter.Instance.GetData(18).charaName);
                errorText.AppendLine("を使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(45).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            }
        }
        if (charaObject.id == 18) {
            if (
                TemporaryData.Instance.charaList[45].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
				errorText.Append(MasterCharacter.Instance.GetData(45).charaName);
                errorText.AppendLine("を使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(18).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            } else if (
                TemporaryData.Instance.charaList[49].usePlayer > 0
            ) {
                StringBuilder errorText = new StringBuilder();
				errorText.Append(MasterCharacter.Instance.GetData(49).charaName);
                errorText.AppendLine("を使用中は");
                errorText.Append(MasterCharacter.Instance.GetData(18).charaName);
                errorText.Append("を使用できません");
                SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(errorText.ToString(), null);
                return;
            }
        }
        // The count grows by the master addNumJoin, not by one: addNumJoin 2 on a role with 2 in
        // use sets it to 4, while AddRoomCharaSet is still called once.
        int charaNum = MasterCharacter.Instance.GetData(charaObject.id).addNumJoin;
		charaObject.UpdateUsePlayer(charaObject.usePlayer + charaNum);
		TemporaryData.Instance.AddRoomCharaSet(charaObject.id);
		// Linked additions follow. Adding 11 forces one of 8 when neither 8 nor 56 is in use,
		// adding 27 or 47 ensures at least one of 3, and adding 29 or 30 raises the other to the
		// same count.
		if(charaObject.id == 11) {
			if(TemporaryData.Instance.charaList[8].usePlayer + TemporaryData.Instance.charaList[56].usePlayer == 0) {
				InterLock(8, 1, true);
			}
		}
		if(charaObject.id == 27) {
			InterLock(3, 1, true);
		}
        if (charaObject.id == 47)
        {
            InterLock(3, 1, true);
        }
        if (charaObject.id == 29) {
			InterLock(30, TemporaryData.Instance.charaList[29].usePlayer, true);
		}
		if(charaObject.id == 30) {
			InterLock(29, TemporaryData.Instance.charaList[30].usePlayer, true);
		}
		UpdatePlayerNum(UserRule.Instance.currentRule.playerNum);
	}

	/// <summary>
	/// Moves another character's count toward targetCharaCount. With use it only raises a count
	/// below the target; without use it only lowers a count above it. Ids missing from charaList
	/// are ignored. The room set gets a single add or sub call however far the count moves.
	/// Example: InterLock(30, 2, true) with 30 at 0 calls AddRoomCharaSet(30) once and forces the
	/// count to 2.
	/// </summary>
	private void InterLock(int targetCharaId, int targetCharaCount, bool use) {
		if(TemporaryData.Instance.charaList.ContainsKey(targetCharaId)) {
			if(use && TemporaryData.Instance.charaList[targetCharaId].usePlayer < targetCharaCount) {
				TemporaryData.Instance.AddRoomCharaSet(targetCharaId);
				TemporaryData.Instance.charaList[targetCharaId].ForceInterLock(targetCharaCount);
			} else if(!use && TemporaryData.Instance.charaList[targetCharaId].usePlayer > targetCharaCount) {
				TemporaryData.Instance.SubRoomCharaSet(targetCharaId);
				TemporaryData.Instance.charaList[targetCharaId].ForceInterLock(targetCharaCount);
			}
		}
	}

	/// <summary>
	/// Counterpart of OnTapCharaAdd with no exclusion checks. It subtracts addNumJoin, then drops
	/// linked characters: 11 falls to 0 once 8 and 56 are both unused, 27 and 47 fall to 0 once 3
	/// is unused, and 29 and 30 are lowered to match each other's new count.
	/// </summary>
	public void OnTapCharaReduce(CharaObject charaObject) {
		int charaNum = MasterCharacter.Instance.GetData(charaObject.id).addNumJoin;
		charaObject.UpdateUsePlayer(charaObject.usePlayer - charaNum);
		TemporaryData.Instance.SubRoomCharaSet(charaObject.id);
		if(charaObject.id == 8 || charaObject.id == 56) {
			if(TemporaryData.Instance.charaList[8].usePlayer + TemporaryData.Instance.charaList[56].usePlayer == 0) {
				InterLock(11, 0, false);
			}
		}
		if(charaObject.id == 3 && TemporaryData.Instance.charaList[3].usePlayer == 0) {
			InterLock(27, 0, false);
		}
		if(charaObject.id == 3 && TemporaryData.Instance.charaList[3].usePlayer == 0) {
			InterLock(47, 0, false);
		}
		if(charaObject.id == 29 && TemporaryData.Instance.charaList[29].usePlayer != TemporaryData.Instance.charaList[30].usePlayer) {
			InterLock(30, TemporaryData.Instance.charaList[29].usePlayer, false);
		}
		if(charaObject.id == 30 && TemporaryData.Instance.charaList[30].usePlayer != TemporaryData.Instance.charaList[29].usePlayer) {
			InterLock(29, TemporaryData.Instance.charaList[30].usePlayer, false);
		}
		UpdatePlayerNum(UserRule.Instance.currentRule.playerNum);
	}

	/// <summary>
	/// Central refresh after any change. It stores the player count, gives every character a new
	/// max from getCharaMaxCount and sums usePlayer over characters flagged useLeast. Character 1's
	/// count becomes whatever remains of the player count, never below 0; for example, 10 players
	/// with 7 useLeast roles in use leave character 1 with 3. It then recalculates the least
	/// required players and rebuilds the labels, buttons and banner.
	/// </summary>
	private void UpdatePlayerNum(int playerNum) {
		UserRule.Instance.currentRule.SetPlayerNum(playerNum);
		int playerNotLeastCount = 0;
		int defaultUserPlayer = UserRule.Instance.currentRule.playerNum;
		foreach(CharaData cd in TemporaryData.Instance.charaList.Values) {
			MasterCharacter.MasterCharacterData cm = MasterCharacter.Instance.GetData(cd.charaId);
			int newMaxPlayer = JrUtility.getCharaMaxCount(cd.charaId, playerNum);
			cd.SetMax(newMaxPlayer);
			if(cm.useLeast) {
				playerNotLeastCount += cd.usePlayer;
			}
		}
		int prelesserCount = Mathf.Max(UserRule.Instance.currentRule.playerNum - playerNotLeastCount, 0);
		TemporaryData.Instance.charaList[1].ForceUpdateUseCount(prelesserCount);
		TemporaryData.Instance.CalcLeastPlayer();
		UpdateNeedCharacter();

		StringBuilder stringBuilder = new StringBuilder();
		// Local and network labels differ only in the text after the separator and in their X
		// offsets. The NGUI color tag before the count highlights it when the least required
		// players exceed the player count, and [FFFFFF] resets to white before the separator.
		if(TemporaryData.Instance.IsLocalGame()) {
			if(TemporaryData.Instance.roomLeastPlayer > playerNum) {
				stringBuilder.Append("[FFE400]");
			}
			stringBuilder.Append("最低必要人数 ");
			stringBuilder.Append(TemporaryData.Instance.roomLeastPlayer);
			stringBuilder.Append("人 [FFFFFF]/ 登録人数 ");
			stringBuilder.Append(playerNum);
			stringBuilder.Append("人");
		} else {
			if(TemporaryData.Instance.roomLeastPlayer > playerNum) {
				stringBuilder.Append("[FFE400]");
			}
			stringBuilder.Append("最低必要人数 ");
			stringBuilder.Append(TemporaryData.Instance.roomLeastPlayer);
			stringBuilder.Append("人 [FFFFFF]/ 最大人数 ");
			stringBuilder.Append(playerNum);
			stringBuilder.Append("人");
		}
		label_playerCount.text = stringBuilder.ToString();
		label_playerCount.transform.localPosition = Utility.setVectorX(label_playerCount.transform.localPosition, TemporaryData.Instance.IsLocalGame() ? 0f : -95f);
		label_groupPlayerCount.transform.localPosition = Utility.setVectorX(label_groupPlayerCount.transform.localPosition, TemporaryData.Instance.IsLocalGame() ? 0f : -99f);
		// The add and sub buttons are hidden in local games, and also at 20 and at 4 players
		// respectively.
		btn_player_add.gameObject.SetActive(playerNum < 20 && !TemporaryData.Instance.IsLocalGame());
		btn_player_sub.gameObject.SetActive(playerNum > 4 && !TemporaryData.Instance.IsLocalGame());

		// roomCharaSetId is consumed here: it is reset to 0 after the name is set, so the banner
		// is hidden again on the next call unless the id is set once more.
		showCharaSetView = TemporaryData.Instance.roomCharaSetId > 0;
		charaSetView.gameObject.SetActive(showCharaSetView);
		if(showCharaSetView) {
			// If no set in the list matches, the label keeps its previous text.
			CharaSetList charaSetList = JrAssetBundleManager.Instance.GetCharaSetList(playerNum);
			for(int i = 0; i < charaSetList.dataList.Count; i++) {
				if(charaSetList.dataList[i].setId == TemporaryData.Instance.roomCharaSetId) {
					label_charaSetName.text = charaSetList.dataList[i].setName;
					break;
				}
			}
			TemporaryData.Instance.roomCharaSetId = 0;
		}

		roleViewHead.transform.localPosition = Utility.setVectorY(roleViewHead.transform.localPosition, POS_ROLEVIEWHEAD + addHeightOnCharaSetActive());
	}

	/// <summary>
	/// Offset for content below the banner: the banner's widget bounds height plus a 5-unit gap
	/// while it is shown, otherwise 0.
	/// </summary>
	private float addHeightOnCharaSetActive() {
		if(showCharaSetView) {
			return NGUIMath.CalculateRelativeWidgetBounds(charaSetView.transform, true).size.y + 5f;
		} else {
			return 0f;
		}
	}

	public void OnTapCharaPurchase(CharaObject charaObject) {
		owner.OpenPurchaseCharaDialog(charaObject.id);
	}

	/// <summary>
	/// The group count label text comes from JrUtility for the current used character list.
	/// </summary>
	private void UpdateNeedCharacter() {
		label_groupPlayerCount.text = JrUtility.getGroupCountText(TemporaryData.Instance.usedCharaList());
	}
}
