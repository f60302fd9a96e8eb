/*
 * Builds a grid of coming-out choice panels on the first open, reuses them on later opens, and
 * leaves the slide-in and slide-out board to RoomSelectController. OpenComingOutBoard fills
 * loadedCOs, shows infoPanel and opens the board. A tap closes the board and, for a positive id,
 * sends that id to the stored message target.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CO選択コントローラ
/// </summary>
public class CoController : RoomSelectController
{
    [SerializeField]
    private ComingOut prefabCO;
    [SerializeField]
    private UIPanel infoPanel;

    private Dictionary<int, ComingOut> loadedCOs = new Dictionary<int, ComingOut>();

    /**
     * CO選択ボードを開く
     */
    public void OpenComingOutBoard(GameObject messageTarget, int[] rules, int[] coCharaIds)
    {
        // CO一覧の生成
        if (loadedCOs.Count == 0)
        {
            // Panels are built only while loadedCOs is empty, so ids passed on later calls are
            // ignored and the first set stays. Id 1 is skipped, and a repeated id is built once.
            foreach (int id in coCharaIds)
            {
                // 無しは不要
                if (id == 1)
                    continue;
                // 既に生成しているものはスキップ
                if (loadedCOs.ContainsKey(id))
                    continue;
                ComingOut newPanel = null;
                // 問題無ければ生成
                newPanel = Instantiate(prefabCO);
                int count = loadedCOs.Count;
                newPanel.transform.parent = selectRoot;
                newPanel.transform.localScale = Vector3.one;
                // Five panels per row, 120 apart and 160 down: the eighth panel (count 7) sits at
                // x 0, y -225.
                newPanel.transform.localPosition = Vector3.right * (-240 + 120 * (count % 5)) + Vector3.down * (65 + 160 * (count / 5));
                newPanel.Set(gameObject, id);
                newPanel.GetComponent<NGUIDragScrollView>().scrollView = selectScroll;
                newPanel.gameObject.SetActive(true);
                loadedCOs.Add(id, newPanel);
            }
        }

        infoPanel.gameObject.SetActive(true);
        OpenSelectBoard(messageTarget);
    }

    /**
     * CO選択ボードを閉じる
     */
    protected override void CallCloseSelectBoard()
    {
        infoPanel.gameObject.SetActive(false);
        CloseSelectBoard("CallCloseCOBoard");
    }

    /**
     * CO選択
     */
    private void OnTapComingOutSelect(ComingOut pushButton)
    {
        if (!enableSelect)
            return;
        // The selection message goes out at once, while the close message from the base class
        // follows only when the close tween ends.
        CallCloseSelectBoard();
        if (pushButton.coCharaId > 0)
            messageTarget.SendMessage("CallSelectCOBoard", pushButton.coCharaId);
    }
}
