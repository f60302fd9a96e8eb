/*
 * Runs the boot sequence as one coroutine: it shows the logo, loads local save data and master
 * tables, then makes the server calls for masters, user, icon, resources and friends, resends
 * pending purchase records, starts in-app purchasing and ads, builds the usable character list and
 * moves to the resource or title scene. Steps run strictly in order. Each network call sets the
 * shared enumWait flag, its callbacks clear it, and the coroutine polls the flag before going on.
 * BootError.SetBootError records a named checkpoint between stages.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Zensatra.IAP;
using Zensatra.Ad;

public class BootController : SceneBehaviour {

    /// <summary>
    /// Logo faded in at the start, before any loading begins.
    /// </summary>
    [SerializeField] UITexture logo;
    /// <summary>
    /// Dialog shown only when a stored boot error is found; its three actions are assigned each
    /// time before opening.
    /// </summary>
    [SerializeField] BootErrorDialog dialog_boot_error;

    /// <summary>
    /// Called through the SceneBehaviour base; every failure callback below also clears enumWait,
    /// so a failed request lets boot continue to the scene change.
    /// </summary>
    protected override IEnumerator LateExecStart() {

        // Caps rendering at 30 frames per second; the setting is global, so it holds for later
        // scenes too.
        Application.targetFrameRate = 30;

        SoundManager.SetFadeSpeed(0.5f);

        // 端についてるTest Playの表示を消す
        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosEnable(false);
        SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(false);

        // Fadeしない・最初は白
        SingletonMonoBehaviour<Fade>.Instance.SetColor(Color.white);
        // Short pause so the white fade colour is in place before the logo starts fading in.
        yield return new WaitForSeconds(0.1f);

        MyTween.Add(logo.gameObject, 1.2f, 0f, MyTween.Loop.ONCE).FadeIn(null);
        // Matches the 1.2 second fade, so the logo is fully visible before the loading indicator
        // appears.
        yield return new WaitForSeconds(1.2f);

        // Start of the minimum loading time; the loop near the end waits until 1.5 seconds have
        // passed since here, e.g. boot done after 0.4 seconds waits 1.1 more.
        float checkTime = Time.time;
        SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);

        // ローカル保存情報読み込み
        UserStatus.Instance.Load();

        // ローカル村バージョン上げる
        if ( UserStatus.Instance.localroom_version != 6 ) {
            // Any stored version other than 6, older or newer, is overwritten with 6 and saved at
            // once.
            UserStatus.Instance.setLocalRoomVersion(6);
            UserStatus.Instance.Save();
        }

        // 引継ぎコードリセット
        if( BuildConst.APP_VERSION < 3 ) {
            // Depends only on the build constant, so while APP_VERSION is below 3 the transfer
            // code is cleared and saved on every boot.
            UserStatus.Instance.SetTransferCode(string.Empty);
            UserStatus.Instance.Save();
        }

        // ブートエラー読み込み
        BootError.Instance.Load();

        // ここではすべてのマスター読み込み後にブートエラー稼働開始するので、セットしたブートエラーは送信されない
        // チェックのみ行う
        if ( BootError.Instance.CheckSendBootError() ) {

            // Hides the loading indicator so it does not cover the dialog; it is shown again after
            // the dialog closes.
            SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);

            enumWait = true;
            enumSuccess = false;
            // Closing resumes boot; the help and contact actions clear and save the stored error,
            // call HttpConnecter to open a page and quit, so the wait loop never resumes for them.
            dialog_boot_error.closeAction = () => { enumWait = false; enumSuccess = true; };
            dialog_boot_error.helpAction = () => { HttpConnecter.OpenHelpBootError(); BootError.Instance.ClearBootError(); BootError.Instance.Save(); Application.Quit(); };
            dialog_boot_error.toiawaseAction = () => { HttpConnecter.OpenToiawase(HttpConnecter.ToiawaseType.BOOTERROR); BootError.Instance.ClearBootError(); BootError.Instance.Save(); Application.Quit(); };
            dialog_boot_error.OpenDialog();

            while ( enumWait ) {
                yield return null;
            }

            // Same clear and save as the help and contact actions, done here after a plain close
            // so the stored error is handled on every path.
            BootError.Instance.ClearBootError();
            BootError.Instance.Save();

            SingletonMonoBehaviour<Loading>.Instance.Show(true, true, false);

        }

        // ブートエラー稼働開始
        BootError.Instance.PrepareBootError();
        // Checkpoints begin only after the check above, with BOOTSTART first; each later
        // SetBootError marks one finished stage.
        BootError.Instance.SetBootError(BootError.ERROR.BOOTSTART);

        // マスターデータ構築
        MasterDefine.Instance.LoadMaster();
        MasterCharacter.Instance.LoadMaster();
        MasterPlayer.Instance.LoadMaster();
        MasterExplain.Instance.LoadMaster();
        MasterStamp.Instance.LoadMaster();
        MasterNgword.Instance.LoadMaster();
        MasterThemeword.Instance.LoadMaster();
        MasterShop.Instance.LoadMaster();
        MasterRules.Instance.LoadMaster();
        MasterEvent.Instance.LoadMaster();
        // Master tables load synchronously one after another; END_LOADMASTER is recorded only once
        // all ten calls have returned.
        BootError.Instance.SetBootError(BootError.ERROR.END_LOADMASTER);

        // 戦績情報
        UserBreakData.Instance.LoadHead();
        BootError.Instance.SetBootError(BootError.ERROR.END_LOADBREAK);

        // 吹き出しマスタ仮
        MasterFukidashi.Instance.AddData(1, "通常", 1, "hkds_norm", 100);
        MasterFukidashi.Instance.AddData(2, "主張", 2, "hkds_toge", 100);
        MasterFukidashi.Instance.AddData(3, "思考", 3, "hkds_moya", 100);

        // ネットワーク
        yield return StartCoroutine(_GetMaster());
        // _GetMaster runs as a nested coroutine, so this line is reached only after it finishes.
        BootError.Instance.SetBootError(BootError.ERROR.END_GETMASTER);

        // ユーザー情報取得
        if ( UserStatus.Instance.id_user > 0 ) {

            enumWait = true;
            // Only a registered user (id above zero) is fetched; success and error both clear
            // enumWait, so a failed request does not stop the boot.
            HttpConnecter.ConnectGetUser(
                // success
                (int r) => { enumWait = false; },
                // error
                (int r, string c) => { enumWait = false; }
            );
            while ( enumWait ) { yield return null; }

            // プレイヤー自身のアイコン取得
            if ( !IconManager.Instance.ExistIcon(UserStatus.Instance.id_user) ) {
                // The icon is requested only when no local copy exists; a null byte array means
                // failure and nothing is saved, but enumWait is cleared either way.
                enumWait = true;
                HttpConnecter.ConnectIconGet(
                    UserStatus.Instance.id_user, 0,
                    // 取得完了
                    (int s, int v, byte[] d) => {
                        // 失敗だったら無視
                        if ( d != null ) {
                            IconManager.Instance.SaveIcon(UserStatus.Instance.id_user, d);
                        }
                        enumWait = false;
                    }
                );
                while ( enumWait ) { yield return null; }
            }

        }
        // Recorded for unregistered users too, whose fetches were skipped.
        BootError.Instance.SetBootError(BootError.ERROR.END_GETUSER);

        // 外部リソース情報取得
        enumWait = true;
        // Same wait pattern; the response is parsed separately, so the loop below also waits until
        // enumParseResource is false.
        HttpConnecter.ConnectGetResource(
            // success
            (int r) => { enumWait = false; },
            // error
            (int r, string c) => { enumWait = false; }
        );
        while ( enumWait ) { yield return null; }

        // Parse待ち
        while ( HttpConnecter.Instance.enumParseResource ) {
            yield return null;
        }
        BootError.Instance.SetBootError(BootError.ERROR.END_GETRESOURCEINFO);

        // フレンド一覧取得
        if ( UserStatus.Instance.id_user > 0 ) {
            enumWait = true;
            HttpConnecter.ConnectFriendList(
                0,
                // success
                (int r) => { enumWait = false; },
                // error
                (int r, string c) => { enumWait = false; }
            );
            while ( enumWait ) { yield return null; }
            // This checkpoint is recorded only when the friend list was requested.
            BootError.Instance.SetBootError(BootError.ERROR.END_GETFRIEND);
        }

        // Parse待ち
        while ( HttpConnecter.Instance.enumParseNews ) { yield return null; }
        while ( HttpConnecter.Instance.enumParseMessage ) { yield return null; }
        while ( HttpConnecter.Instance.enumParseGift ) { yield return null; }
        // Reached only after the news, message and gift parse flags are all false, each waited on
        // in turn.
        BootError.Instance.SetBootError(BootError.ERROR.END_PARSE_1);

        // Session flags are set once boot networking is done: record connection on, master and
        // resource update flags off.
        TemporaryData.Instance.flagConnectRecord = true;

        TemporaryData.Instance.flagUpdateMasterData = false;

        TemporaryData.Instance.flagUpdateResourceData = false;

        // ルール情報読み込み
        UserRule.Instance.Load();

        // スタンプ送信履歴読み込み
        UserStampHistory.Instance.Load();

        // 評価フラグリスト読み込み
        Friend.Instance.LoadExecCheckList();
        // The check uses the list just loaded, so it has to follow LoadExecCheckList.
        Friend.Instance.CheckFriendExecCheckList();

        // 直近の対戦読み込み
        Friend.Instance.LoadRecentBattle();
        
        // ローカルユーザー情報読み込み
        UserLocalUser.Instance.Load();
        BootError.Instance.SetBootError(BootError.ERROR.END_LOADLOCAL);

        // 購入情報再送信
        if ( UserStatus.Instance.id_user > 0 ) {

            // Records are loaded from local storage and only those carrying a receipt are resent,
            // one request at a time.
            PurchaseRecordManager.Load();
            List<PurchaseRecord> purchaseList = PurchaseRecordManager.getPurchaseRecordListWithReceipt();
            // 購入リスト取得
            if ( purchaseList != null ) {
                enumSuccess = true;
                for ( int ii=0; ii<purchaseList.Count; ii++ ) {
                    // Declared inside the loop so each callback pair captures a fresh variable for
                    // its own record.
                    int return_code = 200;
                    PurchaseRecord record = purchaseList[ii];
                    enumWait = true;
                    SingletonMonoBehaviour<HttpConnecter>.Instance.ConnectPurchaseResult(
                        record,
                        (int r) => { enumWait = false; return_code = r; },
                        (int r, string c) => { enumWait = false; return_code = r; }
                    );
                    while( enumWait ) { yield return null; }
                    // enumSuccess stays true only if every response is 200, 340, 341 or 344; e.g.
                    // codes 200 then 341 keep it true, while 200 then 500 make it false for the
                    // rest of the loop.
                    enumSuccess &= (return_code == 200 || return_code == 340 || return_code == 341 || return_code == 344);
                }
                if ( enumSuccess ) {
                    // Runs only when every resend was accepted, including an empty list; otherwise
                    // the manager is left untouched.
                    PurchaseRecordManager.Init();
                }
            }
            BootError.Instance.SetBootError(BootError.ERROR.END_LOCALIAP);

            // 課金情報復元
            SingletonMonoBehaviour<HttpConnecter>.Instance.InAppPurchaseInit(MasterShop.Instance.enablePurchaseCodeList());
            // Starts in-app purchasing with the product codes enabled in the shop master, then
            // waits 0.5 seconds before polling its initialized flag.
            yield return new WaitForSeconds(0.5f);
            while ( !Zensatra.IAP.IAPManager.instance.initialized ) { yield return null; }
            // Only Android also waits for purchase restore to end before EndInitalize is called.
            if( Application.platform == RuntimePlatform.Android ) { //購入復元が終わるのを待つ
                yield return new WaitForSeconds(0.5f);
                while( !Zensatra.IAP.IAPManager.instance.IsEndRestore() ) { yield return null; }
            }
            Zensatra.IAP.IAPManager.instance.EndInitalize();

            BootError.Instance.SetBootError(BootError.ERROR.END_INITIAP);

            // 再送信
            SingletonMonoBehaviour<HttpConnecter>.Instance.LoadErrorConnectLog();

        }
        

        // 広告代理店設定
        Zensatra.Ad.AdConfig.Init("jrvs", "1");

        // 動画系の代理店取得開始
        AdManager.instance.GetAdNetwork();

        // Both the default ad manager and the named instance below are polled every frame with no
        // timeout, so boot waits as long as their setup takes.
        while ( !AdManager.instance.isInitialized ) { yield return null; }

        //提携代理店の広告の先行取得
        AdManager.instance.ReadyMovie(); 
        // The interstitial callback does nothing; the call only prepares an ad ahead of time.
        AdManager.instance.ReadyInterstitial(y => { return; }); //途中で広告求められても良いように呼んで置く

        // 初期化処理
        AdManager.GetInstance("zensatra").GetAdNetwork();

        while ( !AdManager.GetInstance("zensatra").isInitialized ) { yield return null; }

        // オフライン非同期な処理でやたらめったら時間がかかったのでここにもブートエラーいれとく
        BootError.Instance.SetBootError(BootError.ERROR.END_AD);

        // キャラ使用可能リスト作成
        foreach ( int key in MasterCharacter.Instance.GetDataKeyList() ) {
            // 初期使用可能、使用Pキャラ、役職セットが有効
            bool flag = MasterCharacter.Instance.GetData(key).useDefault || PurchaseChara.Instance.IsPurchase(key) || JrUtility.IsPurchaseRoleSet();
            // A character is usable when it is a default one, bought on its own, or when the role
            // set purchase is owned, which unlocks every key at once.
            TemporaryData.Instance.charaList.Add(key, new CharaData(key, flag));
        }
        BootError.Instance.SetBootError(BootError.ERROR.END_CHARA);

        // サウンド反映
        SoundManager.Instance.volumeBgm = (float)UserStatus.Instance.cfg_bgm / (float)ConfigConst.SOUND_MAX;
        // Both volumes turn stored integer levels into a 0 to 1 ratio; the float casts avoid
        // integer division, e.g. level 5 with SOUND_MAX 10 gives 0.5 instead of 0.
        SoundManager.Instance.volumeSe = (float)UserStatus.Instance.cfg_se / (float)ConfigConst.SOUND_MAX;

        while (Time.time - checkTime < 1.5f)
            yield return null;

        SingletonMonoBehaviour<Loading>.Instance.Show(false, false, false);
        // The indicator is moved to the centre only after it has been hidden for 0.5 seconds,
        // ready for later scenes.
        yield return new WaitForSeconds(0.5f);
        SingletonMonoBehaviour<Loading>.Instance.SetPosition(Loading.POSITION.CENTER);

        // A non-empty resource URL list sends the user to the download scene first; otherwise boot
        // goes straight to the title.
        if ( TemporaryData.Instance.res_urlList.Count > 0 ) {
            BootError.Instance.SetBootError(BootError.ERROR.START_RESOURCE);
            SceneController.instance.NextScene(SceneController.SCENE.RESOURCE);
        } else {
            SceneController.instance.NextScene(SceneController.SCENE.TITLE);
        }

    }

}
