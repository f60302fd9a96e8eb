/*
 * Dialog with four koibito slots in two pairs, A and B, which callers read through koibitoA1 to
 * koibitoB2; the setters are private, so only this class changes them. Exec closes and keeps the
 * values, while back closes and clears them.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// DialogRoomForceKoibito
/// </summary>
public class DialogRoomForceKoibito : DialogBase
{
	[SerializeField] private MyInputDetector btn_exec = default;
	[SerializeField] private MyInputDetector btn_back = default;


	//===================================================
	//===================================================


	//=========================================================================================

	[HideInInspector]
	public int koibitoA1 { get; private set; }
	[HideInInspector]
	public int koibitoA2 { get; private set; }
	[HideInInspector]
	public int koibitoB1 { get; private set; }
	[HideInInspector]
	public int koibitoB2 { get; private set; }

	//====================================================
	List<int> charaList = new List<int>() {};
	//====================================================

	[SerializeField] private UILabel label_koibito_a_1 = default;
	[SerializeField] private MyInputDetector btn_a_1_L = default;
	[SerializeField] private MyInputDetector btn_a_1_R = default;

	[SerializeField] private UILabel label_koibito_a_2 = default;
	[SerializeField] private MyInputDetector btn_a_2_L = default;
	[SerializeField] private MyInputDetector btn_a_2_R = default;

	[SerializeField] private UILabel label_koibito_b_1 = default;
	[SerializeField] private MyInputDetector btn_b_1_L = default;
	[SerializeField] private MyInputDetector btn_b_1_R = default;

	[SerializeField] private UILabel label_koibito_b_2 = default;
	[SerializeField] private MyInputDetector btn_b_2_L = default;
	[SerializeField] private MyInputDetector btn_b_2_R = default;

	//=========================================================================================

	/// <summary>
	/// 上位で勝手に呼ばれる
	/// </summary>
	protected override void OverStart()
	{
		// The first handler plays the decision sound and the second only closes; no callback is
		// raised, so the choice is available only through the properties.
		btn_exec.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();
			}
		);

		btn_back.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_DECISION);
			},
			() => {
				CloseDialog();

				// Back leaves all four slots at 0 whatever was chosen, while exec leaves them as
				// they were.
				koibitoA1 = 0;
				koibitoA2 = 0;
				koibitoB1 = 0;
				koibitoB2 = 0;
			}
		);

		// The left and right arrows of all four slots share this pattern: they play the scroll
		// sound and their second handler is empty, so neither the slot value nor its label changes
		// here.
		btn_a_1_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_a_1_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_a_2_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_a_2_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_b_1_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_b_1_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_b_2_L.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);

		btn_b_2_R.EntryTapAction(
			() => {
				PlaySe(SoundStore.LIST.SE_SCROLL);
			},
			() => {
			}
		);
	}
}
