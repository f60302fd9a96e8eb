/*
 * Runs the title screen: it may refresh master data, preloads the textures for every master
 * character, plays or skips the boot logo and snowstorm intro, and then loops a snowstorm effect.
 * With no user id while online it goes through user creation or account transfer before
 * CommonExec, which wires the menu buttons and shows pending news, messages, gifts, questionnaire,
 * review and NG notices in turn. Server calls become sequential waits: the shared enumWait flag is
 * set before a request and cleared in its callbacks, so two such waits must not overlap. BootError
 * markers record each stage and are cleared only when CommonExec completes.
 */
using System.Collections;
using System.Text;

using UnityEngine;
using DG.Tweening;

using Zensatra;
using Zensatra.Ad;
using Zensatra.IAP;

/// <summary>
/// タイトルシーンを起動、更新しながら時間を刻むクラス
/// 更新はバンドルダウンロード、お知らせ等の確認。
/// まずはデータがすべてそろったらメニュー画面に行けるようにする。
/// </summary>
public class TitleController : SceneBehaviour {

    /// <summary>
    /// ユーザ情報の親オブジェクト
    /// </summary>
    [SerializeField]
    private Transform userInfos;
    /// <summary>
    /// アプリバージョンを表示するためのラベル
    /// </summary>
    [SerializeField]
    private UILabel label_appVersion;
    /// <summary>
    /// ユーザー名を表示するためのラベル
    /// </summary>
    [SerializeField]
    private UILabel label_userName;
    /// <summary>
    /// ユーザー名を変更するためのボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_changeName;
    /// <summary>
    /// ユーザーアイコンを表示するためのテクスチャ
    /// </summary>
    [SerializeField]
    private UITexture tex_userIcon;
    /// <summary>
    /// ユーザーアイコンを変更するためのボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_changeIcon;
    /// <summary>
    /// ライフ情報のエリア
    /// </summary>
    [SerializeField]
    private Transform lifeInfos;
    /// <summary>
    /// ライフ情報表示オブジェクト
    /// </summary>
    [SerializeField]
    private LifeObject[] lifes;
    /// <summary>
    /// ライフ超過数を表示するラベル
    /// </summary>
    [SerializeField]
    private UILabel label_lifeOver;
    /// <summary>
    /// ライフ情報を表示するラベル
    /// </summary>
    [SerializeField]
    private UILabel label_lifeTime;
    /// <summary>
    /// Shows the received イイネ count, which SetTitleInfo reads from Param's GOOD_NUM_RECEIVE value.
    /// </summary>
    [SerializeField]
    private UILabel label_good;
    /// <summary>
    /// ゲームを開始するためのボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_start;

    /// <summary>
    /// フッターエリア
    /// </summary>
    [SerializeField]
    private Transform footer;
    /// <summary>
    /// ログボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_log;
    /// <summary>
    /// ショップボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_shop;
    /// <summary>
    /// フレンドボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_friend;
    /// <summary>
    /// 戦績ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_record;
    /// <summary>
    /// オプションボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_option;

    /// <summary>
    /// Opens the ranking scene only when online; CommonExec turns it off through
    /// NGUIButton.SetActive while playing offline.
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_ranking;

    /// <summary>
    /// SetTitleInfo shows this marker only while Friend's should-check list has at least one entry.
    /// </summary>
    [SerializeField]
    private Transform icon_friendEx;

    /// <summary>
    /// ゲームセレクトパネル
    /// </summary>
    [SerializeField]
    private UIPanel panel_game_select;
    /// <summary>
    /// ゲームセレクトクローズボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_game_close;
    /// <summary>
    /// ゲームセレクトネットワークボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_game_network;
    /// <summary>
    /// ゲームセレクト対面ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_game_local;

    /// <summary>
    /// ゲームセレクトネットワークパネル
    /// </summary>
    [SerializeField]
    private UIPanel panel_game_select_network;
    /// <summary>
    /// ネットワークセレクトクローズボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_close;
    /// <summary>
    /// スタートボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_start;
    /// <summary>
    /// ゲームセレクトボタン左
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_left;
    /// <summary>
    /// ゲームセレクトボタン右
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_right;
    /// <summary>
    /// ゲームセレクトボタン世界
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_world;
    /// <summary>
    /// ゲームセレクトボタンフレンド
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_friend;
    /// <summary>
    /// ゲームセレクトボタン合言葉
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_network_keyword;

    /// <summary>
    /// ライフタイプ生表示 世界
    /// </summary>
    [SerializeField]
    private Transform trn_btn_game_network_Life;
    /// <summary>
    /// フリータイプ生表示 世界
    /// </summary>
    [SerializeField]
    private Transform trn_btn_game_network_Free;
    /// <summary>
    /// フリータイプ終了表示 世界
    /// </summary>
    [SerializeField]
    private UILabel label_btn_game_network_Free_term;
    /// <summary>
    /// ロールタイプ生表示 対面
    /// </summary>
    [SerializeField]
    private Transform trn_btn_game_local_Role;
    /// <summary>
    /// ライフタイプ生表示 対面
    /// </summary>
    [SerializeField]
    private Transform trn_btn_game_local_Life;
    /// <summary>
    /// フリータイプ生表示 対面
    /// </summary>
    [SerializeField]
    private Transform trn_btn_game_local_Free;
    /// <summary>
    /// フリータイプ終了表示 対面
    /// </summary>
    [SerializeField]
    private UILabel label_btn_game_local_Free_term;

    /// <summary>
    /// 広告ボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_ad;
    /// <summary>
    /// 広告確認ダイアログ
    /// </summary>
    [SerializeField]
    private DialogConfirmReward dialog_confirmReward;

    /// <summary>
    /// The network-mode card currently centred on the network panel. MoveMenuButton changes it only
    /// after its half-second slide ends, and it is saved to UserStatus.titleGameSelect as a byte
    /// when the player starts from or closes the panel.
    /// </summary>
    private GAMESELECT currentGameSelect;
    /// <summary>
    /// True while MoveMenuButton runs, so arrow taps, swipes and releases during a slide are
    /// ignored instead of starting a second slide.
    /// </summary>
    private bool isGameSelectMoved;
    /// <summary>
    /// Values are persisted by casting to byte, so their order must not change: WORLD is 0, FRIEND
    /// 1 and KEYWORD 2. Only these three have a card on the network panel.
    /// </summary>
    private enum GAMESELECT {
        WORLD,
        FRIEND,
        KEYWORD,
        LOCAL,
        ZENSATRA,
        MAX
    };


    /// <summary>
    /// ユーザーがまだいないとき作成を促すダイアログ
    /// </summary>
    [SerializeField]
    private DialogCreateUser dialog_createUser;
    /// <summary>
    /// アカウント引き継ぎダイアログ
    /// </summary>
    [SerializeField]
    private DialogTransfer dialog_transfer;
    /// <summary>
    /// アイコン選択ダイアログ
    /// </summary>
    [SerializeField]
    private DialogChangeIcon dialog_changeIcon;

    /// <summary>
    /// お客様コード表示ダイアログ
    /// </summary>
    [SerializeField]
    private DialogConfirmCode dialog_confirmCode;

    /// <summary>
    /// お知らせ表示ダイアログ
    /// </summary>
    [SerializeField]
    private DialogNews dialog_news;

    /// <summary>
    /// メッセージ表示ダイアログ
    /// </summary>
    [SerializeField]
    private DialogMessages dialog_message;

    /// <summary>
    /// プレゼント表示ダイアログ
    /// </summary>
    [SerializeField]
    private DialogGift dialog_gift;

    /// <summary>
    /// アンケートダイアログ
    /// </summary>
    [SerializeField]
    private DialogQuestionnaire dialog_questionnaire;

    /// <summary>
    /// レビューダイアログ
    /// </summary>
    [SerializeField]
    private DialogReview dialog_review;

    /// <summary>
    /// ネットワーク注意ダイアログ
    /// </summary>
    [SerializeField]
    private DialogBase dialog_networkAttension;

    /// <summary>
    /// マナー注意ダイアログ
    /// </summary>
    [SerializeField]
    private DialogMannerAttension dialog_mannerAttension;

    /// <summary>
    /// NG名前警告ダイアログ
    /// </summary>
    [SerializeField]
    private DialogBase dialog_confirmNgName;
    /// <summary>
    /// NG画像警告ダイアログ
    /// </summary>
    [SerializeField]
    private DialogConfirmNgIcon dialog_confirmNgIcon;

    /// <summary>
    /// 起動アニメーションスキップボタン
    /// </summary>
    [SerializeField]
    private MyInputDetector btn_skip_anime;

    /// <summary>
    /// Parent of the title logos. BootAnime enables its Animator and then shrinks and moves it;
    /// EndAnime sets it straight to the small corner pose.
    /// </summary>
    [SerializeField]
    private Transform logos;
    /// <summary>
    /// Static logo, made visible by EndAnime when the intro is skipped or not played.
    /// </summary>
    [SerializeField]
    private UITexture logoMain;
    /// <summary>
    /// Black overlay. BootAnime fades it from 0.01 to 0.9 alpha before the sequenced logo starts,
    /// then hides it one frame after Play.
    /// </summary>
    [SerializeField]
    private UITexture logoBlack;
    /// <summary>
    /// Frame-sequence logo. Its bundle is loaded before the intro, and BootAnime polls isEnd to
    /// know when it has finished.
    /// </summary>
    [SerializeField]
    private SequencedTexture sequencedLogoAnime;
    /// <summary>
    /// Full-screen snow texture. The intro fades its alpha down from 1, and SnowStorm then drives
    /// it from noise.
    /// </summary>
    [SerializeField]
    private UITexture bg_snowstrom;
    /// <summary>
    /// Wind strength follows the snow: 2000 at the start of the intro and 10 to 20 in the loop.
    /// SnowStorm switches the zone off whenever its alpha is at or below the threshold.
    /// </summary>
    [SerializeField]
    private UnityEngine.WindZone windZone;
    /// <summary>
    /// Burst particles; SnowStorm emits 100 of them on each tick whose alpha exceeds the threshold.
    /// </summary>
    [SerializeField]
    private UnityEngine.ParticleSystem psSnowPower;
    /// <summary>
    /// Intro-only snow particles. They are enabled at boot and turned off once the fade-out reaches
    /// 0.5 alpha or the intro is skipped.
    /// </summary>
    [SerializeField]
    private UnityEngine.Transform psSnowStages;

    /// <summary>
    /// Position and scale the logo settles into after the intro. BootAnime tweens to them over 1.5
    /// seconds and EndAnime assigns them at once, so the animated and skipped paths end in the same
    /// pose.
    /// </summary>
    private static readonly UnityEngine.Vector3 logoSmallPosition = new UnityEngine.Vector3(-178f, 345f, 0f);
    private static readonly UnityEngine.Vector3 logoSmallScale = new UnityEngine.Vector3(0.5f, 0.5f, 0f);
    // 吹雪アニメ係数
    private float perlinx;
    /// <summary>
    /// Noise sample coordinates. EndExecStart seeds both at random between 0 and perlinRate, and
    /// SnowStorm only ever advances perlinx, so each visit walks a different line through the
    /// noise.
    /// </summary>
    private float perliny;
    /// <summary>
    /// Scales the per-tick noise step: 0.01 × 2 = 0.02 per tick, which is 0.4 noise units per
    /// second with a 0.05 second tick.
    /// </summary>
    private float perlinRate = 2f;
    /// <summary>
    /// Gain applied to the part of the snow alpha above 0.45. For example, 0.6 is shown as (0.6 −
    /// 0.45) × 1.7 + 0.45 = 0.705.
    /// </summary>
    private float bgAlphaPower = 1.7f;
    /// <summary>
    /// Seconds between SnowStorm ticks.
    /// </summary>
    private float refleshRate = 0.05f;

    // ユーザー情報、フッター、ライフ情報の初期位置
    private float userInfosInitPosition;
    /// <summary>
    /// Resting y positions saved in LateExecStart. BootAnime, SkipAnime, EndAnime and
    /// CommonExecAfterCreateUser all return the panels to these values.
    /// </summary>
    private float footerInitPosition;
    private float lifeInitPosition;


    /// <summary>
    /// 吹雪アニメ
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator SnowStorm() {
        // While start is true the storm ramps in. Alpha rises from 0 by 0.001 plus
        // Utility.getRandom(0, 0.01f) per tick until it reaches the noise value at the current
        // point, so the storm fades in rather than jumping to its first sample.
        bool start = true;
        // begin
        float alpha = 0f;
        // Alpha above this enables the wind zone and emits burst particles; at or below it, the
        // zone is switched off.
        float threshold = 0.55f;
        // Noise step per tick: 0.02 with perlinRate 2.
        float add = 0.01f * this.perlinRate;
        int i = 0;
        // Loops until the coroutine is stopped or its behaviour is destroyed or deactivated.
        while (true) {
            if (start) {
                var t = Mathf.PerlinNoise(perlinx, perliny);
                // perlinx does not move during the ramp, so the target stays fixed. When the ramp
                // reaches the target, alpha snaps to it and the first step along the noise is
                // taken.
                if (alpha >= t) {
                    alpha = t;
                    start = false;
                    ++i;
                    perlinx += add;
                }
                // This increment also runs in the tick that ends the ramp, so that tick's alpha
                // sits slightly above the noise value. From the next tick on, noise is read
                // directly.
                alpha += Utility.getRandom(0, 0.01f) + 0.001f;
            } else {
                alpha = Mathf.PerlinNoise(perlinx, perliny);
                ++i;
                perlinx += add;
            }
            var bgAlpha = alpha;
            // Only the part above 0.45 is stretched. Alpha 0.3 stays 0.3, while 0.7 becomes (0.7 −
            // 0.45) × 1.7 + 0.45 = 0.875. Any alpha above about 0.774 maps past 1.
            if (bgAlpha >= 0.45f) {
                bgAlpha = (alpha - 0.45f) * bgAlphaPower + 0.45f;
            }
            bg_snowstrom.alpha = bgAlpha;
            // Wind goes from 10 to 20 as alpha goes from 0 to 1; for example, alpha 0.6 gives 16.
            windZone.windMain = 10 + 10 * alpha;
            windZone.gameObject.SetActive(alpha > threshold);
            if (alpha > threshold) {
                psSnowPower.Emit(100);
            }
            yield return new WaitForSeconds(refleshRate);
        }
    }
    /// <summary>
    /// OpenGameSelect and CloseGameSelect hand MyTween this field's name as a string, so it must
    /// keep this name. HideInInspector keeps it out of the Inspector even though it is public.
    /// </summary>
    [HideInInspector]
    public float tweenParam = 1;
    /// <summary>
    /// OpenNetworkSelect and CloseNetworkSelect give MyTween this field by name, so it must keep
    /// this name.
    /// </summary>
    [HideInInspector]
    public float tweenNetworkParam = 1;
    /// <summary>
    /// Name typed in the create-user dialog. It starts from UserStatus.name_user and is sent by
    /// CreateUser, which does not contact the server while it is null or empty.
    /// </summary>
    private string username = string.Empty;
    /// <summary>
    /// answerQuestionnaire clears this on a NONE answer or a failed send, and the iOS direct-review
    /// paths clear it too. The review prompt in CommonExec requires it to be true, so a declined
    /// questionnaire blocks the review in the same visit.
    /// </summary>
    private bool successQuestionNaire = true;

    /// <summary>
    /// 起動処理
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator LateExecStart() {
        // Each BootError stage marker records how far startup got; CommonExec clears the record
        // only at its very end.
        BootError.Instance.SetBootError(BootError.ERROR.START_TITLE);

        // 起動時にロードを出して通信開始
        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosEnable(true);
        SingletonMonoBehaviour<UIForward>.Instance.SetXHeaderActive(true);
        // The loading overlay stays up through the master fetch and texture preload. Each branch
        // below hides it before the player can act.
        Loading.Instance.Show(true, true, false);
        // Master data is fetched only when flagged, and the flag is reset right after, so later
        // visits to the title skip the fetch.
        if (TemporaryData.Instance.flagUpdateMasterData) {
            yield return StartCoroutine(_GetMaster());
            TemporaryData.Instance.flagUpdateMasterData = false;    // マスター取得したことを記録

            //アプデでのみ取得（バンドル）
            if (TemporaryData.Instance.flagUpdateResourceData || TemporaryData.Instance.res_urlList.Count > 0) {
                // When resources are also flagged or URLs are queued, the overlay is hidden and
                // control passes to the RESOURCE scene.
                Loading.Instance.Show(false, false, false);
                SceneController.instance.NextScene(SceneController.SCENE.RESOURCE);
            }
        }
        // キャラのテクスチャ事前ロード
        foreach (var charaId in MasterCharacter.Instance.GetDataKeyList()) {
            // Characters are loaded one at a time, each after the previous one finishes, so
            // startup time grows with the size of the master character list.
            yield return StartCoroutine(JrAssetBundleManager.Instance.LoadAllCharacterTexture(charaId));
        }
        BootError.Instance.SetBootError(BootError.ERROR.END_TITLE_LOADCHARA);

        // ユーザー情報、ライフ情報の初期位置退避
        this.footerInitPosition = this.footer.transform.localPosition.y;
        // Must run before the intro branch pushes the panels down by a screen height; otherwise
        // the saved positions would already include that offset.
        this.userInfosInitPosition = this.userInfos.transform.localPosition.y;
        this.lifeInitPosition = this.lifeInfos.transform.localPosition.y;

        // BGM開始
        SoundManager.PlayBGM(bgm, 0f, true);

        // タイトル情報を設定
        SetTitleInfo();
        // 広告ボタンを非表示に
        this.btn_ad.gameObject.SetActive(false);

        // 起動演出の再生
        if (TemporaryData.Instance.flagBootAnimation) {
            // A skip tap plays a sound, then SkipAnime stops BootAnime and applies the same final
            // layout that EndAnime gives the path without the intro.
            this.btn_skip_anime.EntryTapAction(
                () => {
                    SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
                },
                () => {
                    // スキップ実行
                    SkipAnime();
                });
            this.btn_skip_anime.gameObject.SetActive(true);
            // The flag is cleared as soon as the intro starts, so the next entry to the title
            // takes the else branch.
            TemporaryData.Instance.flagBootAnimation = false;

            // 吹雪アニメ用画像を強制的に配置
            this.bg_snowstrom.alpha = 1;
            // The intro starts in full storm: opaque snow, wind 2000 and the intro-only particles.
            this.windZone.windMain = 2000;
            this.windZone.gameObject.SetActive(true);
            this.psSnowStages.gameObject.SetActive(true);

            // 各種UIの初期状態を設定
            this.userInfos.transform.localPosition = Utility.setVectorY(this.userInfos.transform.localPosition, this.userInfos.transform.localPosition.y - SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight);
            this.footer.transform.localPosition = Utility.setVectorY(this.footer.transform.localPosition, this.footer.transform.localPosition.y - SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight);
            this.lifeInfos.transform.localPosition = Utility.setVectorY(this.lifeInfos.transform.localPosition, this.lifeInfos.transform.localPosition.y - SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight);
            this.btn_start.gameObject.SetActive(false);
            this.label_appVersion.gameObject.SetActive(false);

            // ロゴアニメの読み込み
            yield return StartCoroutine(this.sequencedLogoAnime.LoadBundle("img_title_logo"));
            Loading.Instance.Show(false, false, false);

            // フェードアウト完了に備えて待機
            waitFade = false;

            // Waits until Fade reports neither an active fade nor a faded state.
            while (Fade.Instance.fading || Fade.Instance.isFade()) {
                yield return null;
            }
            // Started through the string overload, because SkipAnime stops it with
            // StopCoroutine(string), which in Unity only stops coroutines that were started by
            // name.
            yield return StartCoroutine("BootAnime");
        } else {
            // Without the intro, the logo and panels are set straight to their final state.
            EndAnime();
            // フェードアウト完了に備えて待機
            waitFade = false;
            Loading.Instance.Show(false, false, false);
        }

        // Reached after the intro ends normally, or at once without it; SkipAnime calls
        // EndExecStart itself.
        EndExecStart();
    }

    /// <summary>
    /// Timeline: a 2.4 second wait and a 0.8 second black fade, then the sequenced logo plays for
    /// at least 1 second until isEnd, then the Animator runs for 2.2 seconds. After that the start
    /// button fades in over 1 second, and the logo shrink and panel slide take 1.5 seconds,
    /// followed by a 1.5 second snow fade.
    /// </summary>
    private IEnumerator BootAnime() {
        // ロゴアニメ
        {
            this.logoBlack.alpha = 0.01f;
            this.logoBlack.gameObject.SetActive(true);
            yield return new WaitForSeconds(2.4f);
            float param = 0.01f;
            float time = 0.8f;
            bool check = false;
            // DOTween drives the overlay alpha from 0.01 to 0.9 linearly over 0.8 seconds. This
            // tween is not yielded on, so its completion is polled through check.
            DOTween.To(() => param, (float p) => { logoBlack.alpha = p; }, 0.9f, time).SetEase(Ease.Linear).OnComplete(() => {
                check = true;
            });
            while (!check) yield return null;

            this.sequencedLogoAnime.Play();
            yield return null;
            this.logoBlack.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            // After the fixed one-second wait, keeps polling until the frame sequence reports its
            // end.
            while (!this.sequencedLogoAnime.isEnd) {
                yield return null;
            }
            this.logos.GetComponent<Animator>().enabled = true;
            // Holds for 3 − 0.8 = 2.2 seconds while the logo Animator runs.
            yield return new WaitForSeconds(3f - time);
        }

        // スタートボタン表示
        float animParam = 0.01f;
        // The start button fades from 0.01 to full alpha over one second through its NGUIParent.
        btn_start.gameObject.SetActive(true);
        btn_start.GetComponent<NGUIParent>().SetAlpha(animParam);
        DOTween.To(() => animParam, (float p) => { btn_start.GetComponent<NGUIParent>().SetAlpha(p); }, 1f, 1f);
        yield return new WaitForSeconds(1f);


        // ロゴを縮小して移動
        float smallTime = 1.5f;
        // The logo, footer and panels all move over the same 1.5 seconds, and the panels return to
        // the y values saved in LateExecStart.
        this.logos.transform.DOLocalMove(logoSmallPosition, smallTime);
        this.logos.transform.DOScale(logoSmallScale, smallTime);

        // 各種UIを移動
        this.footer.transform.DOLocalMoveY(this.footerInitPosition, smallTime).SetEase(Ease.OutExpo);
        // With no user yet, the user and life panels stay below the screen until
        // CommonExecAfterCreateUser brings them up after creation or transfer.
        if (UserStatus.Instance.id_user > 0) {
            this.userInfos.transform.DOLocalMoveY(this.userInfosInitPosition, smallTime).SetEase(Ease.OutExpo);
            this.lifeInfos.transform.DOLocalMoveY(this.lifeInitPosition, smallTime).SetEase(Ease.OutExpo);
        }

        // The snow fade is delayed by the 1.5 second move, and p runs from 1 down to 0.01. For
        // example, p = 0.5 gives wind 10 + 1990 × 0.5 = 1005, and the intro particles turn off
        // once p is 0.5 or below.
        float fadeTime = 1.5f;
        animParam = 1f;
        DOTween.To(() => animParam, (float p) => {
            this.bg_snowstrom.alpha = p;
            this.windZone.windMain = 10 + 1990f * p;
            this.psSnowStages.gameObject.SetActive(p > 0.5f);
        }, 0.01f, fadeTime).SetDelay(smallTime);
        // Waits the 1.5 + 1.5 = 3 seconds of shrink and fade before hiding the skip button.
        yield return new WaitForSeconds(smallTime + fadeTime);

        this.btn_skip_anime.gameObject.SetActive(false);
    }

    /// <summary>
    /// 起動演出をスキップする
    /// </summary>
    private void SkipAnime() {
        // DOTween.Clear(true) removes every DOTween tween, including any logo, panel and snow
        // tweens BootAnime has started, so none of them overwrite the values set below.
        DOTween.Clear(true);

        // Applies the state the interrupted intro would have ended in: the start button fully
        // visible, the snow nearly transparent at wind 10, and the footer back at its saved y.
        btn_start.gameObject.SetActive(true);
        btn_start.GetComponent<NGUIParent>().SetAlpha(1f);

        this.bg_snowstrom.alpha = 0.01f;
        this.windZone.windMain = 10;
        this.footer.transform.localPosition = Utility.setVectorY(this.footer.transform.localPosition, this.footerInitPosition);

        // This stop works only because LateExecStart started BootAnime by name.
        StopCoroutine("BootAnime");
        EndAnime();
        EndExecStart();
    }

    /// <summary>
    /// Final non-animated layout, shared by the path without the intro and by SkipAnime. Offline or
    /// without a user, the user and life panels are pushed one more screen height down from
    /// wherever they are; otherwise they are placed at their saved y.
    /// </summary>
    private void EndAnime() {
        // 非ログイン時はUI全体を下に移動させます。
        if (HttpConnecter.Instance.playOffline || UserStatus.Instance.id_user == 0) {
            this.userInfos.transform.localPosition = Utility.setVectorY(this.userInfos.transform.localPosition, this.userInfos.transform.localPosition.y - SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight);
            this.lifeInfos.transform.localPosition = Utility.setVectorY(this.lifeInfos.transform.localPosition, this.lifeInfos.transform.localPosition.y - SingletonMonoBehaviour<UIForward>.Instance.ScreenHeight);
        } else {
            this.userInfos.transform.localPosition = Utility.setVectorY(this.userInfos.transform.localPosition, this.userInfosInitPosition);
            this.lifeInfos.transform.localPosition = Utility.setVectorY(this.lifeInfos.transform.localPosition, this.lifeInitPosition);
        }

        // 演出関係をすべて非表示にする。ロゴサイズを小さくする。
        this.btn_skip_anime.gameObject.SetActive(false);
        // Leaves only the static logo, at full alpha and in its small corner pose, with its
        // Animator disabled.
        this.logoMain.gameObject.SetActive(true);
        this.logoBlack.gameObject.SetActive(false);
        this.sequencedLogoAnime.gameObject.SetActive(false);
        this.logos.gameObject.SetActive(true);
        this.logos.GetComponent<Animator>().enabled = false;
        this.logos.GetComponent<NGUIParent>().SetAlpha(1f);
        this.logos.transform.localPosition = logoSmallPosition;
        this.logos.transform.localScale = logoSmallScale;
        psSnowStages.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the looping storm. Then, with no user id while online, it opens the create-user flow;
    /// otherwise it goes straight to CommonExec. In the create-user flow, CommonExec runs later
    /// from CommonExecAfterCreateUser, once CreateUser or TransferUser succeeds.
    /// </summary>
    private void EndExecStart() {

        // 吹雪のアニメ設定
        perlinx = Utility.getRandom(0, perlinRate);
        // A random start in the noise field gives each visit a different storm pattern.
        perliny = Utility.getRandom(0, perlinRate);
        StartCoroutine(SnowStorm());
        this.label_appVersion.gameObject.SetActive(true);

        // ユーザー作成の流れ
        var makeUser = UserStatus.Instance.id_user == 0 && !HttpConnecter.Instance.playOffline;
        // Offline play with no user id skips creation and goes to CommonExec; EndAnime has already
        // pushed the user panels off screen in that case.
        if (makeUser) {
            this.username = UserStatus.Instance.name_user;

            // ダイアログの動作処理を設定
            dialog_createUser.changeNameAction += (name) => {
                // The name is only stored here; the server first sees it in CreateUser.
                this.username = name;
            };
            // The dialogs form a loop: the create-user dialog closes to open the icon picker or
            // the transfer dialog, and each of those leads back to it.
            dialog_createUser.changeIconAction += () => {
                dialog_createUser.CloseDialog();
                dialog_changeIcon.OpenDialog();
            };
            dialog_createUser.transferAction += () => {
                dialog_createUser.CloseDialog();
                // Cancelling the transfer reopens the create-user dialog. TransferUser detaches
                // this handler before it closes the transfer dialog after a success.
                dialog_transfer.closeAction = () => {
                    dialog_createUser.OpenDialog();
                };
                dialog_transfer.transferAction = (n, c) => {
                    StartCoroutine(TransferUser(n, c));
                };
                dialog_transfer.OpenDialog();
            };

            // Closing the create-user dialog submits it. CreateUser reopens it when the name is
            // empty or the server rejects it, so closing it again retries.
            dialog_createUser.closeAction += () => {
                StartCoroutine(CreateUser());
            };
            // initAction resets the icon in the create-user dialog, changeAction applies the
            // chosen icon, and a plain close returns with no change; all three reopen the
            // create-user dialog.
            dialog_changeIcon.initAction += () => {
                dialog_changeIcon.CloseDialog();
                dialog_createUser.InitIcon();
                dialog_createUser.OpenDialog();
            };
            dialog_changeIcon.changeAction += () => {
                dialog_changeIcon.CloseDialog();
                dialog_createUser.SetIcon();
                dialog_createUser.OpenDialog();
            };
            dialog_changeIcon.closeAction += () => {
                dialog_createUser.OpenDialog();
            };

            // 名前入力ダイアログを開く
            dialog_createUser.OpenDialog();
        }

        // デバイス情報テキストを再設定
        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition();

        // フェードを黒く
        Fade.Instance.SetColor(Color.black);

        // 通信エラーなどでシャドーを切ってたら元に戻す
        Loading.Instance.SetShadow(Loading.SHADOW.ON);

        // 作成前は抜けます
        if (!makeUser) {
            // Only existing users, or offline play without one, reach CommonExec from here.
            StartCoroutine(CommonExec());
        }

        BootError.Instance.SetBootError(BootError.ERROR.END_TITLE_EXECSTART);
    }

    /// <summary>
    /// ユーザー作成処理
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator CreateUser() {
        // A null or empty name shows a prompt and reopens the dialog without contacting the
        // server.
        if (string.IsNullOrEmpty(this.username)) {
            ForwardDialog.Instance.ShowDialog("名前を入力してください", null);
            // 名前入力ダイアログを再オープン
            this.dialog_createUser.OpenDialog();
            yield break;
        }

        // Both callbacks clear enumWait, so the wait ends on success or failure alike; the outcome
        // is then read from HttpConnecter.Instance.return_code.
        this.enumWait = true;
        this.enumSuccess = false;
        HttpConnecter.ConnectCreateUser(this.username,
            (r) => {
                this.enumWait = false;
            },
            (r, c) => {
                this.enumWait = false;
            });
        while (this.enumWait) {
            yield return null;
        }

        sb = new StringBuilder();
        // Only 200 counts as success. Codes 211, 212 and 214 add a specific line, and every
        // failure ends with the code in brackets. An unlisted code such as 500 shows just "[500]".
        switch (HttpConnecter.Instance.return_code) {
            // 成功
            case 200:
                this.enumSuccess = true;
                break;
            // ユーザー作成エラー
            // 名前未入力
            case 211:
                sb.AppendLine("一文字以上入力してください");
                break;
            // 名前が長すぎる
            case 212:
                sb.AppendLine("ユーザー名が長すぎます");
                break;
            // 禁止文字を含む
            case 214:
                sb.AppendLine("禁止文字を含んでいます");
                break;
        }
        if (!this.enumSuccess) {
            sb.Append("[");
            sb.Append(HttpConnecter.Instance.return_code);
            sb.Append("]");
            // Closing the error dialog reopens the name dialog, so the player can edit the name
            // and submit again.
            ForwardDialog.Instance.ShowDialog(sb.ToString(),
                () => {
                    this.enumWait = false;
                    // 他のエラーで帰って来たら、ダイアログを閉じて名前の入力ダイアログをひらいてしまう。。
                    this.dialog_createUser.OpenDialog();
                });
            yield break;
        }

        // 新規取得したユーザーをセットする
        IconManager.Instance.SetUserId(UserStatus.Instance.id_user);

        // 一時アイコンがあったらアイコンのアップデートへ
        if (IconManager.Instance.icon_bytes_tmp != null) {
            // Runs only when an icon was picked during creation, uploading it now that a user id
            // exists. On success it becomes the active icon and is saved under the new id. The
            // temporary copy is discarded either way.
            this.enumWait = true;
            this.enumSuccess = false;

            HttpConnecter.ConnectIconSet((r) => { this.enumWait = false; this.enumSuccess = true; }, (r, c) => { this.enumWait = false; });
            while (this.enumWait) {
                yield return null;
            }
            if (this.enumSuccess) {
                IconManager.Instance.UseTmpIcon();
                IconManager.Instance.SaveIcon(UserStatus.Instance.id_user, IconManager.Instance.icon_bytes_tmp);
            }
            // 一時保存アイコンの破棄
            IconManager.Instance.ClearTmpIcon();
        }

        // お客様コードを発行
        this.enumWait = true;
        // Requests the transfer code; both callbacks just end the wait before UserStatus is saved.
        HttpConnecter.ConnectTransferCodeGet(true,
            (r) => {
                this.enumWait = false;
            },
            (r, c) => {
                this.enumWait = false;
            });
        while (this.enumWait) {
            yield return null;
        }
        UserStatus.Instance.Save();

        SetTitleInfo();

        // お客様コードを見せて、ダイアログを閉じてもらう
        this.enumWait = true;
        // OpenConfirmCode's closeAction clears enumWait, so this loop holds until the player
        // closes the code dialog.
        OpenConfirmCode();
        while (this.enumWait) {
            yield return null;
        }

        // お客様コードの確認場所の案内
        this.enumWait = true;
        ForwardDialog.Instance.ShowDialog("お客様コードは「オプション」から\nいつでも確認できます", () => {
            this.enumWait = false;
        });
        while (this.enumWait) {
            yield return null;
        }

        // Continues with the IAP setup, which also brings the user and life panels on screen
        // before CommonExec runs.
        StartCoroutine(CommonExecAfterCreateUser());
    }

    /// <summary>
    /// ユーザー引き継ぎ時の処理
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="transferCode"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator TransferUser(string userName, string transferCode) {
        // 引き継ぎの成否を取得
        this.enumWait = true;
        // enumSuccess starts true here and only the failure callback clears it. A failed request
        // skips the code check and ends the coroutine without a message, leaving the transfer
        // dialog open for another try.
        this.enumSuccess = true;
        HttpConnecter.ConnectTransferUser(userName, transferCode,
            (r) => {
                this.enumWait = false;
            },
            (r, c) => {
                this.enumWait = false;
                this.enumSuccess = false;
            });
        while (this.enumWait) {
            yield return null;
        }

        // エラーならダイアログでメッセージを確認
        if (this.enumSuccess) {
            sb = new StringBuilder();
            // Any code other than 200 sets enumWait again, so the loop below holds until the error
            // dialog is closed. Codes 462 and 463 get specific text and the rest a generic line,
            // each followed by the bracketed code.
            switch (HttpConnecter.Instance.return_code) {
                //引き継ぎ成功
                case 200:
                    break;
                // お客様コードが存在しない
                case 462:
                    sb.AppendLine("お客様コードが存在しません");
                    this.enumWait = true;
                    this.enumSuccess = false;
                    break;
                // ユーザー名が一致しない
                case 463:
                    sb.AppendLine("ユーザー名が一致しません");
                    this.enumWait = true;
                    this.enumSuccess = false;
                    break;
                default:
                    sb.AppendLine("引き継ぎできませんでした");
                    this.enumWait = true;
                    this.enumSuccess = false;
                    break;
            }

            if (!this.enumSuccess) {
                sb.Append("[");
                sb.Append(HttpConnecter.Instance.return_code);
                sb.Append("]");
                ForwardDialog.Instance.ShowDialog(sb.ToString(),
                    () => {
                        this.enumWait = false;
                    });
            }
        }
        while (this.enumWait) {
            yield return null;
        }
        if (!this.enumSuccess) {
            yield break;
        }

        // ユーザー情報取得
        this.enumWait = true;
        // After a successful transfer, the user data, friend list and own icon are fetched in
        // order. Each wait ends on success or failure, and the icon is saved under the transferred
        // id only when data came back.
        HttpConnecter.ConnectGetUser(
            (r) => {
                this.enumWait = false;
            },
            (r, c) => {
                this.enumWait = false;
            }
        );
        while (this.enumWait) {
            yield return null;
        }

        // フレンド情報取得
        this.enumWait = true;
        HttpConnecter.ConnectFriendList(0,
            (r) => {
                this.enumWait = false;
            },
            (r, c) => {
                this.enumWait = false;
            }
        );
        while (this.enumWait) {
            yield return null;
        }

        // アイコンの取得
        this.enumWait = true;
        HttpConnecter.ConnectIconGet(UserStatus.Instance.id_user, 0, (s, v, d) => {
            if (d != null) {
                // セットしたユーザIdで保存
                IconManager.Instance.SaveIcon(UserStatus.Instance.id_user, d);
            }
            this.enumWait = false;
        });
        while (this.enumWait) {
            yield return null;
        }

        // The cancel handler that reopens the create-user dialog is detached first, so it is no
        // longer attached when the transfer dialog closes here.
        dialog_transfer.closeAction = null;
        dialog_transfer.CloseDialog();

        // 引き継いだユーザーをセットする
        IconManager.Instance.SetUserId(UserStatus.Instance.id_user);
        SetTitleInfo();

        StartCoroutine(CommonExecAfterCreateUser());
    }

    /// <summary>
    /// Shows the transfer-code dialog with the current name and code. Its closeAction clears
    /// enumWait, which CreateUser waits on, and its shot action runs _ScreenShot.
    /// </summary>
    private void OpenConfirmCode() {
        dialog_confirmCode.shotAction = () => {
            StartCoroutine(_ScreenShot());
        };
        dialog_confirmCode.closeAction = () => {
            this.enumWait = false;
        };
        dialog_confirmCode.SetInfo(UserStatus.Instance.name_user, UserStatus.Instance.code_transfer);
        dialog_confirmCode.OpenDialog();
    }

    /// <summary>
    /// ユーザー作成・引き継ぎ後の処理
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator CommonExecAfterCreateUser() {
        // Now that a user exists, the user and life panels go back to their saved y, and in-app
        // purchasing is initialised with the purchase codes MasterShop enables.
        Loading.Instance.Show(true, true, false);

        // ユーザー情報、ライフ情報の初期位置を復帰
        this.userInfos.transform.localPosition = Utility.setVectorY(this.userInfos.transform.localPosition, this.userInfosInitPosition);
        this.lifeInfos.transform.localPosition = Utility.setVectorY(this.lifeInfos.transform.localPosition, this.lifeInitPosition);

        // IAP初期化
        HttpConnecter.Instance.InAppPurchaseInit(MasterShop.Instance.enablePurchaseCodeList());

        // Waits half a second before polling IAPManager.initialized. On Android it also waits for
        // the restore to finish before EndInitalize.
        yield return new WaitForSeconds(0.5f);

        while (!IAPManager.instance.initialized) {
            yield return null;
        }

        // リストア作業
        if (Application.platform == RuntimePlatform.Android) {
            yield return new WaitForSeconds(0.5f);
            while (!IAPManager.instance.IsEndRestore()) {
                yield return null;
            }
        }

        IAPManager.instance.EndInitalize();
        BootError.Instance.SetBootError(BootError.ERROR.END_INITIAP);

        // キャラ情報更新
        UpdateTemporaryCharaList();
        BootError.Instance.SetBootError(BootError.ERROR.END_INITCHARA);

        // The overlay is hidden before CommonExec starts, which shows its own overlay straight
        // away.
        Loading.Instance.Show(false, false, false);
        StartCoroutine(CommonExec());
    }


    /// <summary>
    /// ユーザー確定後の共通処理
    /// </summary>
    /// <returns>The exec.</returns>
    private System.Collections.IEnumerator CommonExec() {
        // The loading overlay stays up through the dialog sequence below; each dialog wait hides
        // it and shows it again afterwards.
        Loading.Instance.Show(true, true, false);

        // 開始ボタン
        btn_start.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // When local break data exists, the start and friend taps offer to resume or delete it
            // instead of going on.
            if (UserBreakData.Instance.haveBreakData) {
                HaveLocalBreakDataConfirm();
                return;
            }
            OpenGameSelect();
        });

        // ショップボタン
        this.btn_shop.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // The shop is refused in this order: offline, then a free network event, then a VIP
            // period. It opens only when none of these applies.
            if (HttpConnecter.Instance.playOffline) {
                ForwardDialog.Instance.ShowDialog("通信できる場所でないと\n選択できません", null);
            } else if (JrUtility.flagFreeEvent(GameConst.GAMEMODE.NETWORK)) {
                ForwardDialog.Instance.ShowDialog("キャンペーン中は\n利用できません", null);
            } else if (JrUtility.flagVipUser()) {
                ForwardDialog.Instance.ShowDialog("ライフ消費無し期間中は\n利用できません", null);
            } else {
                SceneController.instance.NextScene(SceneController.SCENE.SHOP);
            }
        });
        // フレンドボタン
        this.btn_friend.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            if (UserBreakData.Instance.haveBreakData) {
                HaveLocalBreakDataConfirm();
                return;
            }
            if (HttpConnecter.Instance.playOffline) {
                ForwardDialog.Instance.ShowDialog("通信できる場所でないと\n選択できません", null);
            } else {
                SceneController.instance.NextScene(SceneController.SCENE.FRIEND);
            }
        });
        // 戦績ボタン
        this.btn_record.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            if (HttpConnecter.Instance.playOffline) {
                ForwardDialog.Instance.ShowDialog("通信できる場所でないと\n選択できません", null);
            } else {
                SceneController.instance.NextScene(SceneController.SCENE.RECORD);
            }
        });
        // オプションボタン
        this.btn_option.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            SceneController.instance.NextScene(SceneController.SCENE.OPTION);
        });
        // ランキングボタン
        this.btn_ranking.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            if (HttpConnecter.Instance.playOffline) {
                ForwardDialog.Instance.ShowDialog("通信できる場所でないと\n選択できません", null);
            } else {
                SceneController.instance.NextScene(SceneController.SCENE.RANKING);
            }
        });

        // ネットワークボタン等
        this.btn_shop.GetComponent<NGUIButton>().SetActive(!HttpConnecter.Instance.playOffline && !JrUtility.flagFreeLife(GameConst.GAMEMODE.NETWORK));
        // The shop is also disabled while network play uses free lives; friend, record and ranking
        // only need a connection.
        this.btn_friend.GetComponent<NGUIButton>().SetActive(!HttpConnecter.Instance.playOffline);
        this.btn_record.GetComponent<NGUIButton>().SetActive(!HttpConnecter.Instance.playOffline);
        this.btn_ranking.GetComponent<NGUIButton>().SetActive(!HttpConnecter.Instance.playOffline);

        // ゲームセレクトボタン
        btn_game_close.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
        }, () => {
            CloseGameSelect();
        });
        // オンライン
        this.btn_game_network.GetComponent<NGUIButton>().SetActive(!HttpConnecter.Instance.playOffline);
        btn_game_network.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            // 緊急時の停止処置
            var stopKey = (Application.platform == RuntimePlatform.Android) ? "ntw_opn_and" : "ntw_opn_ios";
            // Emergency stop: a platform-specific master value above BuildConst.APP_VERSION blocks
            // online play. For example, a value of 120 with version 115 shows the suspension
            // notice, while a value of 115 or less lets the tap through.
            if (MasterDefine.Instance.GetIntValue(stopKey) > BuildConst.APP_VERSION) {
                ForwardDialog.Instance.ShowDialog("大変申し訳ありませんが\n現在一時的にオンライン対戦を\n停止させていただいております\nご了承下さい", null);
                return;
            }

            if (HttpConnecter.Instance.playOffline) {
                ForwardDialog.Instance.ShowDialog("通信できる場所でないと\n選択できません", null);
                return;
            }

            // The game panel fades out while the network panel fades in after 0.1 seconds.
            CloseGameSelect();
            OpenNetworkSelect(0.1f);
        });
        // 対面
        this.btn_game_local.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.LOCAL);
            SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
        });

        // ネットワークセレクト
        btn_network_close.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL));
        }, () => {
            // Closing the network panel still saves the centred card, so the panel reopens on the
            // same mode.
            UserStatus.Instance.titleGameSelect = (byte)currentGameSelect;
            UserStatus.Instance.Save();

            CloseNetworkSelect();
            OpenGameSelect(0.1f);
        });
        // 決定ボタン
        btn_network_start.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // 表示中を設定
            if (currentGameSelect == GAMESELECT.WORLD) {
                // Start uses the mode of the centred card, saves that card and then goes through
                // NextNetLobby's notice checks.
                TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.WORLD);
            } else if (currentGameSelect == GAMESELECT.KEYWORD) {
                TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.FRIEND_KEYWORD);
            } else if (currentGameSelect == GAMESELECT.FRIEND) {
                TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.FRIEND_LIST);
            }
            UserStatus.Instance.titleGameSelect = (byte)currentGameSelect;
            UserStatus.Instance.Save();
            NextNetLobby();
        });


        // ボタンドラッグ時処理
        btn_network_world.GetComponent<DragSwipeObject>().OnMove += (s, c, d) => {
            DragSwipeGameSelectButton(btn_network_world.GetComponent<DragSwipeObject>(), s, c, d);
        };
        btn_network_world.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // ボタン押下時処理
            TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.WORLD);
            UserStatus.Instance.titleGameSelect = (byte)currentGameSelect;
            UserStatus.Instance.Save();
            NextNetLobby();
        });

        // ボタンドラッグ時処理
        btn_network_friend.GetComponent<DragSwipeObject>().OnMove += (s, c, d) => {
            DragSwipeGameSelectButton(btn_network_friend.GetComponent<DragSwipeObject>(), s, c, d);
        };
        btn_network_friend.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // ボタン押下時処理
            TemporaryData.Instance.fromSceneForLobbyFriend = SceneController.SCENE.TITLE;
            TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.FRIEND_LIST);
            UserStatus.Instance.titleGameSelect = (byte)currentGameSelect;
            UserStatus.Instance.Save();
            NextNetLobby();
        });

        // ボタンドラッグ時処理
        btn_network_keyword.GetComponent<DragSwipeObject>().OnMove += (s, c, d) => {
            DragSwipeGameSelectButton(btn_network_keyword.GetComponent<DragSwipeObject>(), s, c, d);
        };
        btn_network_keyword.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION_MAIN));
        }, () => {
            // ボタン押下時処理
            TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.FRIEND_KEYWORD);
            UserStatus.Instance.titleGameSelect = (byte)currentGameSelect;
            UserStatus.Instance.Save();
            NextNetLobby();
        });

        // ボタン左右
        btn_network_left.EntryTapAction(() => {
        }, () => {
            // The left arrow calls MoveGameSelectButtonRight: the centred card slides out to the
            // right, and the next one enters from the left in the order WORLD, FRIEND, KEYWORD.
            // The right arrow runs the reverse cycle.
            MoveGameSelectButtonRight();
        });
        btn_network_right.EntryTapAction(() => {
        }, () => {
            MoveGameSelectButtonLeft();
        });

        // ライフ取得ボタン
        btn_ad.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            this.dialog_confirmReward.SetInfo();
            this.dialog_confirmReward.OpenDialog();
        });
        // Accepting the reward dialog closes it and runs _showReward with SetLifeInfo as its
        // callback, so the life display is refreshed afterwards.
        this.dialog_confirmReward.execAction = () => {
            this.dialog_confirmReward.CloseDialog();
            StartCoroutine(_showReward(SetLifeInfo));
        };

        btn_changeName.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            _ConfirmChangeName(() => {
                // Input is capped at ConfigConst.USERNAME_LENGTH. Only a confirmed entry starts
                // _ChangeName, which gets the name label and OpenConfirmCode to run afterwards.
                KeyboardManager.Instance.OpenKeyboard(UserStatus.Instance.name_user, ConfigConst.USERNAME_LENGTH, (r, c) => {
                    if (r) {
                        StartCoroutine(_ChangeName(c, label_userName, OpenConfirmCode));
                    }
                }, TouchScreenKeyboardType.Default);
            });
        });

        btn_changeIcon.EntryTapAction(() => {
            SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
        }, () => {
            _ConfirmChangeIcon(dialog_changeIcon, tex_userIcon);
        });

        // バナー広告の作成
        if (!AdManager.instance.isCreatedBanner) {
            // The default AdManager creates its top banner only once.
            AdManager.instance.CreateBanner(Zensatra.Ad.AdPlugin.Position.Top);
        }
        // The banner of the AdManager instance fetched by name is hidden if it has been created.
        if (AdManager.GetInstance("zensatra").isCreatedBanner) {
            AdManager.GetInstance("zensatra").SetVisible(false);
        }

        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC);

        // 1秒ごとにライフ情報を更新する
        InvokeRepeating("SetLifeInfo", 1, 1);

        // ルームに入っていた場合は中断中のオンラインゲームを確認する
        if (TemporaryData.Instance.joinRoomId > 0 && TemporaryData.Instance.joinLobbyId > 0) {
            // Checks for an interrupted online game. joinLobbyId is cast straight to GAMEMODE, so
            // the stored lobby id must match a GAMEMODE value.
            ForwardDialog.Instance.ShowDialog("参加中の屋敷がないか\n確認しています");
            TemporaryData.Instance.SetGameMode((GameConst.GAMEMODE)TemporaryData.Instance.joinLobbyId);
            yield return StartCoroutine(ConnectPhoton());
            yield return StartCoroutine(ConnectBreakGame());
            // If the reconnect coroutines leave enumSuccess false, the network state is reset, the
            // connection-error and max-CCU handlers are cleared, and the coroutine waits until the
            // disconnect completes.
            if (!enumSuccess) {
                JrPhotonUtility.Instance.Reset();
                PhotonManager.EntryConnectionError(null);
                PhotonManager.EntryMaxccuError(null);
                bool connectionEnd = false;
                PhotonManager.Disconnect(() => {
                    connectionEnd = true;
                });
                while (!connectionEnd) {
                    yield return null;
                }
            }
        }
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_BREAK_ONLINE);

        // フェード中は待機
        while (Fade.Instance.fading || Fade.Instance.isFade()) {
            yield return null;
        }
        // Dialogs start 0.3 seconds after the fade is over.
        yield return new WaitForSeconds(0.3f);

        /**************************/
        /** ここでShowするダイアログ **/
        /**************************/

        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = false;

        // ニュース表示
        System.Collections.Generic.Dictionary<int, News.NewsData>.KeyCollection keys = News.Instance.GetNewsIdList();
        // Each news item inside its term is shown in turn. Once the player ends it, it is marked
        // read whatever the server answers, then closed, with a 0.1 second gap before the next.
        // The loop iterates a live KeyCollection, so the news data must not change until ClearData
        // runs after the loop.
        foreach (var newsId in keys) {
            // 開催期間チェック
            var news = News.Instance.GetNews(newsId);
            if (!Utility.inTerm(news.start_date, news.end_date, TemporaryData.Instance.serverDateTime)) {
                continue;
            }

            enumWait = true;
            dialog_news.endAction = () => {
                enumWait = false;
            };
            dialog_news.SetInfo(news);
            dialog_news.OpenDialog();

            Loading.Instance.Show(false, false, false);
            while (enumWait) {
                yield return null;
            }
            Loading.Instance.Show(true, true, false);

            // OKで呼ばれたらリードニュース
            enumWait = true;
            HttpConnecter.ConnectReadNews(newsId,
                (r) => {
                    enumWait = false;
                },
                (r, c) => {
                    enumWait = false;
                }
            );

            while (enumWait) {
                yield return null;
            }
            dialog_news.CloseDialog();

            yield return new WaitForSeconds(0.1f);
        }
        News.Instance.ClearData();
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_NEWS);

        // メッセージ表示
        System.Collections.Generic.Dictionary<int, Message.MessageData>.KeyCollection messages = Message.Instance.GetMessageIdList();
        // Messages follow the same show, wait, mark-read and close steps, with no term check.
        foreach (var messageId in messages) {
            var message = Message.Instance.GetMessage(messageId);

            enumWait = true;
            dialog_message.endAction = () => {
                enumWait = false;
            };
            dialog_message.SetInfo(message);
            dialog_message.OpenDialog();

            Loading.Instance.Show(false, false, false);
            while (enumWait) {
                yield return null;
            }
            Loading.Instance.Show(true, true, false);

            // OKで呼ばれたら既読にする
            enumWait = true;
            HttpConnecter.ConnectReadNotice(messageId,
                (r) => {
                    enumWait = false;
                },
                (r, c) => {
                    enumWait = false;
                }
            );

            while (enumWait) {
                yield return null;
            }
            dialog_message.CloseDialog();

            yield return new WaitForSeconds(0.1f);
        }
        Message.Instance.ClearData();
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_MESSAGE);

        // プレゼント表示
        System.Collections.Generic.Dictionary<int, Gift.GiftData>.KeyCollection gifts = Gift.Instance.GetGiftIdList();
        // Gifts follow the same steps. The gift count is read before Gift.Instance.ClearData, and
        // UpdateTemporaryCharaList runs only if there was at least one gift.
        foreach (var giftId in gifts) {
            var gift = Gift.Instance.GetGift(giftId);

            enumWait = true;
            dialog_gift.endAction = () => {
                enumWait = false;
            };
            dialog_gift.SetInfo(gift);
            dialog_gift.OpenDialog();

            Loading.Instance.Show(false, false, false);
            while (enumWait) {
                yield return null;
            }
            Loading.Instance.Show(true, true, false);

            // OKで呼ばれたら受け取り済みにする
            enumWait = true;
            HttpConnecter.ConnectReadGift(giftId,
                (r) => {
                    enumWait = false;
                },
                (r, c) => {
                    enumWait = false;
                }
            );

            while (enumWait) {
                yield return null;
            }
            dialog_gift.CloseDialog();

            yield return new WaitForSeconds(0.1f);
        }
        if (gifts.Count > 0) {
            // キャラ情報更新
            UpdateTemporaryCharaList();
        }
        Gift.Instance.ClearData();
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_GIFT);


        // アンケートを表示 (レビューより優先する）
        if (Trigger.Instance.GetTrigger(Trigger.ID.QUESTIONNAIRE).enable > 0 &&
            Record.Instance.GetRecordValueAllTotal(Record.VALUE.NUM_PLAY) >= MasterDefine.Instance.GetIntValue("pn_qua_op")) {
            // Reached when the questionnaire trigger is enabled and total plays reach the master
            // threshold. The dialog handlers start answerQuestionnaire, which clears enumWait once
            // the answer is sent and any thank-you dialog is closed.
            if (Application.platform == RuntimePlatform.IPhonePlayer && MasterDefine.Instance.GetIntValue("tp_review") == 3 && IsLaterIOS11) {
                // iOS11以降の場合はレビューを直接表示
                HttpConnecter.ConnectExecTrigger(
                    (int)Trigger.ID.QUESTIONNAIRE, 99, false, false,
                    r => { },
                    (r, c) => { }
                );
                // Marks the questionnaire as not successful, so the review prompt below does not
                // also show.
                successQuestionNaire = false;
                PluginUtility.LaunchReview();
            } else {
                dialog_questionnaire.yesAction = () => {
                    StartCoroutine(answerQuestionnaire((int)GameConst.TRIGGERRESULT.YES));
                };
                dialog_questionnaire.closeAction = () => {
                    StartCoroutine(answerQuestionnaire((int)GameConst.TRIGGERRESULT.NONE));
                };

                dialog_questionnaire.OpenDialog();

                Loading.Instance.Show(false, false, false);
                enumWait = true;
                while (enumWait) {
                    yield return null;
                }
                Loading.Instance.Show(true, true, false);
            }
        }
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_QUESTIONNAIRE);

        // レビューを表示
        if (Trigger.Instance.GetTrigger(Trigger.ID.QUESTIONNAIRE).result == (int)GameConst.TRIGGERRESULT.YES &&
            Trigger.Instance.GetTrigger(Trigger.ID.REVIEW).enable > 0 &&
            Utility.afterTime(UserStatus.Instance.review_checkdate, MasterDefine.Instance.GetIntValue("hr_rev_rop"), TemporaryData.Instance.serverDateTime) &&
            successQuestionNaire) {
            // iOS11以降の場合、専用のレビューAPIを使用する
            if (Application.platform == RuntimePlatform.IPhonePlayer && MasterDefine.Instance.GetIntValue("tp_review") == 2 && IsLaterIOS11) {
                HttpConnecter.ConnectExecTrigger(
                    (int)Trigger.ID.REVIEW, 99, false, false,
                    (r) => { },
                    (r, c) => { }
                );
                PluginUtility.LaunchReview();
            } else {
                // Reached only when the trigger holds a YES questionnaire result, the review
                // trigger is enabled, enough time has passed since review_checkdate and
                // successQuestionNaire is still true. A YES stored in an earlier visit can
                // therefore lead here.
                dialog_review.yesAction = () => {
                    StartCoroutine(answerReview((int)GameConst.TRIGGERRESULT.YES));
                };
                // Later just ends the wait. In both branches review_checkdate is stamped below, so
                // the next prompt waits for the master interval again.
                dialog_review.laterAction = () => {
                    this.enumWait = false;
                };
                dialog_review.closeAction = () => {
                    StartCoroutine(answerReview((int)GameConst.TRIGGERRESULT.NONE));
                };

                dialog_review.OpenDialog();

                Loading.Instance.Show(false, false, false);
                enumWait = true;
                while (enumWait) {
                    yield return null;
                }
                Loading.Instance.Show(true, true, false);
            }
            UserStatus.Instance.review_checkdate = TemporaryData.Instance.serverDateTimeString;
            UserStatus.Instance.Save();
        }
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_REVIEW);

        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_PUSHCONF);

        // NG名を表示
        if (UserStatus.Instance.selfNameStatus == GameConst.NAME_STATUS.NG && !UserStatus.Instance.checkNameNg) {
            // The NG name notice shows only once: checkNameNg is set and saved before the dialog
            // opens, so it stays marked even if the app stops while the dialog is up.
            UserStatus.Instance.checkNameNg = true;
            UserStatus.Instance.Save();

            dialog_confirmNgName.closeAction = () => {
                this.enumWait = false;
            };

            dialog_confirmNgName.OpenDialog();
            enumWait = true;
            Loading.Instance.Show(false, false, false);
            while (enumWait) {
                yield return null;
            }
            Loading.Instance.Show(true, true, false);
        }
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_NGNAME);

        // NG画像を表示
        if (UserStatus.Instance.selfIconStatus == GameConst.ICON_STATUS.NG && !UserStatus.Instance.checkIconNg) {
            // Same once-only rule for the NG icon notice, marked through checkIconNg.
            UserStatus.Instance.checkIconNg = true;
            UserStatus.Instance.Save();

            dialog_confirmNgIcon.closeAction = () => {
                this.enumWait = false;
            };

            dialog_confirmNgIcon.OpenDialog();
            enumWait = true;
            Loading.Instance.Show(false, false, false);
            while (enumWait) {
                yield return null;
            }
            Loading.Instance.Show(true, true, false);
        }
        BootError.Instance.SetBootError(BootError.ERROR.CHECK_TITLE_COMMONEXEC_NGICON);

        // resumeConnect was turned off before the dialog sequence and is turned back on here.
        SingletonMonoBehaviour<ResumeChecker>.Instance.resumeConnect = true;
        Loading.Instance.Show(false, false, false);

        // 中断データがある場合は確認
        if (UserBreakData.Instance.haveBreakData) {
            // The local break-data prompt comes last, after all notices.
            HaveLocalBreakDataConfirm();
        }

        // Reaching this point means startup has completed: the boot error record is cleared and
        // saved, and the quit-on-error flag is reset.
        BootError.Instance.ClearBootError();
        BootError.Instance.Save();
        TemporaryData.Instance.flagAppQuitAtError = false;
    }

    /// <summary>アンケートの回答処理</summary>
    /// <param name="result"></param>
    /// <returns></returns>
    private IEnumerator answerQuestionnaire(int result) {
        // Lives are awarded only when no free network event is running. The same flag goes to the
        // server and selects which thank-you text is shown.
        var addLife = !JrUtility.flagFreeEvent(GameConst.GAMEMODE.NETWORK);
        bool connectWait = true;
        // Reset before sending so a failure can clear it. On failure no message is shown and
        // enumWait is cleared directly.
        successQuestionNaire = true;
        HttpConnecter.ConnectExecTrigger(
            (int)Trigger.ID.QUESTIONNAIRE, result, addLife, true,
            r => {
                connectWait = false;
            },
            (r, c) => {
                connectWait = false;
                successQuestionNaire = false;
            }
            );
        while (connectWait) {
            yield return null;
        }

        if (successQuestionNaire) {
            sb = new StringBuilder();
            if (result == (int)GameConst.TRIGGERRESULT.YES) {
                sb.AppendLine("ありがとうございます！");
                sb.AppendLine();
                if (addLife) {
                    sb.Append("もっと");
                    sb.Append("人狼ジャッジメント");
                    sb.AppendLine("を");
                    sb.AppendLine("楽しんでいただけるように");
                    sb.Append("ライフを");
                    // The award count comes from master data, not a constant.
                    sb.Append(MasterDefine.Instance.GetIntValue("tc_qua_awd"));
                    sb.Append("個プレゼントいたします");
                } else {
                    sb.Append("もっと");
                    sb.Append("人狼ジャッジメント");
                    sb.AppendLine("を");
                    sb.AppendLine("楽しんでいただけるよう努力しますので");
                    sb.Append("今後ともよろしくお願いします。");
                }
            } else if (result == (int)GameConst.TRIGGERRESULT.NONE) {
                sb.AppendLine("残念です・・・");
                sb.AppendLine();
                if (addLife) {
                    sb.Append("それでも");
                    sb.Append("人狼ジャッジメント");
                    sb.AppendLine("を");
                    sb.AppendLine("楽しんでいただけるように");
                    sb.Append("ライフを");
                    sb.Append(MasterDefine.Instance.GetIntValue("tc_qua_awd"));
                    sb.Append("個プレゼントいたします");
                } else {
                    sb.Append("人狼ジャッジメント");
                    sb.AppendLine("を");
                    sb.AppendLine("楽しんでいただけるよう努力しますので");
                    sb.Append("今後ともよろしくお願いします。");
                }
                // A NONE answer blocks the review prompt that follows in CommonExec.
                this.successQuestionNaire = false;
            }
            // enumWait, which CommonExec waits on, is cleared only when this dialog closes.
            ForwardDialog.Instance.ShowDialog(sb.ToString(),
                                              ForwardDialog.ButtonText.OK,
                                              () => {
                                                  this.enumWait = false;
                                              });
        } else {
            this.enumWait = false;
        }
    }

    /// <summary>レビューの回答処理</summary>
    /// <param name="result"></param>
    /// <returns></returns>
    private IEnumerator answerReview(int result) {
        // Sends the review answer. Only a successful YES opens a review: through the in-app API on
        // iOS when its conditions hold, otherwise through HttpConnecter.OpenReview. enumWait is
        // cleared in every case, so CommonExec continues after a failure too.
        bool connectWait = true;
        bool connectSuccess = true;

        HttpConnecter.ConnectExecTrigger(
            (int)Trigger.ID.REVIEW, result, false, true,
            (r) => {
                connectWait = false;
            },
            (r, c) => {
                connectWait = false;
                connectSuccess = false;
            }
            );
        while (connectWait) {
            yield return null;
        }

        if (connectSuccess && result == (int)GameConst.TRIGGERRESULT.YES) {
            // iOS11以降の場合、専用のレビューAPIを使用する
            if (Application.platform == RuntimePlatform.IPhonePlayer && MasterDefine.Instance.GetIntValue("tp_review") == 1 && IsLaterIOS11) {
                HttpConnecter.ConnectExecTrigger(
                    (int)Trigger.ID.REVIEW, 99, false, false,
                    (r) => { },
                    (r, c) => { }
                    );
                successQuestionNaire = false;
                PluginUtility.LaunchReview();
            } else {
                // レビューの呼び出し
                HttpConnecter.OpenReview();
            }
        }
        this.enumWait = false;
    }

    /// <summary>
    /// Fills the title labels from UserStatus and Param, refreshes lives, and points IconManager at
    /// the current user before loading its icon. It runs at start and again after creation or
    /// transfer, so the new name and icon appear.
    /// </summary>
    private void SetTitleInfo() {
        // アプリケーションバージョンを記述
        this.label_appVersion.text = Application.version;
        // ユーザー情報を記述
        this.label_userName.text = UserStatus.Instance.name_user;
        // イイネ数を記述
        this.label_good.text = "イイネ " + Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num;
        SetLifeInfo();
        // ユーザーアイコン設定
        IconManager.Instance.Init(UserStatus.Instance.id_user);
        IconManager.Instance.GetIconSelf(tex_userIcon);

        this.icon_friendEx.gameObject.SetActive(Friend.Instance.GetFriendShouldCheckList().Count > 0);
    }

    /// <summary>
    /// ライフ情報などを再設定する（毎秒実行）
    /// </summary>
    private void SetLifeInfo() {
        // Called once a second by CommonExec's InvokeRepeating, which finds it by its name string,
        // so renaming it stops the refresh without a compile error. One life slot lights per
        // ticket: 3 tickets light slots 0 to 2, and 7 light all five. lifes needs at least five
        // entries.
        var ticket = Ticket.Instance.GetCurrentTicket();
        for (int i = 0; i < 5; ++i) {
            if (ticket > i) lifes[i].ShowActive(true);
            else lifes[i].ShowActive(false);
        }
        // Tickets beyond the maximum show as a surplus; for example, 7 tickets with a maximum of 5
        // show "+2". At or below the maximum the label is empty.
        if (ticket > Ticket.Instance.maxTicket) {
            label_lifeOver.text = "+" + (ticket - Ticket.Instance.maxTicket);
        } else {
            label_lifeOver.text = "";
        }

        // Priority: a free network event, then VIP, then normal healing times; offline is checked
        // last and overrides all of them.
        if (JrUtility.flagFreeEvent(GameConst.GAMEMODE.NETWORK)) {
            label_lifeTime.text = "ライフ 消費無し\nキャンペーン！";
            this.btn_ad.gameObject.SetActive(false);
        } else if (JrUtility.flagVipUser()) {
            label_lifeTime.text = "ライフ 消費無し";
            this.btn_ad.gameObject.SetActive(false);
        } else {
            // Daily healing shows a fixed reset text, a full count shows no timer, and otherwise
            // the time to the next heal is shown.
            if (Ticket.Instance.healType == Ticket.HEALTYPE.DAY) {
                label_lifeTime.text = "午前0時 全回復";
            } else if (ticket >= Ticket.Instance.maxTicket) {
                label_lifeTime.text = "TIME --:--";
            } else {
                label_lifeTime.text = "TIME " + Ticket.Instance.nextHealTimeLeftString();
            }
            // The ad button appears only outside the free and VIP cases, and only when
            // JrUtility.flagShowReward allows it. LateExecStart hides it after SetTitleInfo, so it
            // first appears on a later refresh.
            this.btn_ad.gameObject.SetActive(JrUtility.flagShowReward());
        }
        if (HttpConnecter.Instance.playOffline) {
            label_lifeTime.text = "通信圏外";
            this.btn_ad.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fades the game panel in over 0.25 seconds after delay. The colliders stay off until the fade
    /// finishes, so taps during the fade do nothing.
    /// </summary>
    private void OpenGameSelect(float delay = 0) {
        ShowGameSelectParts(false);
        SetGameSelectCollider(false);

        panel_game_select.gameObject.SetActive(true);
        panel_game_select.alpha = 0.01f;
        tweenParam = 0;
        // The network card shows the free badge with an end date during a network free-play event,
        // or with the VIP limit date while VIP is active; otherwise it shows the life badge.
        if (MasterEvent.Instance.InEvent(MasterEvent.EVENT.FREEPLAY, GameConst.GAMEMODE.NETWORK)) {
            trn_btn_game_network_Life.gameObject.SetActive(false);
            trn_btn_game_network_Free.gameObject.SetActive(true);
            label_btn_game_network_Free_term.text = Utility.parseYearDate(MasterEvent.Instance.getEndDate(MasterEvent.EVENT.FREEPLAY, GameConst.GAMEMODE.NETWORK));
        } else if (Ticket.Instance.enableVip()) {
            trn_btn_game_network_Life.gameObject.SetActive(false);
            trn_btn_game_network_Free.gameObject.SetActive(true);
            label_btn_game_network_Free_term.text = Utility.parseYearDate(Ticket.Instance.limitVipTicket);
        } else {
            trn_btn_game_network_Life.gameObject.SetActive(true);
            trn_btn_game_network_Free.gameObject.SetActive(false);
        }
        // During a local free-role event, the role badge is replaced by the free badge with its
        // end date, and the life badge moves to a different y.
        if (MasterEvent.Instance.InEvent(MasterEvent.EVENT.FREEROLE, GameConst.GAMEMODE.LOCAL)) {
            trn_btn_game_local_Role.gameObject.SetActive(false);
            trn_btn_game_local_Free.gameObject.SetActive(true);
            trn_btn_game_local_Life.transform.localPosition = Utility.setVectorY(trn_btn_game_local_Life.transform.localPosition, -270);
            label_btn_game_local_Free_term.text = Utility.parseYearDate(MasterEvent.Instance.getEndDate(MasterEvent.EVENT.FREEROLE, GameConst.GAMEMODE.LOCAL));
        } else {
            trn_btn_game_local_Role.gameObject.SetActive(true);
            trn_btn_game_local_Free.gameObject.SetActive(false);
            trn_btn_game_local_Life.transform.localPosition = Utility.setVectorY(trn_btn_game_local_Life.transform.localPosition, -237);
        }

        // MyTween moves tweenParam from 0 to 1 over 0.25 seconds. OnUpdate copies it into the
        // panel alpha, and OnFinish sets alpha to 1 and turns the colliders on.
        var tweenGameSelect = MyTween.Add(panel_game_select.gameObject, 0.25f, delay, MyTween.Loop.ONCE).Tween(this, "tweenParam", 1f);
        tweenGameSelect.OnUpdate += () => {
            panel_game_select.alpha = tweenParam;
        };
        tweenGameSelect.OnFinish += () => {
            panel_game_select.alpha = 1;
            SetGameSelectCollider(true);
            ShowGameSelectParts(true);
        };
    }
    /// <summary>
    /// Mirror of OpenGameSelect: alpha follows 1 − tweenParam, then the panel is set to 0.01 and
    /// deactivated. Its colliders stay off until the next open.
    /// </summary>
    private void CloseGameSelect(float delay = 0) {
        ShowGameSelectParts(false);
        SetGameSelectCollider(false);

        tweenParam = 0;
        var tweenGameSelect = MyTween.Add(panel_game_select.gameObject, 0.25f, delay, MyTween.Loop.ONCE).Tween(this, "tweenParam", 1f);
        tweenGameSelect.OnUpdate += () => {
            panel_game_select.alpha = 1 - tweenParam;
        };
        tweenGameSelect.OnFinish += () => {
            panel_game_select.alpha = 0.01f;
            panel_game_select.gameObject.SetActive(false);
        };
    }
    /// <summary>
    /// Each of these buttons needs a BoxCollider2D; without one, GetComponent returns null and the
    /// assignment throws.
    /// </summary>
    private void SetGameSelectCollider(bool enable) {
        btn_game_close.GetComponent<BoxCollider2D>().enabled = enable;
        btn_game_network.GetComponent<BoxCollider2D>().enabled = enable;
        btn_game_local.GetComponent<BoxCollider2D>().enabled = enable;
    }

    private void ShowGameSelectParts(bool isActive) {
    }

    /// <summary>
    /// Parks all three cards one screen width to the right, then centres the card for the saved
    /// selection, so only that card is on screen when the panel fades in.
    /// </summary>
    private void OpenNetworkSelect(float delay = 0) {
        btn_network_world.transform.localPosition = Utility.setVectorX(btn_network_world.transform.localPosition, SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth);
        btn_network_keyword.transform.localPosition = Utility.setVectorX(btn_network_keyword.transform.localPosition, SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth);
        btn_network_friend.transform.localPosition = Utility.setVectorX(btn_network_friend.transform.localPosition, SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth);

        currentGameSelect = (GAMESELECT)UserStatus.Instance.titleGameSelect;
        // LOCAL and ZENSATRA have no button on the network panel, so a saved value of either falls
        // back to WORLD.
        if (currentGameSelect == GAMESELECT.LOCAL || currentGameSelect == GAMESELECT.ZENSATRA) {
            currentGameSelect = GAMESELECT.WORLD;
        }
        switch (currentGameSelect) {
            case GAMESELECT.WORLD:
                // ゲームセレクトボタンを中央に
                btn_network_world.transform.localPosition = Utility.setVectorX(btn_network_world.transform.localPosition, 0);
                break;
            case GAMESELECT.FRIEND:
                // ゲームセレクトボタンを中央に
                btn_network_friend.transform.localPosition = Utility.setVectorX(btn_network_friend.transform.localPosition, 0);
                break;
            case GAMESELECT.KEYWORD:
                // ゲームセレクトボタンを中央に
                btn_network_keyword.transform.localPosition = Utility.setVectorX(btn_network_keyword.transform.localPosition, 0);
                break;
        }

        // The arrows and colliders stay off until the 0.25 second fade ends.
        ShowGameNetworkSelectParts(false);
        SetGameNetworkSelectCollider(false);

        panel_game_select_network.gameObject.SetActive(true);
        panel_game_select_network.alpha = 0.01f;
        tweenNetworkParam = 0;
        var tweenGameSelectNetwork = MyTween.Add(panel_game_select_network.gameObject, 0.25f, delay, MyTween.Loop.ONCE).Tween(this, "tweenNetworkParam", 1f);
        tweenGameSelectNetwork.OnUpdate += () => {
            panel_game_select_network.alpha = tweenNetworkParam;
        };
        tweenGameSelectNetwork.OnFinish += () => {
            panel_game_select_network.alpha = 1;
            SetGameNetworkSelectCollider(true);
            ShowGameNetworkSelectParts(true);
        };


    }
    /// <summary>
    /// Fades the network panel out and deactivates it; its colliders stay off until it is opened
    /// again.
    /// </summary>
    private void CloseNetworkSelect(float delay = 0) {
        ShowGameNetworkSelectParts(false);
        SetGameNetworkSelectCollider(false);

        tweenNetworkParam = 0;
        var tweenGameSelectNetwork = MyTween.Add(panel_game_select_network.gameObject, 0.25f, delay, MyTween.Loop.ONCE).Tween(this, "tweenNetworkParam", 1f);
        tweenGameSelectNetwork.OnUpdate += () => {
            panel_game_select_network.alpha = 1 - tweenNetworkParam;
        };
        tweenGameSelectNetwork.OnFinish += () => {
            panel_game_select_network.alpha = 0.01f;
            panel_game_select_network.gameObject.SetActive(false);
        };
    }
    private void SetGameNetworkSelectCollider(bool enable) {
        btn_network_close.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_start.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_left.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_right.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_world.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_friend.GetComponent<BoxCollider2D>().enabled = enable;
        btn_network_keyword.GetComponent<BoxCollider2D>().enabled = enable;
    }

    /// <summary>
    /// Only the arrows are toggled; the cards stay visible during the fades.
    /// </summary>
    private void ShowGameNetworkSelectParts(bool isActive) {
        btn_network_left.gameObject.SetActive(isActive);
        btn_network_right.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Returns null for LOCAL, ZENSATRA and MAX. Only WORLD, FRIEND and KEYWORD own a button.
    /// </summary>
    private GameObject GetGameSelectButtonObject(GAMESELECT select) {
        switch (select) {
            case GAMESELECT.WORLD:
                return btn_network_world.gameObject;
            case GAMESELECT.FRIEND:
                return btn_network_friend.gameObject;
            case GAMESELECT.KEYWORD:
                return btn_network_keyword.gameObject;
        }
        return null;
    }
    /// <summary>
    /// Moves the centred card in world space by 90 percent of the horizontal drag delta.
    /// currentGameSelect is always WORLD, FRIEND or KEYWORD after OpenNetworkSelect, so the lookup
    /// finds a card.
    /// </summary>
    private void DragGameSelectButton(Vector2 c, Vector2 d) {
        var obj = GetGameSelectButtonObject(currentGameSelect);
        obj.transform.position += Vector3.right * d.x * 0.9f;
    }
    /// <summary>
    /// On release, the card's world x decides the result: 0.4 or more slides to the next card
    /// rightward, −0.4 or less slides leftward, and anything in between eases the card back to
    /// local x 0 over 0.25 seconds.
    /// </summary>
    private void ReleaseGameSelectButton() {
        var dsObject = GetGameSelectButtonObject(currentGameSelect);
        if (dsObject.transform.position.x >= 0.4f) {
            MoveGameSelectButtonRight();
        } else if (dsObject.transform.position.x <= -0.4f) {
            MoveGameSelectButtonLeft();
        } else {
            var tv = Utility.setVectorX(dsObject.transform.localPosition, 0f);
            MyTween.Add(dsObject, 0.25f, 0, MyTween.Loop.ONCE).Move(tv, MyTween.EaseCubicOut, Space.Self);
        }
    }
    /// <summary>
    /// A swipe with a non-negative horizontal delta moves right and a negative one moves left; the
    /// swipe's length does not matter.
    /// </summary>
    private void FlickGameSelectButton(Vector2 d) {
        var dsObject = GetGameSelectButtonObject(currentGameSelect);
        if (d.x >= 0) {
            MoveGameSelectButtonRight();
        } else {
            MoveGameSelectButtonLeft();
        }
    }

    /// <summary>
    /// ドラッグして離すか、スワイプしたときのイベントが起こったときセレクトボタンを移動
    /// </summary>
    /// <param name="dsObject">_ds object.</param>
    /// <param name="currentState">Current state.</param>
    /// <param name="current">Current.</param>
    /// <param name="delta">Delta.</param>
    private void DragSwipeGameSelectButton(DragSwipeObject dsObject, DragSwipeObject.STATE currentState, Vector2 current, Vector2 delta) {
        // Each handled state clears the object's touch info after acting on it; other states are
        // ignored.
        if (currentState == DragSwipeObject.STATE.DRAG) {
            DragGameSelectButton(current, delta);
            dsObject.ClearTouchInfo();
        } else if (currentState == DragSwipeObject.STATE.SWIPE) {
            FlickGameSelectButton(delta);
            dsObject.ClearTouchInfo();
        } else if (currentState == DragSwipeObject.STATE.RELEASE) {
            ReleaseGameSelectButton();
            dsObject.ClearTouchInfo();
        }
    }

    /// <summary>
    /// 左移動ボタン
    /// </summary>
    private void MoveGameSelectButtonLeft() {
        // Ignored while a slide is running; otherwise all colliders are disabled until
        // MoveMenuButton turns them back on.
        if (isGameSelectMoved) return;

        SetGameNetworkSelectCollider(false);
        SetGameSelectCollider(false);
        ShowGameSelectParts(false);
        StartCoroutine(MoveMenuButton(-1));
    }
    /// <summary>
    /// 右移動ボタン
    /// </summary>
    private void MoveGameSelectButtonRight() {
        if (isGameSelectMoved) return;

        SetGameNetworkSelectCollider(false);
        SetGameSelectCollider(false);
        ShowGameSelectParts(false);
        StartCoroutine(MoveMenuButton(1));
    }
    /// <summary>
    /// メニュー移動処理
    /// </summary>
    /// <returns>The menu button.</returns>
    /// <param name="direction">Direction.</param>
    private IEnumerator MoveMenuButton(float direction) {
        // Direction −1 cycles WORLD → KEYWORD → FRIEND → WORLD, and direction 1 cycles the
        // reverse. The outgoing card slides to ScreenWidth × direction, and the incoming card
        // starts at the opposite edge and slides to 0 after 0.2 seconds. For example, with width
        // 750 and direction 1, the outgoing card goes to x 750 and the incoming one comes in from
        // −750.
        isGameSelectMoved = true;
        Vector3 lampPosition = Vector3.zero;

        GAMESELECT nextGameState;
        switch (currentGameSelect) {
            case GAMESELECT.WORLD:
                if (direction < 0) {
                    nextGameState = GAMESELECT.KEYWORD;
                } else {
                    nextGameState = GAMESELECT.FRIEND;
                }
                break;
            case GAMESELECT.KEYWORD:
                if (direction < 0) {
                    nextGameState = GAMESELECT.FRIEND;
                } else {
                    nextGameState = GAMESELECT.WORLD;
                }
                break;
            case GAMESELECT.FRIEND:
                if (direction < 0) {
                    nextGameState = GAMESELECT.WORLD;
                } else {
                    nextGameState = GAMESELECT.KEYWORD;
                }
                break;
            default:
                yield break;
        }

        var moveOutObject = GetGameSelectButtonObject(currentGameSelect);
        var moveInObject = GetGameSelectButtonObject(nextGameState);
        // 移動先に移動
        moveInObject.transform.localPosition = Utility.setVectorX(moveInObject.transform.localPosition, SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth * direction * -1);

        // 移動前
        var outTargetPosition = Utility.setVectorX(moveOutObject.transform.localPosition, SingletonMonoBehaviour<UIForward>.Instance.ScreenWidth * direction);

        // 移動後
        var inTargetPosition = Utility.setVectorX(moveInObject.transform.localPosition, 0);

        // ボタン移動
        MyTween.Add(moveOutObject, 0.25f, 0, MyTween.Loop.ONCE).Move(outTargetPosition, MyTween.EaseCubicOut, Space.Self);
        MyTween.Add(moveInObject, 0.25f, 0.2f, MyTween.Loop.ONCE).Move(inTargetPosition, MyTween.EaseCubicOut, Space.Self);

        SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_SCROLL));

        // Half a second covers both tweens (0.25, and 0.2 + 0.25). The selection, the colliders
        // and isGameSelectMoved change only after that.
        yield return new WaitForSeconds(0.5f);

        currentGameSelect = nextGameState;

        SetGameNetworkSelectCollider(true);
        ShowGameSelectParts(true);
        SetGameSelectCollider(true);

        isGameSelectMoved = false;
    }

    /// <summary>
    /// For world mode, the manner notice shows when it has never been seen or Utility.afterTime
    /// reports 24 elapsed since the stored date. The date is saved before the dialog opens, and
    /// closing the dialog goes on to the network check.
    /// </summary>
    private void NextNetLobby() {
        if (TemporaryData.Instance.currentGameMode == GameConst.GAMEMODE.WORLD) {
            if (string.IsNullOrEmpty(UserStatus.Instance.date_checkNetworkManner) ||
                Utility.afterTime(UserStatus.Instance.date_checkNetworkManner, 24)) {
                UserStatus.Instance.date_checkNetworkManner = TemporaryData.Instance.serverDateTimeString;
                UserStatus.Instance.Save();
                dialog_mannerAttension.closeAction = () => { NextNetLobbyCheckNetwork(); };
                dialog_mannerAttension.OpenDialog();
                return;
            }
        }
        NextNetLobbyCheckNetwork();
    }

    /// <summary>
    /// The network notice shows only once: date_checkNetwork is written when the dialog closes,
    /// then the lobby opens. Later calls go straight to the lobby.
    /// </summary>
    private void NextNetLobbyCheckNetwork() {
        if (string.IsNullOrEmpty(UserStatus.Instance.date_checkNetwork)) {
            dialog_networkAttension.closeAction = () => {
                UserStatus.Instance.date_checkNetwork = TemporaryData.Instance.serverDateTimeString;
                UserStatus.Instance.Save();
                SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
            };
            dialog_networkAttension.OpenDialog();
        } else {
            SceneController.instance.NextScene(SceneController.SCENE.LOBBY);
        }
    }

    /// <summary>
    /// YES resumes the saved local game in the ROOM scene; NO leads to the delete confirmation.
    /// </summary>
    private void HaveLocalBreakDataConfirm() {
        sb = new StringBuilder();
        sb.AppendLine("対面対戦の");
        sb.AppendLine("中断データがあります");
        sb.Append("再開しますか？");
        ForwardDialog.Instance.ShowDialog(sb.ToString(),
                                          ForwardDialog.ButtonText.YES,
                                          ForwardDialog.ButtonText.NO,
                                          () => {
                                              TemporaryData.Instance.SetGameMode(GameConst.GAMEMODE.LOCAL);
                                              TemporaryData.Instance.flagStartFromLocalBreakData = true;
                                              SceneController.instance.NextScene(SceneController.SCENE.ROOM);
                                          },
                                          DeleteLocalBreakDataConfirm);
    }
    /// <summary>
    /// Deleting needs a second YES. NO keeps the data, so the resume prompt comes back on the next
    /// start or friend tap.
    /// </summary>
    private void DeleteLocalBreakDataConfirm() {
        sb = new StringBuilder();
        sb.AppendLine("対面対戦の中断データを");
        sb.AppendLine("削除してよろしいですか？");
        sb.Append("※削除するまで新規で対戦できません");
        ForwardDialog.Instance.ShowDialog(sb.ToString(),
                                          ForwardDialog.ButtonText.YES,
                                          ForwardDialog.ButtonText.NO,
                                          () => { UserBreakData.Instance.Delete(); },
                                          () => { });
    }

    private bool IsLaterIOS11 {
        get {
            return false;
        }
    }
}
