/*
 * Lets the player type a friend code to search for and lists recently played opponents. OverStart
 * wires the code entry, which keeps only a full-length code, and the search button, which hands
 * the stored code to searchAction. SetInfo builds the recent list once, newest first, merging each
 * entry with the friend and block status held by Friend.Instance; UpdateFriendStatus later
 * refreshes those rows in place. A tapped row reaches recentAction with its original data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// フレンド検索ダイアログ
/// </summary>
public class DialogFriendSearch : DialogBase
{
    [SerializeField]
    private MyInputDetector btn_input_code;
    [SerializeField]
    private MyInputDetector btn_search_code;
    [SerializeField]
    private UILabel label_search_code;

    /// <summary>
    /// 検索アクション
    /// </summary>
    public System.Action<string> searchAction;

    [SerializeField]
    private ScrollView recentView;
    private bool loadList;

    /// <summary>
    /// 最近遊んだプレイヤダイアログ
    /// </summary>
    public System.Action<Friend.FriendData> recentAction;

    private string searchFriendCode = string.Empty;
    private string initSearchFriendCode = string.Empty;

    private Dictionary<int, FriendObject> recentFriendObjects = new Dictionary<int, FriendObject>();

    protected override void OverStart()
    {
        // The label's text at start serves as the placeholder that empty or short input restores.
        initSearchFriendCode = label_search_code.text;

        btn_input_code.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            // The keyboard opens with the stored code, writes into label_search_code and gets 9 as
            // the length limit together with the number pad type.
            SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(
                searchFriendCode,
                label_search_code,
                9,
                (r, s) =>
                {
                    // On confirm, empty input or fewer than 9 characters restores the placeholder
                    // and keeps the previous searchFriendCode, and the short case also shows an
                    // error dialog; on cancel the label shows the stored code without
                    // convertFriendCode.
                    if (r)
                    {
                        if (string.IsNullOrEmpty(s))
                        {
                            label_search_code.text = initSearchFriendCode;
                        }
                        else if (s.Length < 9)
                        {
                            label_search_code.text = initSearchFriendCode;
                            SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("フレンドコードが短すぎます", null);
                        }
                        else
                        {
                            searchFriendCode = s;
                            label_search_code.text = Utility.convertFriendCode(s);
                        }
                    }
                    else
                    {
                        label_search_code.text = searchFriendCode;
                    }
                },
                TouchScreenKeyboardType.NumberPad);
        }
        );

        btn_search_code.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            // searchFriendCode stays an empty string until a full-length code has been confirmed.
            if (searchAction != null)
            {
                searchAction(searchFriendCode);
            }
        }
        );
    }

    public void SetInfo()
    {
        LoadList();
    }

    private void LoadList()
    {
        // The flag keeps the list from being built twice, since rows are added to recentView and
        // recentFriendObjects without clearing either.
        if (loadList)
        {
            return;
        }


        loadList = true;


        // Sorting a new list leaves Friend.Instance.recentBattleList in its own order; comparing
        // d2 to d1 puts the latest _created first, and DateTime.Parse throws FormatException on an
        // unparsable timestamp.
        List<KeyValuePair<int, Friend.FriendData>> sortList = new List<KeyValuePair<int, Friend.FriendData>>(Friend.Instance.recentBattleList);
        sortList.Sort((d1, d2) =>
        {
            return System.DateTime.Compare(System.DateTime.Parse(d2.Value._created), System.DateTime.Parse(d1.Value._created));
        });

        foreach (var item in sortList)
        {
            var copy = item.Value;

            // The lookup counts as found only when its userId is above zero; otherwise both
            // statuses are set to NONE.
            Friend.FriendData friendData = Friend.Instance.GetFriend(item.Key);

            // 最近遊んだプレイヤーのリストでは、友達になった、もしくはブロックした情報しか持っていないため、他の情報についてはFriend.Instance.GetFriendから与える
            if (friendData.userId > 0)
            {
                copy.UpdateRecentData(friendData.friendStatus, friendData.blockStatus);
            }
            else
            {
                copy.UpdateRecentData(GameConst.FRIEND_STATUS.NONE, GameConst.BLOCK_STATUS.NONE);
            }


            // Each row is created with this dialog's GameObject as owner and indexed by its key so
            // UpdateFriendStatus can reach it.
            recentFriendObjects.Add(item.Key, (FriendObject)recentView.CreateDataObject(this.gameObject, copy));
        }

        recentView.UpdateScrollbars();
    }

    public void UpdateFriendStatus()
    {
        // Friend data is refreshed first so every row reads the new statuses when it updates.
        Friend.Instance.UpdateRecentBattleDataStatus();

        foreach (var item in recentFriendObjects.Values)
        {
            item.UpdateFriendStatus();
        }
    }

    /// <summary>
    /// 選択
    /// </summary>
    /// <param name="friendObject"></param>
    void OnTapFriendSelect(FriendObject friendObject)
    {
        if (recentAction != null)
        {
            recentAction(friendObject.orgData);
        }
    }
}
