/*
 * Holds a scroll unit's layout coordinates and the pooled ScrollUnitObject bound to it. SetObject
 * binds and activates an object, then ReflectPosition copies the stored coordinates onto its
 * transform. UnsetObject can clear the object's ids before releasing it.
 */
using UnityEngine;

public class ScrollUnitData
{
	public virtual int getId() { return 0; }

	public ScrollUnitObject	unitObject { get; protected set; }
	public float xposition { get; protected set; }
	public float yposition { get; protected set; }
	public bool soonPool { get; protected set; }

	// action.
	public void SetSoonPool(bool active) { soonPool = active; }

	public void SetXPosition(float xposition)
	{
		this.xposition = xposition;
	}

	public void SetYPosition(float yposition)
	{
		this.yposition = yposition;
	}

	public virtual void ReflectPosition()
	{
		if(unitObject != null)
		{
			unitObject.transform.localPosition = Utility.setVectorX(unitObject.transform.localPosition, xposition);
			// yposition is kept as a positive offset and placed at negative local Y, so 120
			// becomes -120.
			unitObject.transform.localPosition = Utility.setVectorY(unitObject.transform.localPosition, -yposition);
			unitObject.SetOrgPosition(unitObject.transform.localPosition);
		}
	}

	public virtual void SetObject(GameObject messageTarget, ScrollUnitObject unitObject)
	{
		this.unitObject = unitObject;
		unitObject.ActiveObject(true);
		ReflectPosition();
	}

	public void UnsetObject(bool init = true)
	{
		if(init)
		{
			unitObject.Initialize();
		}
		unitObject = null;
	}
}
