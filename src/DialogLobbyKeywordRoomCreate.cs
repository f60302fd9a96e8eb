/*
 * Tells the player that no room exists for a keyword and offers to create one; the create button
 * calls createAction when one is set.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// 合言葉部屋作成ダイアログ
/// </summary>
public class DialogLobbyKeywordRoomCreate : DialogBase
{
    [SerializeField]
    private UILabel label_text;
    [SerializeField]
    private MyInputDetector btn_create;

    /// <summary>
    /// 部屋作成アクション
    /// </summary>
    public System.Action createAction;

    protected override void OverStart()
    {
        btn_create.EntryTapAction(() =>
        {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        },
        () =>
        {
            if (createAction != null)
            {
                createAction();
            }
        }
        );
    }

    /// <summary>
    /// The keyword sits on its own line between 「 and 」, followed by the not-found line and the
    /// create question.
    /// </summary>
    public void SetInfo(string keyword)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("合言葉");
        sb.Append("「");
        sb.Append(keyword);
        sb.AppendLine("」");
        sb.AppendLine("の屋敷が見つかりません。");
        sb.AppendLine("屋敷を作成しますか？");
        label_text.text = sb.ToString();
    }
}
