using System;
using UnityEngine;

/// <summary>
/// Images the room draws from code: the timer's digits, and the caption that tells how a member
/// died.
/// </summary>
public class RoomResource : SingletonMonoBehaviour<RoomResource>
{
	// Digits 0 to 9: the face, its effect and the effect's mask.
	public Texture[] timer_main = new Texture[10];
	public Texture[] timer_effMain = new Texture[10];
	public Texture[] timer_effMask = new Texture[10];

	[Serializable]
	private class DeadCaption
	{
		public int deadType;
		public Texture other;
		public Texture own;
	}

	// Captions by dead type, for other members and for the player's own member.
	[SerializeField]
	private DeadCaption[] deadCaptions = new DeadCaption[0];

	// Shown instead while the member is suspended between death and revival.
	[SerializeField]
	private Texture tex_suspend;

	/// <summary>
	/// Sets the caption for the dead type; an alive member, or a type with no caption, gets none.
	/// </summary>
	public void SetDeadText(UITexture deadText, bool isOwn, int deadType, GameConst.SUSPENDDEADSTATUS suspendStatus)
	{
		Texture caption = null;
		if (suspendStatus == GameConst.SUSPENDDEADSTATUS.SUSPEND)
		{
			caption = tex_suspend;
		}
		else if (deadType != 0)
		{
			foreach (DeadCaption c in deadCaptions)
			{
				if (c.deadType == deadType)
				{
					caption = isOwn && c.own != null ? c.own : c.other;
					break;
				}
			}
		}

		deadText.mainTexture = caption;
		if (caption != null)
		{
			deadText.MakePixelPerfect();
		}
	}
}
