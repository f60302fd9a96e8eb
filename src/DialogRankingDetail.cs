/*
 * Shows one user's icon, display name and record lists in a scrolling dialog. OverStart saves the
 * starting Y positions of the root and the offset transform. SetInfo restores them, stops the
 * scroll view's spring, clears its clip offset, fills in the user's ranking entry and rebuilds the
 * records through JrUtility, which reuses entry objects. OpenDialog refreshes the scrollbars once
 * the base open has run.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// ランキングのフレンド戦績用ダイアログ
/// </summary>
public class DialogRankingDetail : DialogBase {
    #region Inspector

    /// <summary>
    /// ユーザーアイコン
    /// </summary>
    [SerializeField]
    UITexture ownUserIcon;

    /// <summary>
    /// ユーザーの名前
    /// </summary>
    [SerializeField]
    UILabel ownUserName;

    /// <summary>
    /// 見る用のルートオブジェクト
    /// </summary>
    [SerializeField]
    Transform rootRecord;

    /// <summary>
    /// スクロールビューに使う、上下幅を合わせるための透明なトランスフォーム
    /// </summary>
    [SerializeField]
    Transform scrollOffset;

    /// <summary>
    /// スクロールビューのスクロール領域
    /// </summary>
    [SerializeField]
    NGUIScrollView scrollViewRecord;

    /// <summary>
    /// スクロールビューの終了位置まで
    /// </summary>
    [SerializeField]
    Transform tailRecord;

    /// <summary>
    /// 戦績を表示する部分の源泉となるプレハブ
    /// </summary>
    [SerializeField]
    RecordObject prefab_recordObject;

    /// <summary>
    /// 編集用のルートオブジェクト：総合戦績
    /// </summary>
    [SerializeField]
    Transform rootRecordTotalList;

    /// <summary>
    /// ランキング用のルートオブジェクト：[世界ランキング]
    /// </summary>
    [SerializeField]
    Transform rootRecordWorldList;

    /// <summary>
    /// ランキング用のキーワードランキング
    /// </summary>
    [SerializeField]
    Transform rootRecordKeywordList;

    /// <summary>
    /// ランキング用のルートオブジェクト：[フレンドランキング]
    /// </summary>
    [SerializeField]
    Transform rootRecordFriendList;

    #endregion

    /// <summary>
    /// Y positions saved in OverStart; SetInfo restores them on every call, so each user's records
    /// start unscrolled.
    /// </summary>
    float initOfsScroll;
    float initRootScroll;
    /// <summary>
    /// Record objects now shown and spares kept for reuse, both handed to
    /// JrUtility.createRecordViews.
    /// </summary>
    List<RecordObject> viewObjects = new List<RecordObject>();
    List<RecordObject> poolObjects = new List<RecordObject>();

    protected override void OverStart() {
        initRootScroll = rootRecord.transform.localPosition.y;
        initOfsScroll = scrollOffset.transform.localPosition.y;
    }

    /// <summary>
    /// ダイアログの描画を行う
    /// </summary>
    /// <param name="targetUserId">ユーザのID</param>
    public void SetInfo(int targetUserId) {
        // Stops the spring motion, then resets the offset, the root and the clip offset to their
        // starting values before the records are rebuilt.
        scrollViewRecord.GetComponent<NGUIScrollView>().DisableSpring();
        scrollOffset.transform.localPosition = Utility.setVectorY(scrollOffset.transform.localPosition, initOfsScroll);
        // The root takes the scroll view's X and Z together with the saved Y.
        rootRecord.transform.localPosition = Utility.setVectorY(scrollViewRecord.transform.localPosition, initRootScroll);
        scrollViewRecord.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        // UI要素のセット
        Ranking.RankingData rankingData = Ranking.Instance.GetRankingData(targetUserId);
        // Icon and name come from the ranking entry for the user; the icon call gets the entry's
        // friend status and false.
        IconManager.Instance.GetIcon(targetUserId, rankingData.friendStatus, ownUserIcon, false);
        ownUserName.text = Utility.getViewName(rankingData.userName, rankingData.deviceName, rankingData.nameStatus);

        // 戦績のリスト作成
        JrUtility.createRecordViews(targetUserId,
            prefab_recordObject,
            rootRecordTotalList, rootRecordWorldList, rootRecordKeywordList, rootRecordFriendList,
            tailRecord,
            viewObjects, poolObjects);
    }

    /// <summary>
    /// Scrollbars are refreshed after the base open logic has run.
    /// </summary>
    public override void OpenDialog() {
        base.OpenDialog();
        scrollViewRecord.UpdateScrollbars();
    }
}
