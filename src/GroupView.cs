/*
 * Shows a faction header: SetGroup picks the name sprite for a group ID, and SetAll also tints the
 * two side decorations to match that group.
 */
using UnityEngine;

public class GroupView : MonoBehaviour {
	[SerializeField]	UISprite sp_name;
	[SerializeField]	UISprite label_kazariL;
	[SerializeField]	UISprite label_kazariR;

	/// <summary>
	/// Only ids 1 to 6 set a color. Any other id keeps the previous tint, while the name falls back
	/// to the default sprite.
	/// </summary>
	public void SetAll( int groupId ) {
		SetGroup( groupId );
		switch ( groupId ) {
			case 1: label_kazariL.color = new Color( 1, 0.8671875f, 0.0f, 1 );	label_kazariR.color = new Color( 1, 0.8671875f, 0.0f, 1 );	break;
			case 2: label_kazariL.color = new Color( 1, 0.0f, 0.0f, 1 );	label_kazariR.color = new Color( 1, 0.0f, 0.0f, 1 );	break;
			case 3: label_kazariL.color = new Color( 0.5546875f, 0.0f, 1, 1 );	label_kazariR.color = new Color( 0.5546875f, 0.0f, 1, 1 );	break;
			case 4: label_kazariL.color = new Color( 1, 0.0f, 0.9140625f, 1 );	label_kazariR.color = new Color( 1, 0.0f, 0.9140625f, 1 );	break;
			case 5: label_kazariL.color = new Color( 0.09765625f, 0.3671875f, 1, 1 );label_kazariR.color = new Color( 0.09765625f, 0.3671875f, 1, 1 );break;
			// The three-argument Color constructor leaves alpha at 1, which matches the other
			// cases.
			case 6: label_kazariL.color = new Color( 0.0f, 0.8046875f, 0.171875f );label_kazariR.color = new Color( 0.0f, 0.8046875f, 0.171875f );break;
		}
	}

	public void SetGroup( int groupId ) {
		switch ( groupId ) {
			case 1: sp_name.spriteName = "txt_shiminzinei";	break;
			case 2: sp_name.spriteName = "txt_jinrozinei"; break;
			case 3: sp_name.spriteName = "txt_youkozinei"; break;
			case 4: sp_name.spriteName = "txt_koibitozinei";	break;
			case 5: sp_name.spriteName = "txt_zonbizinei";	break;
			// Group 6 and any unlisted id share the same sprite.
			case 6:
			default: sp_name.spriteName = "txt_sonotazinei"; break;
		}
		// Called after each sprite change so the widget is resized to the newly assigned sprite.
		sp_name.MakePixelPerfect();
	}
}
