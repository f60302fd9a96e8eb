/*
 * Shows a countdown number of up to three digits, rendered through a separate camera onto a UI
 * texture, along with shortcut, extent and change buttons whose taps call actions assigned by
 * other code. currentActive tracks whether the timer is shown: SetActive fades it in with a
 * particle burst or fades it out, Switch toggles it instantly, and ForceEndOrg hides it without a
 * fade. Set lays out and fills the digit units, and moves them only when the digit count differs
 * from the previous call's. Hide also clears the selected state of the shortcut and extent
 * buttons.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class TimerObject : MonoBehaviour 
{
	[SerializeField] Transform objAll;
	[SerializeField] Transform numAll;

	[SerializeField] TimerUnitObject object001;
	[SerializeField] Transform renderObject001; 

	[SerializeField] TimerUnitObject object010;
	[SerializeField] Transform renderObject010;

	[SerializeField] TimerUnitObject object100;
	[SerializeField] Transform renderObject100;

	[SerializeField] Camera renderCamera;

	[SerializeField] Transform renderUITexture;

	[SerializeField] ParticleSystem burst;

	[SerializeField] MyInputDetector btn_shortcut;
	[SerializeField] MyInputDetector btn_extent;
	[SerializeField] MyInputDetector btn_change;

	[SerializeField] AudioClip se_fire;


	public const float TIME_EFF = 1.0f;

	public int lastNumber { get; private set; }

	/// <summary>
	/// The fade-in tween reads this as its start value, but its setter never writes back, so the
	/// field keeps whatever value it holds.
	/// </summary>
	[HideInInspector]
	public float progress = 0f;

	public bool currentActive { get; private set; }

	public Action shortCutAction = null;

	public Action extentAction = null;

	public Action<bool> changeAction = null;

	void Awake()
	{
		lastNumber = 0;

		currentActive = false;

		btn_shortcut.EntryTapAction(() => { },
			() =>
			{
				if (shortCutAction != null)
				{
					shortCutAction.Invoke();
				}
			});

		btn_extent.EntryTapAction(() => { },
			() =>
			{
				if (extentAction != null)
				{
					extentAction.Invoke();
				}
			});

		btn_change.EntryTapAction(() => { }, 
			() => 
			{
				// Switch flips currentActive first, so changeAction receives the negation of the
				// new state, which is the state before the tap.
				Switch(!currentActive);

				if (changeAction != null)
				{
					changeAction.Invoke(!currentActive);
				}
			});
	}

	public void SetActive(bool isActive)
	{
		// A fade runs only on an actual change of state, so repeated calls with the same value do
		// nothing.
		if (currentActive && !isActive)
		{
			currentActive = false;
			Hide(true);
		}
		else if (!currentActive && isActive)
		{
			currentActive = true;
			// Burst runs after currentActive is set to true because it emits only while active.
			Burst();
			Show(true);
		}
	}

	public void Burst()
	{
		if (currentActive)
		{
			// On first use the burst object is only activated; later calls emit 30 particles
			// directly.
			if (burst.gameObject.activeSelf)
			{
				burst.Emit(30);
			}
			else
			{
				burst.gameObject.SetActive(true);
			}
			if (se_fire != null)
			{
				SoundManager.PlaySe(se_fire, false);
			}
		}
	}

	void BurstNegative()
	{
		burst.gameObject.SetActive(false);
	}

	public void ForceEndOrg()
	{
		currentActive = false;
		// objAll stays active while Hide(false) turns off the render camera, texture and numbers
		// at once, unlike Switch(false), which deactivates objAll itself.
		objAll.gameObject.SetActive(true);
		Hide(false);
	}

	public void Switch(bool changeActive)
	{
		currentActive = changeActive;

		objAll.gameObject.SetActive(currentActive);

		if (changeActive)
		{
			Show(false);
		}
	}

	public void Show(bool tween)
	{
		// The change button is shown only in a local game.
		btn_change.gameObject.SetActive(true && TemporaryData.Instance.IsLocalGame());

		renderCamera.gameObject.SetActive(true);

		renderUITexture.gameObject.SetActive(true);

		numAll.gameObject.SetActive(true);

		if (tween)
		{
			object001.SetAlpha(0.0f);
			object010.SetAlpha(0.0f);
			object100.SetAlpha(0.0f);
			renderUITexture.GetComponent<UIWidget>().alpha = 0.0f;
			// Fades all digits and the render texture from progress to 1 over one second,
			// linearly, after a 0.1-second delay.
			DOTween.To(() => progress, 
				(p) =>
				{
					object001.SetAlpha(p);
					object010.SetAlpha(p);
					object100.SetAlpha(p);
					renderUITexture.GetComponent<UIWidget>().alpha = p;
				}, 1.0f, 1.0f).SetEase(Ease.Linear).SetDelay(0.1f);
		}
		else
		{
			object001.SetAlpha(1.0f);
			object010.SetAlpha(1.0f);
			object100.SetAlpha(1.0f);
			renderUITexture.GetComponent<UIWidget>().alpha = 1.0f;
		}
	}

	public void Hide(bool tween)
	{
		btn_change.gameObject.SetActive(false);

		SetShortcutSelected(false);
		SetExtentSelected(false);

		// This local variable hides the field, so the fade-out always runs p from 0 to 1 with
		// alpha set to 1 - p, and the render parts are turned off only when the tween completes.
		float progress = 0.0f;

		if (tween)
		{
			DOTween.To(() => progress,
				(p) =>
				{
					object001.SetAlpha(1.0f - p);
					object010.SetAlpha(1.0f - p);
					object100.SetAlpha(1.0f - p);
					renderUITexture.GetComponent<UIWidget>().alpha = 1.0f - p;
				}, 1.0f, 1.0f).SetEase(Ease.Linear).OnComplete(
				() =>
				{
					renderCamera.gameObject.SetActive(false);

					renderUITexture.gameObject.SetActive(false);

					numAll.gameObject.SetActive(false);
				});
		}
		else
		{
			renderCamera.gameObject.SetActive(false);

			renderUITexture.gameObject.SetActive(false);

			numAll.gameObject.SetActive(false);
		}
	}

	public void Set(int number)
	{
		// Numbers above 999 are clamped; for example, 1234 displays as 999.
		if (number > 999)
		{
			number = 999;
		}

		object001.gameObject.SetActive(true);
		// The tens and hundreds units show only when the number has that many digits; for example,
		// 42 shows tens and ones.
		object010.gameObject.SetActive(number >= 10);
		object100.gameObject.SetActive(number >= 100);

		renderObject001.gameObject.SetActive(true);
		renderObject010.gameObject.SetActive(number >= 10);
		renderObject100.gameObject.SetActive(number >= 100);

		if (number >= 100)
		{
			// Positions change only when the digit count changes: 42 then 37 keeps the layout,
			// while 42 then 105 moves ones to x 60, tens to 0 and hundreds to -60.
			if (lastNumber < 100)
			{
				object001.transform.localPosition = object001.transform.localPosition.setVectorX(60.0f);
				object010.transform.localPosition = object010.transform.localPosition.setVectorX(0.0f);
				object100.transform.localPosition = object100.transform.localPosition.setVectorX(-60.0f);
				// Each render copy takes its UI digit's position with x replaced by a render-space
				// offset of 0.4, 0 or -0.4, so its y and z follow the UI object.
				renderObject001.transform.localPosition = object001.transform.localPosition.setVectorX(0.4f);
				renderObject010.transform.localPosition = object010.transform.localPosition.setVectorX(0.0f);
				renderObject100.transform.localPosition = object100.transform.localPosition.setVectorX(-0.4f);
			}
		}
		else if (number >= 10)
		{
			if (lastNumber < 10 || lastNumber >= 100)
			{
				object001.transform.localPosition = object001.transform.localPosition.setVectorX(30.0f);
				object010.transform.localPosition = object010.transform.localPosition.setVectorX(-30.0f);
				renderObject001.transform.localPosition = object001.transform.localPosition.setVectorX(0.2f);
				renderObject010.transform.localPosition = object010.transform.localPosition.setVectorX(-0.2f);
			}
		}
		else
		{
			// lastNumber <= 0 also covers the first call, because Awake sets lastNumber to 0, so a
			// single digit starts centred at x 0.
			if (lastNumber >= 10 || lastNumber <= 0)
			{
				object001.transform.localPosition = object001.transform.localPosition.setVectorX(0.0f);
				renderObject001.transform.localPosition = object001.transform.localPosition.setVectorX(0.0f);
			}
		}

		// The number is split into digits; for example, 305 gives ones 5, tens 0 and hundreds 3.
		SetNumber(object001, number % 10);
		SetNumber(object010, (number / 10) % 10);
		SetNumber(object100, number / 100);

		lastNumber = number;

		// The render texture is marked as changed so that it redraws with the new digits.
		renderUITexture.GetComponent<UITexture>().MarkAsChanged();
		renderUITexture.GetComponent<UITexture>().SetDirty();
	}

	void SetNumber(TimerUnitObject target, int number)
	{
		// Each digit from 0 to 9 indexes the same position in three texture arrays: the main
		// image, the effect image and the effect mask.
		target.Set(RoomResource.Instance.timer_main[number], 
			RoomResource.Instance.timer_effMain[number], 
			RoomResource.Instance.timer_effMask[number]);
	}

	public void SetShortcutActive(bool active, bool touchable)
	{
		btn_shortcut.GetComponent<NGUIButton>().SetActive(active, touchable);
	}

	public void SetShortcutSelected(bool active)
	{
		btn_shortcut.GetComponent<NGUIButton>().SetSelected(active);
	}


	public void SetExtentActive(bool active, bool touchable)
	{
		btn_extent.GetComponent<NGUIButton>().SetActive(active, touchable);
	}

	public void SetExtentSelected(bool active)
	{
		btn_extent.GetComponent<NGUIButton>().SetSelected(active);
	}
}
