/*
 * Base view for a pooled scroll unit whose empty virtual hooks subclasses override. ScrollUnitData
 * activates it and records its placed position through SetOrgPosition.
 */
using UnityEngine;

public class ScrollUnitObject : MonoBehaviour
{
	[SerializeField] public int id { get; protected set; }	// 表示ユニットごとに入力してくれ。
	public int gruopId { get; protected set; } // ユニットすべてに一意である必要はない。
	protected GameObject messageTarget;
	protected Vector3 orgPosition = Vector3.one;

	public virtual void Set(GameObject messageTarget, ScrollUnitData unitData)
	{
		this.messageTarget = messageTarget;
	}

	public virtual void FrameOut(float time, float delay)
	{ }
	
	public virtual void FrameIn(float time, float delay)
	{ }

	public void ActiveObject(bool isActive)
	{
		// The unit stays hidden while id is 0 or less, so after Initialize zeroes id, activating
		// it keeps it hidden.
		gameObject.SetActive(isActive && id > 0);
		OnActive();
	}
	
	protected virtual void OnActive()
	{ }

	public void Initialize()
	{
		id = 0;
		gruopId = 0;
		OnInitialize();
	}

	protected virtual void OnInitialize()
	{ }

	public void SetOrgPosition(Vector3 position)
	{
		orgPosition = position;
	}

	public virtual bool isInScreen(float objectY, Rect targetRect){ return false; }

	public virtual void Log(){}
}
