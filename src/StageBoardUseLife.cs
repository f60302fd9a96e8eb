/*
 * Shows the life-use board. SetLife reads the ticket counts and lights the hearts as they were
 * before use, then Play runs the start animation, the heart-decrease effect and the end animation.
 * Play waits on two flags: waitAnim is cleared by EndAnim or lifeDecEnd, and waitChangeAnim by
 * lifeHide or the label-change coroutine that lifeHide starts.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class StageBoardUseLife : MonoBehaviour 
{
	[SerializeField]
	private UISprite stageShade = null;
	[SerializeField]
	private Transform trnLivesAll = null;
	[SerializeField]
	private Transform[] lives = null;
	[SerializeField]
	private UILabel label_LifeAdd = null;
	[SerializeField]
	private UILabel label_LifeNoUse = null;
	private bool waitAnim = false;

	[SerializeField]
	private StageBoardHeartDecrease anim_heartDecrease	= null;
	private bool waitChangeAnim							= false;

	private bool useLife	= false;
	private int currentLife = 0;
	private int prevLife	= 0;
	private int maxLife		= 0;

	public void SetLife(bool useLife)
	{
		currentLife	= Ticket.Instance.GetCurrentTicket();
		// prevLife is the count before this use: with 2 tickets left after using one, prevLife is
		// 3 and hearts 0 to 2 are lit; lives needs at least five entries.
		prevLife	= useLife ? currentLife+1 : currentLife ;
		maxLife		= Ticket.Instance.maxTicket;
		for( int i = 0; i < 5; ++i )
		{
			lives[i].GetComponent<LifeObject>().ShowActive( (prevLife > i) );
		}
		// Lives above the maximum appear as a text bonus: with a maximum of 5 and prevLife 7, the
		// label reads "+2".
		label_LifeAdd.gameObject.SetActive( (prevLife > maxLife) );
		label_LifeAdd.text = "+" + (prevLife-maxLife);
		this.useLife = useLife;
		anim_heartDecrease.gameObject.SetActive( false );
	}
	public IEnumerator Play()
	{
		if( useLife == false )
		{
			label_LifeNoUse.gameObject.SetActive( true );
            trnLivesAll.transform.localPosition = trnLivesAll.transform.localPosition.setVectorY(-97f);			//テキストがないときの移動
		}
		else
		{
			label_LifeNoUse.gameObject.SetActive( false );
            trnLivesAll.transform.localPosition = trnLivesAll.transform.localPosition.setVectorY(-73f);               //テキストがあるときの移動
		}


		gameObject.SetActive( true );
		GetComponent<Animator>().Play( "Base Layer.RoomStageUseLifeStart" );
		stageShade.gameObject.SetActive( true );
		var alpha = 0.01f;
		stageShade.alpha = alpha;
		DOTween.To( ()		=> { return alpha; } ,
						(p) => { stageShade.alpha = p; return; } ,
						0.5f, 0.5f );
		
		waitAnim = true;
		while( waitAnim )
		{
			yield return null;
		}

		if( useLife )
		{
			var targetPosition = 0f;
			// The effect is placed on the heart being lost, lives[prevLife-1]; when more than five
			// lives were held, it goes at the bonus label's x plus half its width.
			if( prevLife <= 5 )
			{
				targetPosition = lives[prevLife-1].transform.localPosition.x;
			}
			else
			{
				targetPosition = label_LifeAdd.transform.localPosition.x + (label_LifeAdd.width / 2);
			}
			anim_heartDecrease.transform.localPosition = anim_heartDecrease.transform.localPosition.setVectorX( targetPosition );
			anim_heartDecrease.gameObject.SetActive( true );

			waitAnim = true;
			waitChangeAnim = true;
			while( waitAnim )
			{
				yield return null;
			}

			anim_heartDecrease.gameObject.SetActive( false );

			// This condition matches the branch in lifeHide that starts _ChangeLifeText, so Play
			// waits for waitChangeAnim only when the label change runs over time.
			if( prevLife > maxLife )
			{
				while( waitChangeAnim )
				{
					yield return null;
				}
			}
		}
		// A one-second pause comes before the shade fades from 0.5 to 0.01 and the end animation
		// plays.
		yield return new WaitForSeconds( 1f );

		alpha = 0.5f;
		DOTween.To( ()		=> { return alpha; } ,
						(p) => { stageShade.alpha = p; return; } ,
						0.01f, 0.5f );
		GetComponent<Animator>().Play( "Base Layer.RoomStageUseLifeEnd" );

		waitAnim = true;
		while( waitAnim )
		{
			yield return null;
		}

		stageShade.gameObject.SetActive( false );
		gameObject.SetActive( false );
	}

	public void EndAnim()
	{
		waitAnim = false;
	}

	public void lifeHide()
	{
		// currentLife+1 is the count before use: at or below the maximum, the heart at index
		// currentLife is turned off; otherwise the bonus label is updated.
		if( (currentLife+1) <= maxLife )
		{
			lives[currentLife].GetComponent<LifeObject>().ShowActive( false );
			waitChangeAnim = false;
		}
		else if( (currentLife+1) > maxLife )
		{
			StartCoroutine( "_ChangeLifeText" );
		}
	}   //! lifeHide()
	private IEnumerator _ChangeLifeText()
	{
		var duration = 0.5f;
		var animValue = 1f;
		var animAlpha = 0.1f;
		DOTween.To( ()		=> { return animValue; } ,
						(a) => { label_LifeAdd.alpha = a; return; } ,
						animAlpha, duration );
		yield return new WaitForSeconds( duration );

		label_LifeAdd.alpha = animAlpha;

		// With a maximum of 5, going from 7 to 6 fades the label back in as "+1", and going from 6
		// to 5 leaves no bonus, so the label is hidden.
		if( currentLife > maxLife )
		{
			animValue = animAlpha;
			label_LifeAdd.text = "+" + (currentLife-maxLife);
			DOTween.To( ()		=> { return animValue; } ,
							(a) => { label_LifeAdd.alpha = a; return; } ,
							1.0f, duration );
			yield return new WaitForSeconds( duration );
		}
		else
		{
			label_LifeAdd.gameObject.SetActive( false );
		}

		waitChangeAnim = false;
	}   //! _ChangeLifeText()

	public void lifeDecEnd()
	{
		waitAnim = false;
	}   //! lifeDecEnd()

}
