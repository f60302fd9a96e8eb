/*
 * Declares a button type that requires a drag-scroll component alongside it, and a static helper
 * that resizes and repositions a press-effect sprite to fit its base sprite. The helper acts only
 * when the two sprite names form one of a few fixed pairs, and otherwise leaves the push sprite as
 * it is.
 */
using UnityEngine;

[RequireComponent(typeof(NGUIDragScrollView))]
public class NGUIButtonAndScroll : NGUIButton
{
}

public class NGUIButtonSizeAdjuster
{
	/// <summary>
	/// Each pair check stands alone, and any pair that matches sets the push sprite's size and
	/// position. For example, a 100x60 "menu_icon" base with an "eff_icon_on_add" push gives a
	/// 130x90 push sprite whose y is 3 above the base's y.
	/// </summary>
	public static void SizeAdjsut( UISprite baseSprite, UISprite pushSprite )
	{
		// Returns at once when either sprite is missing, because every check below reads both
		// sprite names.
		if ( baseSprite == null || pushSprite == null) return;
		
		if( baseSprite.spriteName.CompareTo("menu_icon") == 0 &&
		    pushSprite.spriteName.CompareTo("eff_icon_on_add") == 0)
		{
			pushSprite.width = baseSprite.width + 30;
			pushSprite.height = baseSprite.height + 30;		
			pushSprite.transform.localPosition = Utility.setVectorY( pushSprite.transform.localPosition, baseSprite.transform.localPosition.y + 3);
		}
		if( baseSprite.spriteName.CompareTo("gr_menu_icon") == 0 &&
		    pushSprite.spriteName.CompareTo("eff_gr_menu_icon") == 0)
		{
			pushSprite.width = baseSprite.width + 30;
			pushSprite.height = baseSprite.height + 30;		
			pushSprite.transform.localPosition = Utility.setVectorY( pushSprite.transform.localPosition, baseSprite.transform.localPosition.y + 3);
		}
		if( baseSprite.spriteName.CompareTo("bk_menu_icon") == 0 &&
		    pushSprite.spriteName.CompareTo("eff_icon_on_add") == 0)
		{
			pushSprite.width = baseSprite.width + 30;
			pushSprite.height = baseSprite.height + 30;		
			pushSprite.transform.localPosition = Utility.setVectorY( pushSprite.transform.localPosition, baseSprite.transform.localPosition.y + 3);
		}
		
		if( baseSprite.spriteName.CompareTo("icon_red_1") == 0 &&
		    pushSprite.spriteName.CompareTo("eff_icon_red_1") == 0)
		{
			pushSprite.width = baseSprite.width + 20;
			pushSprite.height = baseSprite.height + 20;		
			// Unlike the menu icon pairs, this pair copies the whole base position, with no y
			// offset.
			pushSprite.transform.localPosition = baseSprite.transform.localPosition;		
		}
		

		if( baseSprite.spriteName.CompareTo("tab_frm") == 0 ||
		   baseSprite.spriteName.CompareTo("tab_frm_off") == 0)
		{
			if( pushSprite.spriteName.CompareTo("eff_tab_frm") == 0)
			{
				pushSprite.width = baseSprite.width + 10;
				// The height is fixed at 120 whatever the base height is, while the width still
				// follows the base width plus 10.
				pushSprite.height = 120;		
				pushSprite.transform.localPosition = baseSprite.transform.localPosition;
			}
		}
	}
}
