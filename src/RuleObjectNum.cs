/*
 * Defines a numeric rule row whose arrows step ruleParam by one between minValue and maxValue,
 * notifying through UpdateParam. SetParamView shows valueLabels[ruleParam] when that index exists,
 * and otherwise the number followed by unitText. An arrow is hidden at its bound and whenever the
 * rule is negative.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuleObjectNum : RuleObject
{
	[SerializeField] protected MyInputDetector btn_left;
	[SerializeField] protected MyInputDetector btn_right;

	protected int minValue = 0;
	protected int maxValue = 0;
	protected string[] valueLabels = null;

	protected override void execAwake()
	{
		btn_left.EntryTapAction(
			() =>
			{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_SCROLL));
			},
			() =>
			{
				OnLeftArrow();
			}
		);
		btn_right.EntryTapAction(
			() =>
			{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_SCROLL));
			},
			() =>
			{
				OnRightArrow();
			}
		);
	}

	/// <summary>
	/// Unlike the base Set, this overload does not hide charaCard. It stores the bounds before
	/// drawing, so the arrows are correct on first display.
	/// </summary>
	public void Set(GameObject messageTarget, int ruleId, string ruleText, string unitText, int ruleParam, int minValue, int maxValue, string msgChange)
	{
		this.messageTarget = messageTarget;
		this.ruleId = ruleId;
		this.ruleParam = ruleParam;
		ruleLabel.text = ruleText;
		this.unitText = unitText;
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.msgChange = msgChange;
		SetParamView();
	}

	public void SetLabels(string[] labels)
	{
		valueLabels = labels;
	}

	/// <summary>
	/// Raising the minimum above the current value clamps the value and sends the change message;
	/// for example, a minimum of 3 with a value of 1 gives 3.
	/// </summary>
	public override void SetMinValue(int minValue)
	{
		this.minValue = minValue;
		if (ruleParam < minValue)
		{
			ruleParam = minValue;
			UpdateParam(ruleParam);
		}
	}

	public override void SetMaxValue(int maxValue)
	{
		this.maxValue = maxValue;
		if (ruleParam > maxValue)
		{
			ruleParam = maxValue;
			UpdateParam(ruleParam);
		}
	}

	/// <summary>
	/// The arrows are shown only when a step stays inside the bounds. Calling this method directly
	/// is not checked against them.
	/// </summary>
	public void OnLeftArrow()
	{
		UpdateParam(ruleParam - 1);
	}

	public void OnRightArrow()
	{
		UpdateParam(ruleParam + 1);
	}

	protected override void SetParamView()
	{
		if (valueLabels == null || ruleParam < 0 || valueLabels.Length <= ruleParam)
		{
			paramLabel.text = ruleParam.ToString();

			if (!string.IsNullOrEmpty(unitText))
			{
				paramLabel.text += unitText;
			}
		}
		else
		{
			paramLabel.text = valueLabels[ruleParam];
		}

		btn_left.gameObject.SetActive(ruleParam > minValue && !ruleNegative);
		btn_right.gameObject.SetActive(ruleParam < maxValue && !ruleNegative);
	}

	/// <summary>
	/// Draws using param and then restores ruleParam, so the label and arrow visibility reflect
	/// param while the stored value is unchanged.
	/// </summary>
	public override void SetParamView(int param)
	{
		int current = ruleParam;
		ruleParam = param;
		SetParamView();
		ruleParam = current;
	}

	/// <summary>
	/// The arrows are re-evaluated here because ruleNegative changes without SetParamView being
	/// called.
	/// </summary>
	public override void UpdateActive(bool ruleActive)
	{
		base.UpdateActive(ruleActive);
		btn_left.gameObject.SetActive(ruleParam > minValue && !ruleNegative);
		btn_right.gameObject.SetActive(ruleParam < maxValue && !ruleNegative);
	}
}
