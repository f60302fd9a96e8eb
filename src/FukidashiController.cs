/*
 * Builds one speech-bubble choice per key of the MasterFukidashi list on the first open, keeps
 * them for later opens, and relies on RoomSelectController for the slide-in and slide-out board. A
 * tap closes the board and, for a positive id, sends it to the message target given when the board
 * opened.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 吹き出しコントローラ
/// </summary>
public class FukidashiController : RoomSelectController
{
    [SerializeField]
    private FukidashiSelect prefabFukidashi;
    [SerializeField]
    private UIPanel infoPanel;

    private Dictionary<int, FukidashiSelect> loadedFukidashis = new Dictionary<int, FukidashiSelect>();

    //--------------------------------------------------
    // パブリック関数
    //--------------------------------------------------
    public void OpenFukidashiBoard(GameObject messageTarget)
    {
        // Unlike the coming-out board, no id is skipped here. The list is built once and is not
        // refreshed if the master keys change later.
        if (loadedFukidashis.Count == 0)
        {
            foreach (int fukidashiId in MasterFukidashi.Instance.GetKeyList())
            {
                if (loadedFukidashis.ContainsKey(fukidashiId))
                    continue;
                //問題無ければ生成
                FukidashiSelect newFukidashi = null;
                newFukidashi = Instantiate(prefabFukidashi);
                int count = loadedFukidashis.Count;
                newFukidashi.transform.parent = selectRoot;
                newFukidashi.transform.localScale = Vector3.one;
                // This uses the same five-column grid: count 4 ends the first row at x 240, y -65,
                // and count 5 starts the next row at x -240, y -225.
                newFukidashi.transform.localPosition = Vector3.right * (-240 + 120 * (count % 5)) + Vector3.down * (65 + 160 * (count / 5));
                newFukidashi.Set(gameObject, fukidashiId);
                newFukidashi.GetComponent<NGUIDragScrollView>().scrollView = selectScroll;
                newFukidashi.gameObject.SetActive(true);
                loadedFukidashis.Add(fukidashiId, newFukidashi);
            }
        }

        infoPanel.gameObject.SetActive(true);
        OpenSelectBoard(messageTarget);
    }

    protected override void CallCloseSelectBoard()
    {
        infoPanel.gameObject.SetActive(false);
        CloseSelectBoard("CallCloseFukidashiBoard");
    }

    private void OnTapFukidashiSelect(FukidashiSelect pushButton)
    {
        if (!enableSelect)
            return;
        CallCloseSelectBoard();
        if (pushButton.fukidashiId > 0)
            messageTarget.SendMessage("CallSelectFukidashiBoard", pushButton.fukidashiId);
    }
}
