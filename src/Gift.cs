/*
 * Holds gift box entries by id in a shared instance, where adding an existing id replaces its
 * entry; entries are data holders set only through their constructor.
 */
using UnityEngine;
using System.Collections.Generic;

// ギフトBOX
public class Gift
{
	private static Gift _instance = null;
	public static Gift Instance {
		get {
			if( _instance == null ) {
				_instance = new Gift();
				_instance.giftList = new Dictionary<int, GiftData>();
			}
			return _instance;
		}
	}

	private Dictionary<int, GiftData> giftList = null;


	/// <summary>
	/// ギフトBOX追加
	/// </summary>
	public void AddGift(int id, string date, string title, string text, List<string> elementsList)
	{
		if(giftList.ContainsKey(id))
		{
			giftList.Remove(id);
		}
		giftList.Add(id, new GiftData(id, date, title, text, elementsList));
	}

	/// <summary>
	/// ギフトBOX取得
	/// </summary>
	public GiftData GetGift(int id)
	{
		// Uses the indexer directly, so an unknown id throws KeyNotFoundException instead of
		// returning a placeholder.
		return giftList[id];
	}

	/// <summary>
	/// ギフトBOX数取得
	/// </summary>
	public int GetGiftCount()
	{
		// Returns 0 only when giftList was never created; Instance always creates it.
		if (giftList!=null) return giftList.Count;
		return 0;
	}

	/// <summary>
	/// ギフトBOXリスト取得
	/// </summary>
	public Dictionary<int, GiftData>.KeyCollection GetGiftIdList()
	{
		return giftList.Keys;
	}
	
	/// <summary>
	/// ギフトBOXデータ削除
	/// </summary>
	public void ClearData()
	{
		giftList.Clear();
	}

	public class GiftData
	{
		public GiftData(){}
		public GiftData(int id, string date, string title, string text, List<string> elementsList)
		{
			this.id = id;
			this.date = date;
			this.title = title;
			this.text = text;
			// Keeps the caller's list itself, not a copy, so later changes to that list show
			// through elementsList.
			this.elementsList = elementsList;
		}
		
		public int id { get; private set; }
		public string date { get; private set; }
		public string title { get; private set; }
		public string text { get; private set; }
		public List<string> elementsList { get; private set; }
	}
}
