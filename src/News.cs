/*
 * Keeps news items by id in a shared instance, replacing on a duplicate id; each item carries a
 * date, title, text and a start and end date, all kept as the given strings.
 */
using UnityEngine;
using System.Collections.Generic;

// News
public class News
{
	private static News _instance = null;
	public static News Instance {
		get {
			if( _instance == null ) {
				_instance = new News();
				_instance.newsList = new Dictionary<int, NewsData>();
			}
			return _instance;
		}
	}

	private Dictionary<int, NewsData> newsList = null;


	/// <summary>
	/// News追加
	/// </summary>
	public void AddNews(int id, string date, string title, string text, string start_date, string end_date)
	{
		if(newsList.ContainsKey(id))
		{
			newsList.Remove(id);
		}
		newsList.Add(id, new NewsData(id, date, title, text, start_date, end_date));
	}

	/// <summary>
	/// News取得
	/// </summary>
	public NewsData GetNews(int id)
	{
		// An unknown id throws KeyNotFoundException rather than returning a placeholder.
		return newsList[id];
	}

	/// <summary>
	/// Newsリスト取得
	/// </summary>
	public Dictionary<int, NewsData>.KeyCollection GetNewsIdList()
	{
		return newsList.Keys;
	}
	
	/// <summary>
	/// Newsデータ削除
	/// </summary>
	public void ClearData()
	{
		newsList.Clear();
	}

	public class NewsData
	{
		/// <summary>
		/// The empty constructor leaves id at 0 and every string null.
		/// </summary>
		public NewsData(){}
		
		/// <summary>
		/// start_date and end_date are stored as given; nothing here parses or compares them.
		/// </summary>
		public NewsData(int id, string date, string title, string text, string start_date, string end_date)
		{
			this.id = id;
			this.date = date;
			this.title = title;
			this.text = text;
			this.start_date = start_date;
			this.end_date = end_date;
		}
		
		public int id { get; private set; }
		public string date  { get; private set; }
		public string title { get; private set; }
		public string text { get; private set; }
		public string start_date { get; private set; }
		public string end_date { get; private set; }
	}
}
