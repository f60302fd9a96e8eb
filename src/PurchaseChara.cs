/*
 * Records which character ids are owned, in a shared instance keyed by character id; ownership is
 * just the presence of a key.
 */
using UnityEngine;
using System.Collections.Generic;

// 購入済みキャラクターデータ
public class PurchaseChara
{
	private static PurchaseChara _instance = null;
	public static PurchaseChara Instance {
		get {
			if( _instance == null ) {
				_instance = new PurchaseChara();
				_instance.dataList = new Dictionary<int, PurchaseCharaData>();
			}
			return _instance;
		}
	}

	private Dictionary<int, PurchaseCharaData> dataList = null;


	/// <summary>
	/// 購入済みキャラクターデータ追加
	/// </summary>
	public void AddData(int charaId)
	{
		if(dataList.ContainsKey(charaId))
		{
			dataList.Remove(charaId);
		}
		// Re-adding an owned id replaces its entry with an equal one, so each id is held at most
		// once.
		dataList.Add(charaId, new PurchaseCharaData(charaId));
	}
	
	/// <summary>
	/// 購入済みキャラクターデータ取得
	/// </summary>
	public PurchaseCharaData GetData(int charaId)
	{
		if (dataList.ContainsKey(charaId))
		{
			return dataList[charaId];
		}
		// An unknown id gives a placeholder with charaId 0 instead of null; use IsPurchase to tell
		// owned from not owned.
		return new PurchaseCharaData(0);
	}

	/// <summary>
	/// 購入済みかを返す
	/// </summary>
	public bool IsPurchase(int charaId)
	{
		return dataList.ContainsKey(charaId);
	}
	
	/// <summary>
	/// 購入済みキャラクターデータ削除
	/// </summary>
	public void ClearData()
	{
		dataList.Clear();
	}

	public class PurchaseCharaData
	{
		public PurchaseCharaData(int charaId)
		{
			this.charaId = charaId;
		}
		
		public int charaId { get; private set; }
	}
}
