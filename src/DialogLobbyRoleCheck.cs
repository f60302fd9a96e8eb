/*
 * Lists the character IDs from TemporaryData's used-character list, sorted by ID, as tappable
 * entries in a scroll view, and reuses entry objects between calls. Tapping an entry forwards its
 * ID to openDetailAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// ロビーの「役職一覧」ダイアログ
/// </summary>
public class DialogLobbyRoleCheck : DialogBase {
    #region Inspector

    /// <summary>
    /// スクロールビュー
    /// </summary>
    [SerializeField]
    private NGUIScrollView scrollView;

    /// <summary>
    /// 適用の役職表示部
    /// </summary>
    [SerializeField]
    private DialogCharaObject charaView;

    #endregion

    /// <summary>
    /// 役職タップ時に呼ばれるコールバック
    /// </summary>
    public Action<int> openDetailAction;

    /// <summary>
    /// 可視領域外の適用の役職表示部のプール
    /// </summary>
    private List<DialogCharaObject> poolCharaView = new List<DialogCharaObject>();

    /// <summary>
    /// 可視領域の適用の役職表示部のリスト
    /// </summary>
    private List<DialogCharaObject> showCharaView = new List<DialogCharaObject>();

    /// <summary>
    /// ダイアログ情報をセットする
    /// </summary>
    /// <param name="playerNum">プレイヤー人数</param>
    public void SetInfo(int playerNum) {
        // Resets the scroll transform and the clip offset so each call starts at the top of the
        // list.
        scrollView.transform.localPosition = Vector3.zero;
        scrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;

        List<int> charaIdList = TemporaryData.Instance.usedCharaList();
        charaIdList.Sort();
        // 表示データを破棄
        foreach(DialogCharaObject item in showCharaView) {
            item.transform.localPosition = charaView.transform.localPosition;
            item.gameObject.SetActive(false);
            poolCharaView.Add(item);
        }
        showCharaView.Clear();
        //スクロールビュー内に配置
        JrUtility.createRoomDetailCharas(charaIdList, null, charaView, new Action<int>(OnTapCharaObject), showCharaView, poolCharaView, 0f, 68f);
        // Points each shown entry's drag component at this scroll view, so dragging an entry
        // scrolls the list.
        foreach(DialogCharaObject item in showCharaView) {
            item.GetComponent<NGUIDragScrollView>().scrollView = scrollView;
        }
    }

    /// <summary>
    /// 役職タップ時に呼ぶコールバック
    /// </summary>
    /// <param name="charaId">タップされた役職のID</param>
    private void OnTapCharaObject(int charaId) {
        if(openDetailAction != null) {
            openDetailAction(charaId);
        }
    }
}
