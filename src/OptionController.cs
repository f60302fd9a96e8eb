/*
 * Builds and runs the options screen: a scrolling list of setting rows generated from the UNITS
 * table, plus name and icon changes and a set of developer actions. Each table row names a handler
 * as a string. When a row reports a change, CallMethod passes that name and the row's parameter
 * array to Unity's SendMessage, which calls the private method of the same name on this object.
 * Rows marked not-for-production are built only in debug configurations. In debug builds, a
 * five-second loop refreshes any cached device-info rows. Handlers that talk to the server wait on
 * the enumWait and enumSuccess flags, which they share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Zensatra.Notification;
using Zensatra.Ad;
using Zensatra.IAP;

public class OptionController : SceneBehaviour
{
	[SerializeField] private MyInputDetector btn_back;
	[SerializeField] private MyInputDetector btn_changeName;
	[SerializeField] private MyInputDetector btn_changeIcon;
	[SerializeField] private UILabel label_name;
	[SerializeField] private UILabel label_goodNum;
	[SerializeField] private UITexture tex_icon;
	[SerializeField] private NGUIScrollView scrollView;
	[SerializeField] private Transform unitsViewRoot;
	[SerializeField] private OptionOneButton prefab_OneButton;
	[SerializeField] private OptionTwoButton prefab_TwoButton;
	[SerializeField] private OptionNumButton prefab_NumButton;
	[SerializeField] private OptionNum prefab_Num;
	[SerializeField] private Transform unitsViewTail;
	/// <summary>
	/// Cached status rows that ExecUpdate rewrites every five seconds; a row is cached only when a
	/// NUM row with the matching ID is built, and otherwise stays null.
	/// </summary>
	private OptionNum batteryInfos = null;
	private OptionNum connectType = null;
	private OptionNum connectNum = null;
	[SerializeField] private DialogChangeIcon dialog_changeIcon;
	[SerializeField] private DialogConfirmCode dialog_confirmCode;
	[SerializeField] private DialogOptionHelp dialog_help;

	/// <summary>
	/// One row per option, read by position through the INFO_ constants. Column 0 decides whether
	/// the row is built outside debug builds. Columns 6 and 7 hold min/max for NUMBUTTON rows, but
	/// column 6 holds the "off" label for TWOBUTTON rows. Adding a row needs an ID, a UNITTYPE and,
	/// for button rows, the exact name of a method on this class.
	/// </summary>
	private static readonly object[][] UNITS = new object[][] {
		//			[0]:出力対象	[1]:項目		     			[2]:タイプ		   			[3]:項目名		  [4]:釦の名前	  [5]:コールバック		[6]:最小値 [7]:最大値
		new object[] { true, 		ID.HELP, 						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.OPTION_HELP, 	GraphicTextMap.ID.BUTTON_OPEN, "OpenHelp" },
		new object[] { true, 		ID.BGM, 						UNITTYPE.NUMBUTTON, 	GraphicTextMap.ID.NONE, 		GraphicTextMap.ID.NONE, "SetBgmVolume", 0, ConfigConst.SOUND_MAX},
		new object[] { true, 		ID.SE, 							UNITTYPE.NUMBUTTON, 	GraphicTextMap.ID.OPTION_SE, 	GraphicTextMap.ID.NONE, "SetSeVolume", 0, ConfigConst.SOUND_MAX},
		new object[] { true, 		ID.VIB, 						UNITTYPE.TWOBUTTON, 	GraphicTextMap.ID.OPTION_VIB, 	GraphicTextMap.ID.BUTTON_ON,  "SetVib",  GraphicTextMap.ID.BUTTON_OFF },
		new object[] { true, 		ID.TRANSFER,					UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.OPTION_USERCODE, GraphicTextMap.ID.BUTTON_CONFIRM, "OpenTransferCode" },
		new object[] { true, 		ID.TOIAWASE,					UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.OPTION_TOIAWASE, GraphicTextMap.ID.BUTTON_OPEN, "OpenToiawase" },
		new object[] { false, 		ID.DEV_USERID,					UNITTYPE.NUM, 			GraphicTextMap.ID.DEV_OPTION_USERID },
		new object[] { false,		ID.PUSH,						UNITTYPE.TWOBUTTON, 	GraphicTextMap.ID.OPTION_PUSH,     GraphicTextMap.ID.BUTTON_ON,  "SetPush", GraphicTextMap.ID.BUTTON_OFF},
		new object[] { false,		ID.INITDATA,					UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.OPTION_INITDATA, GraphicTextMap.ID.BUTTON_INIT,  "InitData"   },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_ROLE_OPENALL,   GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevOpenAllCharacter" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_LIFE_HEALALL,   GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevHealLife" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_LIFE_SET1,      GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevSetLife1" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_LIFE_SET0,      GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevSetLife0" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_REVIEW_RESET,   GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevInitTrigger" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_AD_IS_OPEN,     GraphicTextMap.ID.DEV_BUTTON_EXEC,	"BootISAd" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_AD_BANNER_HIDE, GraphicTextMap.ID.DEV_BUTTON_EXEC,	"HideBanner" },
		new object[] { false, 		ID.SCREEN_SIZE,					UNITTYPE.NUM, 			GraphicTextMap.ID.DEV_OPTION_SCREENSIZE},
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_IAB_SKIP_RECEIPT, GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevPurchaseCfgOn" },
		new object[] { false,		ID.DEV_PURCHASE_TO, 			UNITTYPE.TWOBUTTON, 	GraphicTextMap.ID.DEV_OPTION_IAB_TIMEOUT, GraphicTextMap.ID.BUTTON_ON,  "DevPurchaseTimeOut",  		GraphicTextMap.ID.BUTTON_OFF},
		new object[] { false,		ID.DEV_PURCHASE_ERR, 			UNITTYPE.TWOBUTTON, 	GraphicTextMap.ID.DEV_OPTION_IAB_ERR,     GraphicTextMap.ID.BUTTON_ON,  "DevPurchaseResultError",	GraphicTextMap.ID.BUTTON_OFF},
		new object[] { false,		ID.DEV_PURCHASE_INIT, 			UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_IAB_INIT,    GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevPurchaseInit" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_RES_DL,      GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevResourceDownload" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_BOOTSCENE,   GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevBootScene" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_AD_AND_ERROR,GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevZensatraAdAndError" },
		new object[] { false, 		ID.NONE,						UNITTYPE.ONEBUTTON, 	GraphicTextMap.ID.DEV_OPTION_NG_CLEAR,    GraphicTextMap.ID.DEV_BUTTON_EXEC,	"DevNgClear" },
	};
	
	/// <summary>
	/// Row identifiers. The name becomes the spawned GameObject's name, and the int value is passed
	/// into each row's Init. NONE is shared by every developer button that needs no stored value.
	/// </summary>
	private enum ID {
		NONE = 0,
		HELP = 1,
		BGM = 2,
		SE = 3,
		VIB = 4,
		PUSH = 5,
		TRANSFER = 6,
		INITDATA = 7,
		TOIAWASE = 8,
		CONNECT_TYPE = 9,
		CONNECT_NUM = 10,
		BATTERY_NUM = 11,
		SCREEN_SIZE = 12,
		DEV_USERID = 13,
		DEV_PURCHASE_TO = 14,
		DEV_PURCHASE_ERR = 15,
		DEV_PURCHASE_INIT = 16,
	};

	/// <summary>
	/// Column indexes into a UNITS row. INFO_BTNLABEL_POSI equals INFO_BTNLABEL, and
	/// INFO_BTNLABEL_NEGA equals INFO_VALUE_MIN, because the meaning of column 6 depends on the row
	/// type.
	/// </summary>
	private const int INFO_PRD = 0;
	private const int INFO_ID = 1;
	private const int INFO_TYPE = 2;
	private const int INFO_LABEL = 3;
	private const int INFO_BTNLABEL = 4;
	private const int INFO_CALL_CHANGE = 5;
	private const int INFO_VALUE_MIN = 6;
	private const int INFO_VALUE_MAX = 7;
	private const int INFO_BTNLABEL_POSI = 4;
	private const int INFO_BTNLABEL_NEGA = 6;
	
	/// <summary>
	/// Selects which prefab a UNITS row is built from and which Init overload it receives.
	/// </summary>
	private enum UNITTYPE {
		ONEBUTTON = 0,
		TWOBUTTON = 1,
		NUMBUTTON = 2,
		NUM = 3,
	};

	/// <summary>
	/// Wires the header buttons, then builds every visible row from UNITS. Only after all rows
	/// exist does it refresh the scrollbars, start the status loop, play BGM and clear waitFade.
	/// </summary>
	protected override IEnumerator LateExecStart()
	{
		// Each tap action pairs a sound with the real action. Back always returns to the title
		// scene.
		btn_back.EntryTapAction(
			() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_CANCEL)); },
			() => { SceneController.instance.NextScene(SceneController.SCENE.TITLE); }
		);
		btn_changeName.EntryTapAction(
			() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION)); },
			() => { _ConfirmChangeName(ChangeName); }
		);
		btn_changeIcon.EntryTapAction(
			() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION)); },
			() => { _ConfirmChangeIcon(dialog_changeIcon, tex_icon); }
		);

		label_name.text = UserStatus.Instance.name_user;
		label_goodNum.text = Param.Instance.GetParam(Param.VALUE.GOOD_NUM_RECEIVE).num.ToString();
		SingletonMonoBehaviour<IconManager>.Instance.GetIconSelf( tex_icon );
		float nextPositionY = 0.0f;
		
		float lastYieldTime = Time.time;
		for (int u = 0; u < UNITS.Length; u++) {
			object[] unitInfo = UNITS[u];

			// A not-for-production row is skipped unless the build allows it. Photo builds need
			// APP_DEBUG. Other builds need either a Unity debug build or APP_DEBUG.
			if(!(bool)unitInfo[INFO_PRD]) {
				if(BuildConst.APP_FORPHOTO) {
					if(!BuildConst.APP_DEBUG) {
						continue;
					}
				} else {
					if(!Debug.isDebugBuild && !BuildConst.APP_DEBUG) {
						continue;
					}
				}
			}
			
			GameObject newButton = null;
			UNITTYPE unitType = (UNITTYPE)unitInfo[INFO_TYPE];

			if(unitType == UNITTYPE.ONEBUTTON) {
				newButton = GameObject.Instantiate(prefab_OneButton.gameObject);
				newButton.gameObject.layer = prefab_OneButton.gameObject.layer;
				// Every button row gets changeAction = CallMethod, so the handler name from column
				// 5 decides what a press does.
				newButton.GetComponent<OptionOneButton>().Init(
					(int)unitInfo[INFO_ID],
					(GraphicTextMap.ID)unitInfo[INFO_LABEL],
					(GraphicTextMap.ID)unitInfo[INFO_BTNLABEL],
					(string)unitInfo[INFO_CALL_CHANGE]
				);
				newButton.GetComponent<OptionOneButton>().changeAction = CallMethod;
				newButton.GetComponent<OptionOneButton>().helpAction = CallHelp;
			} else if(unitType == UNITTYPE.NUMBUTTON) {
				newButton = GameObject.Instantiate(prefab_NumButton.gameObject);
				newButton.gameObject.layer = prefab_NumButton.gameObject.layer;
				// Column 7 is unboxed as byte here, so the UNITS entry there must hold a
				// byte-typed value. Unboxing to any other type throws InvalidCastException.
				newButton.GetComponent<OptionNumButton>().Init(
					(int)unitInfo[INFO_ID],
					(GraphicTextMap.ID)unitInfo[INFO_LABEL],
					GetDefaultValue((ID)unitInfo[INFO_ID]),
					(int)unitInfo[INFO_VALUE_MIN],
					(byte)unitInfo[INFO_VALUE_MAX],
					(string)unitInfo[INFO_CALL_CHANGE]
				);
				newButton.GetComponent<OptionNumButton>().changeAction = CallMethod;
				newButton.GetComponent<OptionNumButton>().helpAction = CallHelp;
			} else if(unitType == UNITTYPE.TWOBUTTON) {
				newButton = GameObject.Instantiate(prefab_TwoButton.gameObject);
				newButton.gameObject.layer = prefab_TwoButton.gameObject.layer;
				// The current on/off state comes from GetDefaultValue. A flag stored as true shows
				// as 1.
				newButton.GetComponent<OptionTwoButton>().Init(
					(int)unitInfo[INFO_ID],
					(GraphicTextMap.ID)unitInfo[INFO_LABEL],
					GetDefaultValue((ID)unitInfo[INFO_ID]),
					(GraphicTextMap.ID)unitInfo[INFO_BTNLABEL],
					(GraphicTextMap.ID)unitInfo[INFO_BTNLABEL_NEGA],
					(string)unitInfo[INFO_CALL_CHANGE]
				);
				newButton.GetComponent<OptionTwoButton>().changeAction = CallMethod;
				newButton.GetComponent<OptionTwoButton>().helpAction = CallHelp;
			} else if(unitType == UNITTYPE.NUM) {
				newButton = GameObject.Instantiate(prefab_Num.gameObject);
				newButton.gameObject.layer = prefab_Num.gameObject.layer;
				// NUM rows only display text and have no change handler, only help.
				newButton.GetComponent<OptionNum>().Init(
					(int)unitInfo[INFO_ID],
					(GraphicTextMap.ID)unitInfo[INFO_LABEL],
					GetDefaultText((ID)unitInfo[INFO_ID]).ToString()
				);
				newButton.GetComponent<OptionNum>().helpAction = CallHelp;

				if((ID)unitInfo[INFO_ID] == ID.CONNECT_TYPE) {
					connectType = newButton.GetComponent<OptionNum>();
				}
				if((ID)unitInfo[INFO_ID] == ID.CONNECT_NUM) {
					connectNum = newButton.GetComponent<OptionNum>();
				}
				if((ID)unitInfo[INFO_ID] == ID.BATTERY_NUM) {
					batteryInfos = newButton.GetComponent<OptionNum>();
				}
			}

			newButton.gameObject.name = ((ID)unitInfo[INFO_ID]).ToString();
			newButton.transform.parent = unitsViewRoot;
			newButton.transform.localScale = Vector3.one;
			// Rows stack downward from the root. Each advance is the row's full height (twice the
			// bounds' extents) plus a 10-unit gap. An 80-high row moves the next one 90 down.
			newButton.transform.localPosition = Vector3.down * nextPositionY;
			nextPositionY += NGUIMath.CalculateRelativeWidgetBounds(newButton.transform, true).extents.y * 2.0f + 10.0f;

			// The tail marker follows the last row so the scroll view can measure the full content
			// length.
			unitsViewTail.localPosition = Vector3.down * nextPositionY;
			// Yields a frame once more than half a second has passed since the last yield, so a
			// long list builds over several frames without blocking.
			if (Time.time - lastYieldTime > 0.5f)
			{
				yield return null;
				lastYieldTime = Time.time;
			}
		}	
		scrollView.UpdateScrollbars();
		StartCoroutine( ExecUpdate() );
		SoundManager.PlayBGM(bgm);
		waitFade = false;
	}
	
	/// <summary>
	/// Only debug configurations poll. Elsewhere the coroutine ends at once. Each pass rewrites
	/// whichever cached rows exist, then waits five seconds.
	/// </summary>
	private IEnumerator ExecUpdate()
	{
		if(!Debug.isDebugBuild && !BuildConst.APP_DEBUG) {
			yield break;
		}

		while(true) {
			if(batteryInfos != null) {
				int level = PluginUtility.getCurrentBattery();
				bool charge = PluginUtility.IsBatteryCharged();
				batteryInfos.UpdateValue(level + "% " + (charge ? "充電中" : ""));
			}
			if(connectType != null) {
				// Maps Unity's reachability enum to a display label. Carrier data is always
				// labelled "4G-LTE", whatever the actual network generation is.
				switch(Application.internetReachability) {
					case NetworkReachability.NotReachable:
						connectType.UpdateValue("圏外");
						break;
					case NetworkReachability.ReachableViaCarrierDataNetwork:
						connectType.UpdateValue("4G-LTE");
						break;
					case NetworkReachability.ReachableViaLocalAreaNetwork:
						connectType.UpdateValue("WI-FI");
						break;
					default:
						connectType.UpdateValue("不明");
						break;
				}
			}
			if(connectNum != null) {
				connectNum.UpdateValue(PluginUtility.getConnectLevel().ToString());
			}
			yield return new WaitForSeconds(5.0f);
		}
	}

	/// <summary>
	/// Supplies the starting value for NUMBUTTON and TWOBUTTON rows. Stored config bytes pass
	/// through unchanged, bool debug flags become 1 or 0, and unknown IDs give 0.
	/// </summary>
	private int GetDefaultValue( ID id )
	{
		switch( id )
		{
		case ID.BGM:
			return UserStatus.Instance.cfg_bgm;
		case ID.SE:
			return UserStatus.Instance.cfg_se;
		case ID.VIB:
			return UserStatus.Instance.cfg_vib;
		case ID.PUSH:
			return (int)UserStatus.Instance.cfg_sendpush;
		case ID.DEV_PURCHASE_TO:
			return TemporaryData.Instance.flagPurchaseTimeOut ? 1 : 0;
		case ID.DEV_PURCHASE_ERR:
			return TemporaryData.Instance.flagPurchaseResultError ? 1 : 0;
		default:
			return 0;
		}
	}
	
	/// <summary>
	/// Supplies the fixed text for NUM rows. SCREEN_SIZE reads as height first, for example "1920 *
	/// 1080". The live status IDs start empty and are filled by ExecUpdate.
	/// </summary>
	private string GetDefaultText( ID id )
	{
		switch( id )
		{
		case ID.CONNECT_TYPE:
			return string.Empty;
		case ID.CONNECT_NUM:
			return string.Empty;
		case ID.BATTERY_NUM:
			return string.Empty;
		case ID.SCREEN_SIZE:
			return Screen.height + " * " + Screen.width;
		case ID.DEV_USERID:
			return UserStatus.Instance.id_user.ToString();
		default:
			return string.Empty;
		}
	}

	// 設定項目変更時のイベント
	private void CallMethod( string methodName, object[] parameter )
	{
		// SendMessage finds the method by name, including private ones, and passes the array as
		// its single argument. Handlers with no parameters simply ignore it.
		gameObject.SendMessage(methodName, parameter);
	}

	// オプションの説明表示
	private void CallHelp(int optionId)
	{
		// Only IDs that index inside GameConst.OPTION_HELP open the dialog. Any other ID is
		// ignored without a message.
		if(GameConst.OPTION_HELP.Length > optionId) {
			dialog_help.SetInfo( optionId );
			dialog_help.OpenDialog();
		}
	}
	
	// ユーザ（引き継ぎ）名を変更する
	private void ChangeName()
	{
		// A user ID of 0 blocks renaming and shows a "not yet available" dialog.
		if(UserStatus.Instance.id_user == 0) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog( "まだ実行できません", null );
			return;
		}
		SingletonMonoBehaviour<KeyboardManager>.Instance.OpenKeyboard(
			UserStatus.Instance.name_user,
			ConfigConst.USERNAME_LENGTH,
			(result, code) => {
				if(result) {
					StartCoroutine(_ChangeName(code, label_name, OpenTransferCode));
				}
			},
			TouchScreenKeyboardType.Default
		);
	}

	// ヘルプを開く
	private void OpenHelp()
	{
		HttpConnecter.OpenHelp();
	}
	
	// BGM音量変更
	private void SetBgmVolume(object[] volume)
	{
		// Stores the raw step and applies a 0–1 volume. Multiplying by 1.0f forces float division,
		// so half of SOUND_MAX gives 0.5 rather than an integer-truncated 0.
		SoundManager.Instance.volumeBgm = ((int)volume[0] * 1.0f / ConfigConst.SOUND_MAX);
		UserStatus.Instance.cfg_bgm = (byte)(int)volume[0];
		UserStatus.Instance.Save();
	}
	
	// SE音量変更
	private void SetSeVolume(object[] volume)
	{
		SoundManager.Instance.volumeSe = ((int)volume[0] * 1.0f / ConfigConst.SOUND_MAX);
		UserStatus.Instance.cfg_se = (byte)(int)volume[0];
		UserStatus.Instance.Save();
	}
	
	// バイブレーション
	private void SetVib(object[] config)
	{
		// The TWOBUTTON row's 1/0 value is stored directly as the vibration byte.
		UserStatus.Instance.cfg_vib = (byte)(int)config[0];
		UserStatus.Instance.Save();
	}

	// プッシュ通知
	private void SetPush(object[] config)
	{
		// Saves first, then registers or unregisters notifications to match the stored value. Any
		// value other than ON unregisters.
		UserStatus.Instance.cfg_sendpush = (UserStatus.CONFIG)(int)config[0];
		UserStatus.Instance.Save();
		if(UserStatus.Instance.cfg_sendpush == UserStatus.CONFIG.ON) {
			NotificationManager.instance.Regist();
		} else {
			NotificationManager.instance.UnRegist();
		}
	}
	
	// 引き継ぎ
	private void OpenTransferCode()
	{
		StartCoroutine(_OpenTransferCode());
	}
	/// <summary>
	/// When no transfer code is stored, it requests one and polls enumWait each frame. If the
	/// request fails, it exits without showing the dialog. It then reads code_transfer again to
	/// fill the dialog.
	/// </summary>
	private IEnumerator _OpenTransferCode()
	{
		if( string.IsNullOrEmpty( UserStatus.Instance.code_transfer ) )
		{
			enumWait = true;
			enumSuccess = true;
			
			HttpConnecter.ConnectTransferCodeGet(
				false,
				(res) => {
					enumWait = false;
				},
				(res, con) => {
					enumWait = false;
					enumSuccess = false;
				}
			);
			
			while( enumWait ) {
				yield return null;
			}
			
			if( !enumSuccess ) {
				yield break;
			}
		}

		// 保存する
		dialog_confirmCode.SetInfo(UserStatus.Instance.name_user, UserStatus.Instance.code_transfer);
		// The dialog's screenshot button runs on this object's coroutine, so it ends if this scene
		// object is destroyed.
		dialog_confirmCode.shotAction = () => {
			StartCoroutine(_ScreenShot());
		};
		dialog_confirmCode.OpenDialog();
	}
	
	// データ初期化
	private void InitData()
	{
		sb = new StringBuilder();
		sb.AppendLine("保存されているデータを");
		sb.AppendLine("初期化します");
		sb.AppendLine("本当によろしいですか？");
		sb.AppendLine();
		sb.AppendLine("※購入したアイテムも初期化されます");
		sb.AppendLine("※お客様コードを使用した");
		sb.AppendLine("データの復元もできなくなりますので");
		sb.Append("ご注意ください");

		// The user ID is captured before any reset so it can be handed to InitData after the
		// server confirms.
		int prevGameUserId = UserStatus.Instance.id_user;
		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog(sb.ToString(), () => {
			// Local data is reset only in the server's success callback. The failure callback is
			// null, so a failed request leaves local data untouched.
			HttpConnecter.ConnectInitializeUser(
				(result) => {
					TemporaryData.Instance.flagConfPush = false;
					
					// 設定値は残す所は残す
					UserStatus.Instance.InitData(true, true, prevGameUserId);
					UserStatus.Instance.Save();

					// トランザクション情報を初期化する
					IAPManager.instance.ClearTransactionLog();
					
					// After the reset, Android closes the app. Other platforms return to the title
					// scene to start again.
					if(Application.platform == RuntimePlatform.Android) {
						SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("データが初期化されました\nアプリを終了します", () => {
							Application.Quit();
						});
					} else {
						SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("データが初期化されました\nタイトルへ戻ります", () => {
							SceneController.instance.NextScene(SceneController.SCENE.TITLE);
						});	// タイトルから再開させる
					}
				},
				null
			);
		},null);
	}
	
	// お問い合わせ
	private void OpenToiawase()
	{
		HttpConnecter.OpenToiawase(HttpConnecter.ToiawaseType.DEFAULT);
	}

	// 全キャラ開放
	private void DevOpenAllCharacter()
	{
		// Marks every character that is not yet owned as purchased. Characters already owned are
		// skipped.
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			foreach(int k in TemporaryData.Instance.charaList.Keys) {
				if(!TemporaryData.Instance.charaList[k].own)
				{
					TemporaryData.Instance.charaList[k].Purchase();
				}
			}
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("OK", null);
		}
	}

	// ライフ全回復
	private void DevHealLife()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			// The failure callback only clears enumWait. No dialog appears on failure.
			HttpConnecter.ConnectDevHeal (
				(result) => {
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを全回復させました", null);
				},
				(code, description) => {
					enumWait = false;
				}
			);
		}
	}

	// ライフ小
	private void DevSetLife1()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			HttpConnecter.ConnectDevLifeSet (
				1,
				(result) => {
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを１にしました", null);
				},
				(code, description) => {
					enumWait = false;
				}
			);
		}
	}

	// ライフゼロ
	private void DevSetLife0()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			HttpConnecter.ConnectDevLifeSet (
				0,
				(result) => {
					SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("ライフを０にしました", null);
				},
				(code, description) => {
					enumWait = false;
				}
			);
		}
	}

	// トリガー初期化
	private void DevInitTrigger()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			StartCoroutine(_DevInitTrigger());
		}
	}
	private IEnumerator _DevInitTrigger()
	{
		// Runs up to three server steps in order. Each step sets enumWait, waits for a callback,
		// and aborts with a failure dialog if enumSuccess was cleared. Because enumSuccess is set
		// once here, the first failure stops everything after it.
		enumSuccess = true;
		// The record reset is sent only while total plays are below 5. At 5 or more, it goes
		// straight to the trigger resets.
		if(Record.Instance.GetRecordValueAllTotal(Record.VALUE.NUM_PLAY) < 5) {
			// レポート初期化
			enumWait = true;
			HttpConnecter.ConnectDevRecordControl("for_review",
				(result) => {
					enumWait = false;
				},
				(code, description) => {
					enumWait = false;
					enumSuccess = false;
				}
			);
			while(enumWait) {
				yield return null;
			}
			if(!enumSuccess) {
				SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("初期化に失敗しました", null);
				yield break;
			}
		}

		// 婚姻トリガー
		enumWait = true;
		HttpConnecter.ConnectDevTriggerInit( 1,
			(result) => {
				enumWait = false;
			},
			(code, description) => {
				enumWait = false;
				enumSuccess = false;
			}
		);
		while(enumWait) {
			yield return null;
		}
		if(!enumSuccess) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("初期化に失敗しました", null);
			yield break;
		}

		// レポートトリガー
		enumWait = true;
		HttpConnecter.ConnectDevTriggerInit( 4,
			(result) => {
				enumWait = false;
			},
			(code, description) => {
				enumWait = false;
				enumSuccess = false;
			}
		);
		while(enumWait) {
			yield return null;
		}
		if(!enumSuccess) {
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("初期化に失敗しました", null);
			yield break;
		}

		// Review state is reset and saved locally only after every server step has succeeded.
		UserStatus.Instance.initReview();
		UserStatus.Instance.Save();

		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("初期化に成功しました", null);
	}
	
	// デバッグ購入確認ON
	private void DevPurchaseCfgOn()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			// The flag is set in memory but not saved here, so the dialog says a restart clears
			// it.
			UserStatus.Instance.cfg_DevPurchase = UserStatus.CONFIG.ON;
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("レシートチェックなしモードON\n解除するにはアプリ再起動", null);
		}
	}
	
	// テストシーン起動
	private void BootTestScene()
	{
		SceneController.instance.NextScene( SceneController.SCENE.DEV_TEST );
	}
	
	// IS起動
	private void BootISAd()
	{
		// Started by string name, which Unity requires for this coroutine to be stopped by name
		// later.
		StartCoroutine("_BootISAd");
	}
	private IEnumerator _BootISAd()
	{
		// The loading overlay stays up while the ad plays. It is hidden on both paths, including
		// when no interstitial is ready.
		SingletonMonoBehaviour<Loading>.Instance.Show(true, true);
		if(AdManager.instance.IsReadyInterstitial()) {
			bool wait = true;
			AdManager.instance.ShowInterstitial(
				() => {
					wait = false;
				}
			);
			while(wait) {
				yield return null;
			}
			// Requests the next interstitial right after the current one closes, so the next call
			// can find one ready.
			AdManager.instance.ReadyInterstitial(
				(result) => {
				}
			);
		}
		SingletonMonoBehaviour<Loading>.Instance.Show(false, false);
	}
	
	// 広告バナー隠す
	private void HideBanner()
	{
		TemporaryData.Instance.flagShowBannerAd = false;
		AdManager.instance.SetVisible(false);

		// Moves the device-info overlay to match the hidden banner.
		SingletonMonoBehaviour<UIForward>.Instance.SetDeviceInfosPosition(false);
	}

	// 課金タイムアウト切替
	private void DevPurchaseTimeOut()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			// Flips the flag each call. GetDefaultValue reads the same flag to show the switch
			// state when the screen is rebuilt.
			TemporaryData.Instance.flagPurchaseTimeOut = !TemporaryData.Instance.flagPurchaseTimeOut;
		}
	}

	// 課金結果エラー切替
	private void DevPurchaseResultError()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			TemporaryData.Instance.flagPurchaseResultError = !TemporaryData.Instance.flagPurchaseResultError;
		}
	}

	// 課金リセット
	private void DevPurchaseInit()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			PurchaseRecordManager.Init();
			IAPManager.instance.ClearTransactionLog();
			SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("初期化しました\n連続して行うとエラーになります", null);
		}
	}

	// リソース再ダウンロード
	private void DevResourceDownload()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			// Setting the resource version to 0 and raising the update flag before loading the
			// RESOURCE scene makes that scene download again.
			UserStatus.Instance.setResVersion(0);
			TemporaryData.Instance.flagUpdateResourceData = true;
			SceneController.instance.NextScene(SceneController.SCENE.RESOURCE);
		}
	}

	// テストシーン起動
	private void DevBootScene()
	{
		if(BuildConst.APP_ENV != BuildConst.ENV.PRODUCTION) {
			SceneController.instance.NextScene(SceneController.SCENE.DEV_TEST);
		}
	}

	// 広告表示擬きでエラー発生
	private void DevZensatraAdAndError()
	{
		AdManager.GetInstance("zensatra").CreateBanner(AdPlugin.Position.Bottom);
		// CauseError runs three seconds after the banner is created and throws, so the error
		// occurs while the banner is showing.
		Invoke("CauseError", 3.0f);
	}
	private void CauseError()
	{
		throw new Exception("CHECK");
	}
	
	// 部屋作成制限を解除する
	private void DevNgClear()
	{
		// Clears the room-creation restriction in memory only. It is not saved here.
		UserStatus.Instance.term_unableCreateRoom = string.Empty;
		SingletonMonoBehaviour<ForwardDialog>.Instance.ShowDialog("OK", null);
	}
}
