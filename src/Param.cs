/*
 * Holds per-user parameters keyed by an integer id in a shared instance; lookups by the VALUE enum
 * convert to that id, and a missing id yields a zeroed placeholder instead of an error.
 */
using UnityEngine;
using System.Collections.Generic;

// User固有パラメータ
public class Param
{
	private static Param _instance = null;
	public static Param Instance {
		get {
			if( _instance == null ) {
				_instance = new Param();
				_instance.paramList = new Dictionary<int, ParamData>();
			}
			return _instance;
		}
	}

	private Dictionary<int, ParamData> paramList = null;

	public const int ROLE_SET_PURCHASE = 1;
	public const int ROLE_SET_GIFTED = 2;


	/// <summary>
	/// User固有パラメータ追加
	/// </summary>
	public void AddParam(int value, int num, string date, string text)
	{
		if(paramList.ContainsKey(value))
		{
			paramList.Remove(value);
		}
		paramList.Add(value, new ParamData(value, num, date, text));
	}
	
	/// <summary>
	/// User固有パラメータ取得
	/// </summary>
	public ParamData GetParam(VALUE value)
	{
		// Example: GetParam(VALUE.ROLE_SET) looks up id 31.
		return GetParam((int) value);
	}

	/// <summary>
	/// User固有パラメータ取得
	/// </summary>
	public ParamData GetParam(int value)
	{
		if( paramList.ContainsKey(value) ){
			return paramList[value];
		} else {
			// The placeholder has num 0 and empty strings and is not stored in paramList.
			return new ParamData(value);
		}
	}
	
	/// <summary>
	/// User固有パラメータデータ削除
	/// </summary>
	public void ClearData()
	{
		paramList.Clear();
	}

	/// <summary>
	/// Values are explicit, so their order does not matter; GOOD_NUM_RECEIVE is 21 though listed
	/// after GOOD_NUM at 22.
	/// </summary>
	public enum VALUE {
		SCORE_DAILY = 11,
		SCORE_MONTHLY = 12,
		SCORE_TOTAL = 13,
		GOOD_NUM = 22,
		GOOD_NUM_RECEIVE = 21,
		ROLE_SET = 31,
	}

	public class ParamData {
		public ParamData(int value) {
			this.value = value;
			this.num = 0;
			date = string.Empty;
			text = string.Empty;
		}
		public ParamData(int value, int num, string date, string text) {
			this.value = value;
			this.num = num;
			this.date = date;
			this.text = text;
		}
		
		public int value { get; private set; }
		public int num { get; private set; }
		public string date { get; private set; }
		public string text { get; private set; }
	}
}
