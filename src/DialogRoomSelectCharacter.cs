/*
 * Shows one character in a room's character picker, with left and right buttons to step through
 * choices, a detail button and a decide button, each only forwarding its tap release to a public
 * Action the owner sets. SetInfo stores the id, shows the name sprite and character texture, or
 * the random text and tex_auto for id 0, and lays out the buttons differently for a local game and
 * a network game. A hidden toggle flips devKoibitoHope, which changes the value the decide button
 * passes, and ClearDev turns it back off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogRoomSelectCharacter : DialogBase {
  [SerializeField]
  // ヒダリボタン
  private MyInputDetector btn_left;
  // ミギボタン
  [SerializeField]
  private MyInputDetector btn_right;
  // ショウサイボタン
  [SerializeField]
  private MyInputDetector btn_detail;
  // ケッテイボタン
  [SerializeField]
  private MyInputDetector btn_decide;
  // キャラ画像
  [SerializeField]
  private UITexture tex_icon;
  // キャラ名表示
  [SerializeField]
  private UISprite label_name;
  // ランダムテキスト
  [SerializeField]
  private UISprite label_random;
  // 選択でランダム
  [SerializeField]
  private Texture2D tex_auto;
  // 左
  public Action leftAction;
  // 右
  public Action rightAction;
  // 詳細を見るアクション
  public Action<int, GameConst.CHARADETAIL_FROM> detailAction;
  // 決定
  public Action<int, int> decideAction;
  // 恋人希望ボタン
  [SerializeField]
  private MyInputDetector btn_dev_koibito;

  // キャラId
  public int charaId { get; private set; }
  // 恋人希望かどうか
  public bool devKoibitoHope = false;

  // Use this for initialization
  void Awake () {
    // Starts at 0, the random choice, so a detail or decide tap before any SetInfo reports id 0.
    this.charaId = 0;
	}

  protected override void OverStart() {
    btn_left.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.leftAction != null) {
        this.leftAction();
      }
    }
    );

    btn_right.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      if (this.rightAction != null) {
        this.rightAction();
      }
    }
    );

    btn_detail.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      if (this.detailAction != null) {
        this.detailAction(this.charaId, GameConst.CHARADETAIL_FROM.FROM_SELECT);
      }
    }
    );

    btn_decide.EntryTapAction(
      // 押した
      delegate {
    },
      // 押して離した
      delegate {
      // The decide callback gets the shown id plus 0, or plus 23 while devKoibitoHope is on; an id
      // of 0 (random) is passed as is.
      int talentUsed = 0;
      if (this.devKoibitoHope) {
        talentUsed = 23;
      }
      if (this.decideAction != null) {
        this.decideAction(this.charaId, talentUsed);
      }
    }
    );

    btn_dev_koibito.EntryTapAction(
    // 押した
    delegate {
    },
    // 押して離した
    delegate {
      // Each release flips the flag and the button's selected look together, so the two stay in
      // step.
      if (this.devKoibitoHope) {
        this.devKoibitoHope = false;
        this.btn_dev_koibito.GetComponent<NGUIButton>().SetSelected(false);
      } else {
        this.devKoibitoHope = true;
        this.btn_dev_koibito.GetComponent<NGUIButton>().SetSelected(true);
      }
    }
    );

    this.btn_dev_koibito.gameObject.SetActive(Debug.isDebugBuild && BuildConst.APP_DEBUG);
    // とりあえず開発用は隠しておく
    this.btn_dev_koibito.gameObject.SetActive(false);
  }

  /// <summary>
  /// 情報をセットする
  /// </summary>
  /// <param name="charaId"></param>
  public void SetInfo(int charaId) {
    this.charaId = charaId;

    // Id 0 shows the random text and a positive id shows the name; a negative id hides both labels
    // and falls to the else branch below, showing tex_auto.
    this.label_name.gameObject.SetActive(charaId > 0);
    this.label_random.gameObject.SetActive(charaId == 0);

    if (charaId > 0) {
      MasterCharacter.MasterCharacterData data = MasterCharacter.Instance.GetData(charaId);
      this.label_name.spriteName = GameConst.SPNAME_CHARATEXT[charaId];
      this.tex_icon.mainTexture = JrAssetBundleManager.Instance.GetCharacterTexture(charaId);
    } else {
      this.tex_icon.mainTexture = this.tex_auto;
    }

    // Local: the close button is hidden; with a real character detail sits at x -110 and decide at
    // 110, while for random detail is hidden and decide moves to x 0. Network: close, detail and
    // decide sit at -190, 0 and 190, and detail is hidden only for id 0, so decide keeps its
    // place.
    if (TemporaryData.Instance.IsLocalGame()) {
      // ローカル対戦
      this.btn_close.gameObject.SetActive(false);
      if (charaId > 0) {
        this.btn_detail.gameObject.SetActive(true);
        this.btn_detail.transform.localPosition = Utility.setVectorX(this.btn_detail.transform.localPosition, -110.0f);
        this.btn_decide.transform.localPosition = Utility.setVectorX(this.btn_decide.transform.localPosition, 110.0f);
      } else {
        this.btn_detail.gameObject.SetActive(false);
        this.btn_decide.transform.localPosition = Utility.setVectorX(this.btn_decide.transform.localPosition, 0.0f);
      }
    } else {
      // ネット対戦
      this.btn_close.gameObject.SetActive(true);
      this.btn_close.transform.localPosition = Utility.setVectorX(this.btn_close.transform.localPosition, -190.0f);
      this.btn_detail.transform.localPosition = Utility.setVectorX(this.btn_detail.transform.localPosition, 0.0f);
      this.btn_decide.transform.localPosition = Utility.setVectorX(this.btn_decide.transform.localPosition, 190.0f);
      this.btn_detail.gameObject.SetActive(charaId > 0);
    }
  }

  /// <summary>
  /// 開発用情報のクリア
  /// </summary>
  public void ClearDev() {
    // Resets both the flag and the toggle's look, the same state a second tap of the toggle would
    // leave.
    this.devKoibitoHope = false;
    this.btn_dev_koibito.GetComponent<NGUIButton>().SetSelected(false);
  }
}
