/*
 * Tracks the player's ticket count and VIP state as last received from the server, and works out
 * from local elapsed time how many tickets have healed since then. SetTicket stores the server
 * values and records the local time they arrived. GetCurrentTicket then applies daily or per-span
 * healing before it returns the count. Heal mode defaults to DAY until SetTicket reads it from the
 * master define.
 */
using System;
using UnityEngine;

public class Ticket{
	private static Ticket _instance;
	public static Ticket Instance{
		get{
			if(_instance == null){
				_instance = new Ticket();
				_instance.healType = HEALTYPE.DAY;
			}
			return _instance;
		}
	}

	public HEALTYPE healType{ get; private set; }
	public int maxTicket{ get; private set; }
	public string timeTicket{ get; private set; }
	public string timeCheck{ get; private set; }
	public int useTicket{ get; private set; }
	public int healTicket{ get; private set; }
	public int healSpan{ get; private set; }
	public bool isVipTicket{ get; private set; }
	public string limitVipTicket{ get; private set; }

	/// <summary>
	/// The stored count is only refreshed with healing by GetCurrentTicket, so enableGame compares
	/// it as it stands.
	/// </summary>
	int currentTicket = 0;
	int nextHealTimeLeft = 0;
	long serverReceiveTime = 0;
	/// <summary>
	/// Seconds already spent toward the next heal at server time, which is timeCheck minus
	/// timeTicket.
	/// </summary>
	int spanSecondInt = 0;
	public enum HEALTYPE{
		MINUTE = 1,
		DAY,
	}

	/// <summary>
	/// The checks run in this order: LOCAL and LOG modes, the free-life flag, active VIP, and then
	/// the stored count against the master 'tc_use' value.
	/// </summary>
	public bool enableGame(GameConst.GAMEMODE gamemode){
		if(gamemode == GameConst.GAMEMODE.LOCAL || gamemode == GameConst.GAMEMODE.LOG){
			return true;
		}
		else if(JrUtility.flagFreeLife(gamemode)){
			return true;
		}
		else if(enableVip()){
			return true;
		}
		else if(currentTicket >= MasterDefine.Instance.GetIntValue("tc_use")){
			return true;
		}
		return false;
	}

	public bool enableVip(){
		if(isVipTicket && "0000-00-00 00:00:00".CompareTo(limitVipTicket) != 0){
			TimeSpan spanTime = DateTime.Parse(limitVipTicket) - DateTime.Parse(timeCheck);
			long nowMillSeconds = Utility.getMillSeconds();
			// The VIP time left when the data arrived is the limit minus timeCheck. For example, a
			// limit two hours after timeCheck stays active until 7,200,000 ms of local time have
			// passed after serverReceiveTime.
			return spanTime.TotalMilliseconds > (nowMillSeconds - serverReceiveTime); 
		}
		return false;
	}

	public void SetTicket(int currentTicket, int maxTicket, string timeTicket, string timeCheck, byte isVipTicket, string limitVipTicket, int useTicket, int healTicket, int healSpan){
		this.currentTicket = currentTicket;
		this.maxTicket = maxTicket;
		this.timeTicket = timeTicket;
		this.timeCheck = timeCheck;
		this.isVipTicket = isVipTicket > 0?true:false;
		this.limitVipTicket = limitVipTicket;
		this.useTicket = useTicket;
		this.healTicket = healTicket;
		this.healSpan = healSpan;

		healType = (HEALTYPE)MasterDefine.Instance.GetIntValue("tc_healtype");
		serverReceiveTime = Utility.getMillSeconds();
		spanSecondInt = 0;
		if(!string.IsNullOrEmpty(timeTicket) && "0000-00-00 00:00:00".CompareTo(timeTicket) != 0 && !string.IsNullOrEmpty(timeCheck) && "0000-00-00 00:00:00".CompareTo(timeCheck) != 0){
			spanSecondInt = (int)(DateTime.Parse(timeCheck) - DateTime.Parse(timeTicket)).TotalSeconds;
		}
	}

	public void AddTicket(){
		currentTicket++;
	}

	public int GetCurrentTicket(){
		_UpdateTicketInfo();
		return currentTicket;
	}

	public string nextHealTimeLeftString(){
		if(healType == HEALTYPE.MINUTE){
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(nextHealTimeLeft / 60);
			sb.Append(":");
			// Minutes, then seconds padded to two digits, so 125 seconds gives 2:05.
			sb.Append((nextHealTimeLeft % 60).ToString("d2"));
			return sb.ToString();
		}
		return string.Empty;
	}

	void _UpdateTicketInfo(){
		if(currentTicket >= maxTicket){
			return;
		}

		// The count refills to max when the server date falls on a different calendar day from
		// timeTicket.
		if(healType == HEALTYPE.DAY){
			DateTime time = DateTime.Parse(timeTicket);
			DateTime serverDateTime = TemporaryData.Instance.serverDateTime;
			bool isUpdate = false;
			if(serverDateTime.Year == time.Year){
				if(serverDateTime.Month == time.Month){
					isUpdate = (serverDateTime.Day != time.Day);
				}
				else{
					isUpdate = true;
				}
			}
			else{
				isUpdate = true;
			}

			if(isUpdate){
				time = serverDateTime;
				currentTicket = maxTicket;
			}
		}
		else if(healType == HEALTYPE.MINUTE){
			int spanMillSeconds = (int)(Utility.getMillSeconds() - serverReceiveTime);
			if(spanMillSeconds > 1000){
				// For example, healSpan 600, spanSecondInt 100 and 200,500 ms elapsed give 600 -
				// (100 + 200) = 300 seconds left.
				nextHealTimeLeft = healSpan - (spanSecondInt + (spanMillSeconds/1000));
				// At most one heal is added per call, and the clock then restarts from now with a
				// full span.
				if(nextHealTimeLeft <= 0){
					currentTicket += healTicket;
					serverReceiveTime = Utility.getMillSeconds();
					spanSecondInt = 0;
					nextHealTimeLeft = healSpan;
				}

				if(currentTicket >= maxTicket){
					currentTicket = maxTicket;
					nextHealTimeLeft = 0;
				}
			}
		}
	}
}
