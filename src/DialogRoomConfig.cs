/*
 * Builds the sound and vibration settings rows from the UNITS table and writes each change to the
 * sound manager and the saved user settings. OverStart walks UNITS once, instantiates a
 * number-stepper or two-button prefab for each row, seeds it from GetDefaultValue and stacks it
 * under unitsViewRoot. Each row is given its setter's name and CallMethod as changeAction, which
 * dispatches that name by SendMessage to SetBgmVolume, SetSeVolume or SetVib.
 */
using UnityEngine;



/// <summary>
/// DialogRoomConfig
/// </summary>
public class DialogRoomConfig : DialogBase
{
	[SerializeField] private Transform unitsViewRoot = default;
	[SerializeField] private OptionTwoButton prefab_TwoButton = default;
	[SerializeField] private OptionNumButton prefab_NumButton = default;

	//=========================================================================================
	//=========================================================================================
	//=========================================================================================
	enum ID
	{
		NONE = 0,
		BGM,
		SE,
		VIB,
	}

	enum UNITTYPE
	{
		NUMBUTTON = 0,
		TWOBUTTON,
	}

	/// <summary>
	/// Column indices into each UNITS row; rows are untyped object arrays, so every read is cast to
	/// the type its column holds.
	/// </summary>
	const int INFO_PRD        = 0;
	const int INFO_ID         = 1;
	const int INFO_TYPE       = 2;
	const int INFO_LABEL      = 3;
	const int INFO_BTNLABEL   = 4;
	const int INFO_CALL_CHANGE = 5;
	const int INFO_VALUE_MIN = 6;
	const int INFO_VALUE_MAX = 7;


	/// <summary>
	/// Two-button rows reuse column 4 for the positive label and column 6, the minimum in number
	/// rows, for the negative label.
	/// </summary>
	const int INFO_BTNLABEL_POSI = 4;
	const int INFO_BTNLABEL_NEGA = 6;


	/// <summary>
	/// Rows appear top to bottom in this order; a false first column marks a debug-only row. The
	/// CALL_CHANGE column must name a method of this class that takes object[], since SendMessage
	/// finds it by that string.
	/// </summary>
	static readonly object[][] UNITS = new object[][]
    {
		new object[] {
			true,
			ID.BGM,
			UNITTYPE.NUMBUTTON,
			GraphicTextMap.ID.NONE,
			GraphicTextMap.ID.NONE,
			nameof(SetBgmVolume),
			0,
			ConfigConst.SOUND_MAX,
		},
		new object[] {
			true,
			ID.SE,
			UNITTYPE.NUMBUTTON,
			GraphicTextMap.ID.OPTION_SE,
			GraphicTextMap.ID.NONE,
			nameof(SetSeVolume),
			0,
			ConfigConst.SOUND_MAX,
		},
        new object[] {
			true,
			ID.VIB,
			UNITTYPE.TWOBUTTON,
			GraphicTextMap.ID.OPTION_VIB,
			GraphicTextMap.ID.BUTTON_ON,
			nameof(SetVib),
			GraphicTextMap.ID.BUTTON_OFF,
		},
    };
    //=========================================================================================
    //=========================================================================================
    //=========================================================================================

	private bool created;

    /// <summary>
    /// SendMessage calls each method of that name on this GameObject's components, passing the
    /// whole array as one argument, so a misspelled name shows up only at run time.
    /// </summary>
    private void CallMethod(string methodName, object[] parameter)
    {
        this.gameObject.SendMessage(methodName, parameter);
    }

	private void CallHelp(int optionId)
	{
		ForwardDialog.Instance.ShowDialog("実装しなければ！", null);
    }

	private void SetBgmVolume(object[] volume)
    {
		// Scales the step to a fraction of SOUND_MAX, e.g. 5 of 10 gives 0.5, and stores the raw
		// step as a byte before saving.
		SoundManager.Instance.volumeBgm = (int)volume[0]*1.0f/ConfigConst.SOUND_MAX;
		UserStatus.Instance.cfg_bgm = (byte)(int)volume[0];
		UserStatus.Instance.Save();
    }

	private void SetSeVolume(object[] volume)
	{
		SoundManager.Instance.volumeSe = (int)volume[0]*1.0f/ConfigConst.SOUND_MAX;
		UserStatus.Instance.cfg_se = (byte)(int)volume[0];
		UserStatus.Instance.Save();
	}

	private void SetVib(object[] config)
    {
		// Only the saved setting changes here; the row's int is narrowed to a byte.
		UserStatus.Instance.cfg_vib = (byte)(int)config[0];
		UserStatus.Instance.Save();
    }

	//=========================================================================================
	//=========================================================================================
	//=========================================================================================

    protected override void OverStart()
	{
		// Rows are built once per instance, so a repeated OverStart adds no duplicates.
		if( created == true)
		{
			return;
		}

		created = true;
		float height = 0;
		float tm = Time.time;
		int length = UNITS.Length;
		for(int i = 0; i < length;i++)
		{
			var info = UNITS[i];
			if( (bool)info[INFO_PRD] == false)
			{
				if( Debug.isDebugBuild == false && BuildConst.APP_DEBUG == false)
				{
					//プロダクトモードでデバッグメニューは作成しない
					continue;
				}
			}

			GameObject go = null;
			if ((int)info[INFO_TYPE] == (int)UNITTYPE.NUMBUTTON)
			{
				GameObject getObj = (GameObject)Instantiate(prefab_NumButton.gameObject);
				getObj.gameObject.layer = prefab_NumButton.gameObject.layer;
				getObj.GetComponent<OptionNumButton>().Init(
						(int)info[INFO_ID],
						(GraphicTextMap.ID)info[INFO_LABEL], 
						GetDefaultValue((ID)info[INFO_ID]),
						(int)info[INFO_VALUE_MIN],
						(byte)info[INFO_VALUE_MAX], 
						(string)info[INFO_CALL_CHANGE]);
                getObj.GetComponent<OptionNumButton>().changeAction = CallMethod;
				getObj.GetComponent<OptionNumButton>().helpAction = CallHelp;
				go = getObj;
			}
			else if((UNITTYPE)info[INFO_TYPE] == UNITTYPE.TWOBUTTON)
			{
				GameObject getObj = (GameObject)Instantiate(prefab_TwoButton.gameObject);
				getObj.gameObject.layer = prefab_TwoButton.gameObject.layer;
				getObj.GetComponent<OptionTwoButton>().Init(
						(int)info[INFO_ID],
						(GraphicTextMap.ID)info[INFO_LABEL],
						GetDefaultValue((ID)info[INFO_ID]),
						(GraphicTextMap.ID)info[INFO_BTNLABEL],
						(GraphicTextMap.ID)info[INFO_BTNLABEL_NEGA],
						(string)info[INFO_CALL_CHANGE]);
				getObj.GetComponent<OptionTwoButton>().changeAction = CallMethod;
				getObj.GetComponent<OptionTwoButton>().helpAction  = CallHelp;
				go = getObj;
			}

			NGUITools.SetChildLayer(go.transform, this.gameObject.layer);
			go.transform.parent = unitsViewRoot;
			go.transform.localScale = Vector3.one;
			// Each row sits at the running height, which then grows by the row's bounds height
			// plus a 10-unit gap, e.g. 80-unit rows land at 0, -90, -180.
			go.transform.localPosition = Vector3.down * height;
			
			height += NGUIMath.CalculateRelativeWidgetBounds(go.transform, true).extents.y * 2 + 10;
		}
	}

    /// <summary>
    /// Seeds each row with its saved value; an id without a case, such as NONE, starts at 0.
    /// </summary>
    private int GetDefaultValue(ID id)
    {
		switch(id)
		{
			case ID.BGM:
				return UserStatus.Instance.cfg_bgm;
			case ID.SE:
				return UserStatus.Instance.cfg_se;
			case ID.VIB:
				return UserStatus.Instance.cfg_vib;
		}

		return 0;
    }
}
