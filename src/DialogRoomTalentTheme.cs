using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// お題ダイアログ
/// </summary>
public class DialogRoomTalentTheme : DialogBase {
  // お題の文
  [SerializeField]
  private UILabel label_theme;

  // 閉じるボタンは使用不可
  protected override void OverStart() {
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="theme"></param>
  public void SetInfo(string theme, bool isClear) {
    // The theme is wrapped in brackets under a header line. A cleared theme adds a CLEAR! line.
    this.label_theme.text = "お題\n【" + theme + "】";
    if (isClear) {
      this.label_theme.text += "\nCLEAR!";
    }
  }
}
