/*
 * Shows one room rule as a row with a label, a parameter value, a help button, a negative overlay
 * and optional character cards. Set stores the message target and the change-message name, then
 * draws the value through the virtual SetParamView. UpdateParam changes the value, redraws it and
 * notifies messageTarget using msgChange. Subclasses extend the row through execAwake,
 * SetParamView and the min/max setters.
 */
using System.Collections.Generic;
using UnityEngine;

public class RuleObject : MonoBehaviour
{
	[SerializeField] protected UILabel ruleLabel;
	[SerializeField] protected UILabel paramLabel;
	[SerializeField] protected MyInputDetector btn_help;
	[SerializeField] protected GameObject negative;
	[SerializeField] protected CharaCard charaCard;

	protected string unitText = null;

	protected GameObject messageTarget = null;
	protected string msgChange = null;

    /// <summary>
    /// Keyed by character id, so Dictionary.Add throws ArgumentException on a duplicate id,
    /// including when SetCharaIconList is called a second time with the same first id.
    /// </summary>
    private Dictionary<int, CharaCard> charaCardList = new Dictionary<int, CharaCard>();

    public int ruleId { get; protected set; }

	public int ruleParam { get; protected set; }

	public bool ruleNegative { get; protected set; }

	private void Awake()
	{
		btn_help.EntryTapAction(
			() =>
			{
				SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION));
			},
			() =>
			{
				messageTarget.SendMessage("OnTapHelp", this, SendMessageOptions.DontRequireReceiver);
			}
		);

		// execAwake runs after the help button is registered, letting subclasses attach their own
		// buttons.
		execAwake();
	}

	protected virtual void execAwake()
	{
	}

	public virtual void Set(GameObject messageTarget, int ruleId, string ruleText, string unitText, int ruleParam, string msgChange)
	{
		this.messageTarget = messageTarget;
		this.msgChange = msgChange;
		this.ruleId = ruleId;
		this.ruleParam = ruleParam;
		this.unitText = unitText;
		ruleLabel.text = ruleText;

		// The card stays hidden unless SetCharaIconList is called afterwards.
		charaCard.gameObject.SetActive(false);
		SetParamView();
	}

	public void SetCharaIconList(List<int> charaIds)
	{
		// An empty list leaves every card untouched. Otherwise the first id reuses the scene card,
		// and each remaining id clones it under the same parent.
		if (charaIds.Count == 0)
		{
			return;
		}

		charaCard.gameObject.SetActive(true);
		charaCard.SetCard(charaIds[0]);
		charaCardList.Add(charaIds[0], charaCard);

		if (charaIds.Count > 1)
		{
			for (int i = 0; i < charaIds.Count-1; ++i)
			{
				CharaCard card = Instantiate(charaCard, charaCard.transform.parent);
				card.gameObject.SetActive(true);
				card.SetCard(charaIds[i + 1]);
				charaCardList.Add(charaIds[i + 1], card);
			}
		}
	}

	public void SetShowCharaIcon(List<int> useCharaIds)
	{
		int useNum = 0;

		foreach (int charaId in charaCardList.Keys)
		{
			if (useCharaIds.Contains(charaId))
			{
				useNum++;
			}
		}

		// 表示数でサイズ調整
		float scale = 0.3f;
		// Cards are placed from right to left, ending at startX. For example, with useNum 3 the
		// matches get x = 127, 190 and 253 in the dictionary's enumeration order. A single match
		// is drawn larger, at 237.
		float startX = 253f;
		float offsetX = 63f;
		float posY = 47f;

		if (useNum == 1)
		{
			scale = 0.45f;
			startX = 237f;
			posY = 26f;
		}

		int count = 0;

		foreach (int charaId in charaCardList.Keys)
		{
			charaCardList[charaId].gameObject.SetActive(false);
			if (useCharaIds.Contains(charaId))
			{
				charaCardList[charaId].gameObject.SetActive(true);
				charaCardList[charaId].GetComponent<CharaCard>().SetScale(scale);
				charaCardList[charaId].transform.localPosition = new Vector3(startX - offsetX * (useNum-count-1), posY, -1);
				count++;
			}
		}
	}

	public virtual void UpdateParam(int ruleParam)
	{
		this.ruleParam = ruleParam;
		SetParamView();

		// SendMessage is sent here without DontRequireReceiver, so Unity logs an error if
		// messageTarget has no method with that name.
		if (!string.IsNullOrEmpty(msgChange))
		{
			messageTarget.SendMessage(msgChange, this);
		}
	}

	public virtual void UpdateActive(bool ruleActive)
	{
		ruleNegative = !ruleActive;
		negative.gameObject.SetActive(!ruleActive);
	}

	protected virtual void SetParamView()
	{
		paramLabel.text = ruleParam.ToString();
	}

	/// <summary>
	/// Shows the given value without storing it in ruleParam.
	/// </summary>
	public virtual void SetParamView(int param)
	{
		paramLabel.text = param.ToString();
	}

	/// <summary>
	/// The base class ignores the min and max values; RuleObjectNum overrides these methods to
	/// clamp ruleParam.
	/// </summary>
	public virtual void SetMinValue(int minValue)
	{
	}

	public virtual void SetMaxValue(int maxValue)
	{
	}
}
