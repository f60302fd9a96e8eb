/*
 * Confirms a reward. SetInfo shows the current ticket count as life icons plus an overflow label,
 * and the exec button calls execAction.
 */
using UnityEngine;

public class DialogConfirmReward : DialogBase
{
    [SerializeField] private MyInputDetector btn_exec;
    [SerializeField] private UILabel label_text;
    [SerializeField] private LifeObject[] lifes;
    [SerializeField] private UILabel label_lifeAddCount;
    public System.Action execAction;

    // ==================================================================.
    protected override void OverStart()
    {
        btn_exec.EntryTapAction(() => { SoundManager.PlaySe(SoundStore.getSound(SoundStore.LIST.SE_DECISION), false); }, () => { if(execAction != null) { execAction(); } });
    }
    /// <summary>
    /// Lights one icon per ticket, up to maxTicket; lifes needs at least maxTicket entries.
    /// </summary>
    public void SetInfo()
    {
        int ticket = Ticket.Instance.GetCurrentTicket();
        for(int i = 0; i < Ticket.Instance.maxTicket; ++i)
        {
            lifes[i].ShowActive(i < ticket);
        }
        //ラベル
        label_lifeAddCount.gameObject.SetActive(false);
        // Tickets above the cap show as a count: with maxTicket 5 and 7 tickets, all five icons
        // light and the label reads "+2".
        if(ticket > Ticket.Instance.maxTicket)
        {
            label_lifeAddCount.gameObject.SetActive(true);
            label_lifeAddCount.text = "+" + (ticket - Ticket.Instance.maxTicket);
        }
    }
}
