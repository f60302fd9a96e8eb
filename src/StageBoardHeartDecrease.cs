/*
 * Forwards calls to the parent StageBoardUseLife: call_se_raid plays the sound and has the parent
 * hide a heart, and call_end clears the parent's wait flag so its Play coroutine continues.
 */
using UnityEngine;

public class StageBoardHeartDecrease : MonoBehaviour 
{
    [SerializeField]
    private StageBoardUseLife parent = null;
    [SerializeField]
    private AudioClip se_raid = null;

    public void call_se_raid()
    {
        SoundManager.PlaySe( se_raid, false );
        call_life_hide();
    }   //! call_se_raid()

    private void call_life_hide()
    {
        parent.lifeHide();
    }   //! call_life_hide()

    public void call_end()
    {
        parent.lifeDecEnd();
    }   //! call_end()


}
