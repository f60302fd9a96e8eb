/*
 * Shows one record row as a name label and a value label whose text arrives already formatted.
 */
using UnityEngine;

public class RecordObject : MonoBehaviour {

	[SerializeField]
	private UILabel label_name;
	[SerializeField]
	private UILabel label_value;

	public void Set(string recName,string recValue)
	{
		this.label_name.text = recName;
		this.label_value.text = recValue;
	}

}
