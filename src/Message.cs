/*
 * Stores messages by id in a shared instance; AddMessage replaces an entry with the same id, and
 * entries cannot be changed after construction.
 */
using UnityEngine;
using System.Collections.Generic;

// メッセージ
public class Message
{
	private static Message _instance = null;
	public static Message Instance {
		get {
			if( _instance == null ) {
				_instance = new Message();
				_instance.messageList = new Dictionary<int, MessageData>();
			}
			return _instance;
		}
	}

	private Dictionary<int, MessageData> messageList = null;


	/// <summary>
	/// メッセージ追加
	/// </summary>
	public void AddMessage(int id, string date, string title, string text)
	{
		if(messageList.ContainsKey(id))
		{
			messageList.Remove(id);
		}
		messageList.Add(id, new MessageData(id, date, title, text));
	}

	/// <summary>
	/// メッセージ取得
	/// </summary>
	public MessageData GetMessage(int id)
	{
		// An unknown id throws KeyNotFoundException rather than returning a placeholder.
		return messageList[id];
	}

	/// <summary>
	/// メッセージリスト取得
	/// </summary>
	public Dictionary<int, MessageData>.KeyCollection GetMessageIdList()
	{
		// Returns the live key view, so ClearData also empties what an earlier caller holds.
		return messageList.Keys;
	}
	
	/// <summary>
	/// メッセージデータ削除
	/// </summary>
	public void ClearData()
	{
		messageList.Clear();
	}

	public class MessageData
	{
		/// <summary>
		/// The empty constructor leaves id at 0 and every string null.
		/// </summary>
		public MessageData(){}
		
		public MessageData(int id, string date, string title, string text)
		{
			this.id = id;
			this.date = date;
			this.title = title;
			this.text = text;
		}
		
		public int id { get; private set; }
		public string date { get; private set; }
		public string title { get; private set; }
		public string text { get; private set; }
	}
}
