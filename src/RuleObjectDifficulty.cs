/*
 * Draws the difficulty rule the way RuleObjectNum does and also sets a sprite indexed by ruleParam
 * in DIFF_SP; the arrows here do not check ruleNegative.
 */
using UnityEngine;

public class RuleObjectDifficulty : RuleObjectNum
{
	[SerializeField] private UISprite spDiff;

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

		btn_left.gameObject.SetActive(ruleParam > minValue);
		btn_right.gameObject.SetActive(ruleParam < maxValue);

		spDiff.spriteName = GameConst.DIFF_SP[ruleParam];
	}
}
