using UnityEngine;

/// <summary>
/// オプションのヘルプ用ダイアログ
/// </summary>
public class DialogOptionHelp : DialogBase {
    #region Inspector

    /// <summary>
    /// 説明テキスト
    /// </summary>
    [SerializeField]
    UILabel helpText;

    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void OverStart() {

    }

    /// <summary>
    /// データをセットする
    /// </summary>
    /// <param name="optionId">表示したい説明の番号</param>
    /// <remarks>
    /// 表示できる説明は GameConst.OPTION_HELP を参照してください
    /// </remarks>
    public void SetInfo(int optionId) {
        // optionId must be a valid index into OPTION_HELP, or the lookup throws.
        helpText.text = GameConst.OPTION_HELP[optionId];
    }
}
