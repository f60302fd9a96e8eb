/*
 * Shows the phase card for a turn. One of the Set methods fills the date label, main image and
 * message, then Play fades in a shade and keeps the board active until EndAnim is called.
 * ShadeFadeAnim fades the shade out separately, because Play deactivates only the board itself.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class StageBoardTurnDate : MonoBehaviour 
{
	[SerializeField]
	private UISprite stageShade = null;
	[SerializeField]
	private UILabel label_date;
	[SerializeField]
	private UITexture tex_main;
	[SerializeField]
	private UILabel label_msg;

	[SerializeField]
	private Texture2D texRealCharacter = null;
	[SerializeField]
	private Texture2D texDay = null;
	[SerializeField]
	private Texture2D texEvening = null;
	[SerializeField]
	private Texture2D texExecute = null;
    [SerializeField]
    private Texture2D texNight = null;
    [SerializeField]
    private Texture2D texMidNight = null;

    private bool waitAnim = false;

	public void SetRealCharacter(int turnDate)
	{
		// The real-character card shows no date, so turnDate is ignored here.
		label_date.text = string.Empty;
		tex_main.mainTexture = texRealCharacter;
		tex_main.MakePixelPerfect();
		label_msg.text = "あなたの本当の姿を確認してください";
	}
	public void SetDay(int turnDate)
	{
		// The turn number is followed by the suffix, so turn 3 shows "3nm"; MakePixelPerfect
		// resizes the texture widget to the new image.
		label_date.text = turnDate + "nm";
		tex_main.mainTexture = texDay;
		tex_main.MakePixelPerfect();
		label_msg.text = "制限時間まで市民たちで\n人狼が誰か話し合ってください";
	}
	public void SetEvening(int turnDate)
	{
		label_date.text = turnDate + "nm";
		tex_main.mainTexture = texEvening;
		tex_main.MakePixelPerfect();
		label_msg.text = "日没が迫っています\n人狼だと思うプレイヤーに投票しましょう";
	}
	public void SetExecute(int turnDate)
	{
		label_date.text = turnDate + "nm";
		tex_main.mainTexture = texExecute;
		tex_main.MakePixelPerfect();
		label_msg.text = "処刑されるプレイヤーが決まりました";
	}
	public void SetNight(int turnDate)
	{
		label_date.text = turnDate + "nm";
		tex_main.mainTexture = texNight;
		tex_main.MakePixelPerfect();
		label_msg.text = "夜の行動を行ってください";
	}
    public void SetMidNight( int turnDate )
    {
        label_date.text = turnDate + "nm";
        tex_main.mainTexture = texMidNight;
        tex_main.MakePixelPerfect();
        label_msg.text = "夜も更け・・・";
    }

    public IEnumerator Play()
	{
		waitAnim = true;

		gameObject.SetActive( true );
		stageShade.gameObject.SetActive( true );
		// The getter returns this local alpha, so the tween starts at 0.01 and writes values up to
		// 0.5 into the shade over 0.5 seconds.
		var alpha = 0.01f;
		stageShade.alpha = alpha;
		DOTween.To( ()		=> { return alpha; } ,
						(p) => { stageShade.alpha = p; return; } ,
						0.5f, 0.5f );

		// Polls once per frame; the board stays visible until EndAnim clears the flag.
		while( waitAnim )
		{
			yield return null;
		}

		gameObject.SetActive( false );
	}   //! Play()

	/// <summary>
	/// Fades the shade from 0.5 to 0.01 in 0.3 seconds, then deactivates it; Play leaves the shade
	/// active, so this is what hides it.
	/// </summary>
	public void ShadeFadeAnim()
	{

		var alpha = 0.5f;
		DOTween.To( ()		=> { return alpha; } ,
						(p) => { stageShade.alpha = p; return; } ,
						0.01f, 0.3f )
				.OnComplete(() => 
				{
					stageShade.gameObject.SetActive( false );
				} );
	}

	public void EndAnim()
	{
		waitAnim = false;
	}
}
