/*
 * Shows vote results as a vertical list of per-target rows that appear one by one. SetResult must
 * run first: it hides and pools the previous rows, then fills one row per target, using the
 * template row for the first and pooled or cloned rows for the rest. ShowResult reveals rows from
 * fewest to most votes, sliding rows already shown downward so each new row takes the top, enables
 * scrolling, waits for the next button and hides everything again.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class VoteResultLocal : MonoBehaviour {

    // Title
    [SerializeField] Transform titleObject;
    [SerializeField] Transform titleObjectOther;

    // スクロール
    [SerializeField] UIPanel showPanel;
    [SerializeField] BoxCollider2D scrollCollider;
    [SerializeField] Transform tail;

    // 決定ボタン
    [SerializeField] MyInputDetector btn_next;

    // ベースとなる人数表示
    [SerializeField] VoteResultObject orgVoteResultObject;

    // 管理系
    List<VoteResultObject> viewLists = new List<VoteResultObject>();
    /// <summary>
    /// Hidden rows kept for reuse; SetResult takes from the front of this list before cloning new
    /// rows.
    /// </summary>
    List<VoteResultObject> poolLists = new List<VoteResultObject>();

    /// <summary>
    /// Set true by ShowResult and cleared by the next button's second action to end its wait loop.
    /// </summary>
    bool enumWait = false;
    Vector3 initScrollPosition;

    void Awake()
    {
        // 決定ボタン登録
        btn_next.EntryTapAction(() => { }, () => { enumWait = false; });
        btn_next.gameObject.SetActive(false);

        // Titleの消去
        titleObject.gameObject.SetActive(false);
        titleObjectOther.gameObject.SetActive(false);

        // 当たり判定の消去
        scrollCollider.gameObject.SetActive(false);

        // スクロール位置記録
        initScrollPosition = showPanel.transform.localPosition;
    }

    // 配置設定
    public void SetResult(Dictionary<int, Dictionary<int, int>> voteCounts, bool showVoteUser) {

        // 初期化
        for ( int ii=0; ii<viewLists.Count; ii++ ) {
            // The template row is never in viewLists, so only clones and reused rows return to the
            // pool.
            viewLists[ii].gameObject.SetActive(false);
            poolLists.Add(viewLists[ii]);
        }
        viewLists.Clear();

        // スクロール初期化
        showPanel.transform.localPosition = initScrollPosition;
        // Panel position and clip offset go back to the state recorded in Awake, so the list
        // starts scrolled to the top.
        showPanel.clipOffset = Vector2.zero;
        tail.transform.localPosition = Vector3.zero;
        showPanel.GetComponent<NGUIScrollView>().UpdateScrollbars();


        // 1つ目はベースを使い、2つ目以降はプールか複製を使う
        int rankCount = 0;
        foreach (int targetId in voteCounts.Keys) {

            // オブジェクトセット
            VoteResultObject view = null;
            // The first target always uses the template, which stays out of viewLists because
            // ShowResult adds it on its own.
            if ( rankCount == 0 ) {
                view = orgVoteResultObject;
            } else {
                if ( poolLists.Count > 0 ) {
                    view = poolLists[0];
                    poolLists.RemoveAt(0);
                } else {
                    // A clone takes the template's parent, layer and unit scale so it lays out
                    // like the template.
                    view = GameObject.Instantiate(orgVoteResultObject, orgVoteResultObject.transform.parent);
                    view.gameObject.layer = orgVoteResultObject.gameObject.layer;
                    view.transform.localScale = Vector3.one;
                }
                viewLists.Add(view);
            }


            // 書き込み
            view.transform.localPosition = Vector3.zero;
            view.SetInfos(targetId, voteCounts[targetId], showVoteUser);
            // Rows stay hidden until ShowResult activates them in order.
            view.gameObject.SetActive(false);


            rankCount++;

        }

    }

    // 表示処理
    public IEnumerator ShowResult() {
        // 得票数順にソート
        List<VoteResultObject> showLists = new List<VoteResultObject>();
        List<VoteResultObject> showedLists = new List<VoteResultObject>();
        showLists.Add(orgVoteResultObject);
        showLists.AddRange(viewLists);
        // Ascending by voteCount, so the lowest count appears first and the highest ends at the
        // top; e.g. counts 5, 1, 3 are shown as 1, 3, 5.
        showLists.Sort((VoteResultObject o1, VoteResultObject o2) => { return o1.voteCount - o2.voteCount; });


        // Title表示
        titleObject.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        titleObjectOther.gameObject.SetActive(true);

        // ꒰⑅•ㅅ•⑅꒱✨ 表示✨꒰⑅•ㅅ•⑅꒱
        for ( int ii=0; ii<showLists.Count; ii++ ) {

            // Each row appears at the origin; first every row already shown slides down by this
            // row's height plus 10, so after counts 1, 3, 5 the list reads 5, 3, 1 from the top.
            showLists[ii].gameObject.SetActive(true);

            // [1位表示→移動] [1位移動済み表示] が [1位移動済み] [2位表示] [2位移動済み] ... [n位表示]

            // [1位表示→移動]
            if ( ii > 0 ) {
                // 1つ上の順位の高さ＋隙間
                float move = NGUIMath.CalculateRelativeWidgetBounds(showLists[ii].transform).size.y + 10f;
                // 移動
                moveObjectInList(showedLists, move, 0.3f);
                // 移動終了を待つ
                yield return new WaitForSeconds(0.45f);
            }

            yield return StartCoroutine(showLists[ii].Show());

            // Added only after its reveal, so the slide for the next row moves it too.
            showedLists.Add(showLists[ii]);

            // 余裕を与えとく
            yield return new WaitForSeconds(0.3f);

            // 見やすいように奥へ詰める
            showLists[ii].AddDepth(50);

        }

        // スクロールデータ更新
        showPanel.GetComponent<NGUIScrollView>().UpdateScrollbars();
        // スクロールの端を設定
        tail.transform.localPosition = Utility.setVectorY(tail.transform.localPosition, -NGUIMath.CalculateRelativeWidgetBounds(showPanel.transform).size.y - 20f);

        // スクロール当たり判定オン
        scrollCollider.gameObject.SetActive(true);

        // 決定ボタン表示
        btn_next.gameObject.SetActive(true);
        // The wait starts only once the button is visible; the button action set in Awake ends it.
        enumWait = true;
        while ( enumWait ) { yield return null; }
        
        // 慣性を無くす (DestoryImmediateを参照がある状態で呼ぶとどうなるかは不明)
        if ( showPanel.GetComponent<SpringPanel>() != null ) {
            // Removing the SpringPanel left by scrolling stops any inertial movement before the
            // rows are hidden.
            UnityEngine.Object.DestroyImmediate(showPanel.GetComponent<SpringPanel>());
        }


        // Title消去
        titleObject.gameObject.SetActive(false);
        titleObjectOther.gameObject.SetActive(false);

        // 表示オブジェクト非表示
        for ( int ii=0; ii<showLists.Count; ii++ ) {
            // Rows are only hidden here; they go back to the pool on the next SetResult call.
            showLists[ii].gameObject.SetActive(false);
        }

        // スクロール当たり判定オフ
        scrollCollider.gameObject.SetActive(false);

        // 決定ボタン非表示
        btn_next.gameObject.SetActive(false);

    }

    // 移動
    void moveObjectInList(List<VoteResultObject> showedLists, float move, float time) {
        
        // Every shown row moves by the same amount from its current y; a zero or negative time
        // snaps at once, otherwise a DOTween move with InOutQuart easing runs.
        for ( int ii=0; ii<showedLists.Count; ii++ ) {
            if ( time <= 0f ) {
                // 超短い時
                showedLists[ii].transform.localPosition = Utility.setVectorY(showedLists[ii].transform.localPosition, showedLists[ii].transform.localPosition.y - move);
            } else {
                // 通常
                showedLists[ii].transform.DOLocalMoveY(showedLists[ii].transform.localPosition.y - move, time).SetEase(Ease.InOutQuart);
            }
        }

    }

}
