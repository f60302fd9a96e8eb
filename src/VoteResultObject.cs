/*
 * Draws one vote target's row, with name, icon, total vote count and a grid of voter icons, and
 * animates it in. SetInfos fills the row and hides its parts; the first voter uses the template
 * icon and further voters take pooled or cloned icons. Show then pops in the target icon, the
 * voter icons in sequence and finally the name and count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VoteResultObject : MonoBehaviour {

    // 対象
    [SerializeField] Transform targetName;
    [SerializeField] UILabel label_name;
    [SerializeField] GameObject targetIcon;
    [SerializeField] Texture2D icon_default;

    // 得票数
    [SerializeField] Transform targetCount;
    [SerializeField] UILabel text_count;

    // 投票者アイコン
    [SerializeField] GameObject icon_voter;



    int targetUserId;

    // 管理系
    List<GameObject> viewLists = new List<GameObject>();
    List<GameObject> poolLists = new List<GameObject>();

    /// <summary>
    /// Sum of the per-voter values, not the number of voters; e.g. {7:1, 9:2} gives 3 votes shown
    /// by two icons.
    /// </summary>
    public int voteCount { get; private set; }

    // セットアップ
    public void SetInfos(int targetUserId, Dictionary<int, int> voteUsers, bool showVoteUser) {

        // ステータスセット
        this.targetUserId = targetUserId;
        label_name.text = UserLocalUser.Instance.GetData(targetUserId).playerName;
        // The target's own icon is always the real one; only voter icons depend on showVoteUser.
        targetIcon.transform.Find("Icon").GetComponent<UITexture>().mainTexture = UserLocalUser.Instance.GetIcon(targetUserId);

        // Parts start hidden so Show can reveal them; texAnime turns the icon back on.
        targetIcon.gameObject.SetActive(false);
        targetName.gameObject.SetActive(false);
        targetCount.gameObject.SetActive(false);


        // 初期化
        for ( int ii=0; ii<viewLists.Count; ii++ ) {
            // Same pooling as the result list: clones and reused icons go back to the pool, the
            // template icon never does.
            viewLists[ii].gameObject.SetActive(false);
            poolLists.Add(viewLists[ii]);
        }
        viewLists.Clear();

        int count = 0;
        voteCount = 0;
        int voterCount = voteUsers.Count;

        foreach (int key in voteUsers.Keys) {

            GameObject view = null;
            if ( count == 0 ) {
                // count is the voter's position in dictionary enumeration order, which decides the
                // grid slot below.
                view = icon_voter;
            } else {
                if ( poolLists.Count > 0 ) {
                    view = poolLists[0];
                    poolLists.RemoveAt(0);
                } else {
                    view = GameObject.Instantiate(icon_voter, icon_voter.transform.parent);
                    view.gameObject.layer = icon_voter.gameObject.layer;
                    view.transform.localScale = Vector3.one;
                }
                viewLists.Add(view);
            }
            if ( showVoteUser ) {
                view.transform.Find("Icon").GetComponent<UITexture>().mainTexture = UserLocalUser.Instance.GetIcon(key);
            } else {
                // With showVoteUser false every voter gets the same default texture, so voters
                // cannot be told apart.
                view.transform.Find("Icon").GetComponent<UITexture>().mainTexture = icon_default;
            }
            view.gameObject.SetActive(false);

            // 投票者数によってアイコンの大きさを変える
            if ( voterCount <= 10 ) {
                // Icons shrink as voters grow: 0.4 up to 10 voters, 0.3 up to 14, 0.25 beyond.
                view.transform.localScale = Vector3.one * 0.4f;
            } else if ( voterCount <= 14 ) {
                view.transform.localScale = Vector3.one * 0.3f;
            } else {
                view.transform.localScale = Vector3.one * 0.25f;
            }

            // 並び方を変える
            if ( voterCount <= 5 ) {
                // Up to 5 voters form one row 72 apart from x -60; e.g. the fifth voter (count 4)
                // sits at x 228, y -75.
                view.transform.localPosition = Vector3.right * (-60f + 72f * count) + Vector3.down * 75f;
            } else if ( voterCount <= 10 ) {
                // 6 to 10 voters use rows of 5; e.g. count 7 gives column 2 and row 1, so x 84 and
                // y -112.
                view.transform.localPosition = Vector3.right * (-60f + 72f * (count % 5)) + Vector3.down * (40f + 72f * (count / 5));
            } else if ( voterCount <= 14 ) {
                // 11 to 14 voters use rows of 7 spaced 55, larger groups rows of 7 spaced 44, each
                // new row lower by that spacing.
                view.transform.localPosition = Vector3.right * (-80f + 55f * (count % 7)) + Vector3.down * (47f + 55f * (count / 7));
            } else {
                view.transform.localPosition = Vector3.right * (-80f + 44f * (count % 7)) + Vector3.down * (31f + 44f * (count / 7));
            }

            count++;
            voteCount += voteUsers[key];
        }

        // Total votes followed by the vote unit label.
        text_count.text = voteCount + "票";

        
        // Resets the depth through NGUIParent; VoteResultLocal later pushes shown rows back with
        // AddDepth(50).
        GetComponent<NGUIParent>().initParentDepth();

    }

    public void AddDepth(int addDepth) {
        GetComponent<NGUIParent>().changeParentDepth(addDepth);
    }

    // 詳細表示アニメ
    public IEnumerator Show() {

        // 対象アイコン
        yield return StartCoroutine(texAnime(targetIcon));
        // The target icon animation is awaited; voter icons below are only started, 0.1 seconds
        // apart, so their animations overlap.
        yield return new WaitForSeconds(0.2f);

        // 投票者アイコン
        StartCoroutine(texAnime(icon_voter));

        yield return new WaitForSeconds(0.1f);

        // 投票者アイコン翌々
        for ( int ii=1; ii<=viewLists.Count; ii++ ) {
            // icon_voter was started above, so this loop covers only the voters after the first.
            StartCoroutine(texAnime(viewLists[ii-1]));
            yield return new WaitForSeconds(0.1f);
        }

        // 待つ
        yield return new WaitForSeconds(0.5f);

        // 名前表示 & カウントlabel
        targetName.gameObject.SetActive(true);
        targetCount.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        
    }
    
    /// <summary>
    /// Pops an icon in over 0.35 seconds: it starts at 1.5 times its scale, 30 units higher and at
    /// alpha 0.1, then eases back with a quad-out curve; needs a child named Icon with a UITexture.
    /// </summary>
    IEnumerator texAnime(GameObject target) {

        UITexture targetTex = target.transform.Find("Icon").GetComponent<UITexture>();

        Vector3 posOrg = target.transform.localPosition;
        Vector3 scaleOrg = target.transform.localScale;
        float time = 0.35f;
        float scaleOffset = 1.5f;
        float posOffset = 30f;
        target.transform.localScale = scaleOrg * scaleOffset;
        target.transform.localPosition = Utility.setVectorY(target.transform.localPosition, posOrg.y + posOffset);
        targetTex.alpha = 0.1f;
        target.gameObject.SetActive(true);

        float startTime = Time.time;
        Vector3 srcOrg = target.transform.localPosition;

        while ( Time.time - startTime < time ) {

            // 進行度
            float progress = ( Time.time - startTime ) / time;
            float progressQuadOut = MyTween.EaseQuadOut(0f, 1f, progress);

            // 座標更新
            target.transform.localScale = Vector3.Lerp(scaleOrg * scaleOffset, scaleOrg, progressQuadOut);
            target.transform.localPosition = Vector3.Lerp(srcOrg, posOrg, progressQuadOut);
            // Alpha follows time linearly, not the eased curve; halfway it is 0.55.
            targetTex.alpha = 1f * progress + 0.1f * (1f - progress);

            yield return null;
        }

        // Exact final values are set after the loop, since the last frame usually stops short of
        // progress 1.
        target.transform.localScale = scaleOrg;
        target.transform.localPosition = posOrg;
        targetTex.alpha = 1f;
    }

}
