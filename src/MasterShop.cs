/*
 * Holds shop articles keyed by articleId in a lazily created singleton and decides which of them
 * can be bought now. enableArticle is the shared filter: an article passes only when os equals 1
 * and Utility.beforeTerm accepts its endDate. Both GetArticle overloads, enablePurchaseDataList
 * and enablePurchaseCodeList run through this filter. Each article parses its underscore-separated
 * param into paramAll, which GetArticle(itemId, charaId) matches against. SaveMaster and
 * LoadMaster share a layout of version 5, a count and length-prefixed records.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Zensatra.IAP;

//ショップデータ
public class MasterShop {
	/// <summary>
	/// One article; paramAll is derived from param and is rebuilt whenever param is set by the
	/// constructor or LoadData.
	/// </summary>
	public class MasterShopData {
		public MasterShopData() {}
		public MasterShopData(int shopId,int articleId,int productType,int itemId,string articleName,string articleInfo,string code,int articlePrice,int order,int count,int os,string startDate,string endDate,string param) {
			this.shopId = shopId;
			this.articleId = articleId;
			this.productType = productType;
			this.itemId = itemId;
			this.articleName = articleName;
			this.articleInfo = articleInfo;
			this.code = code;
			this.articlePrice = articlePrice;
			this.order = order;
			this.count = count;
			this.os = os;
			this.startDate = startDate;
			this.endDate = endDate;
			this.param = param;
			ParseParam();
		}
		public int shopId { get; private set; }
		public int articleId { get; private set; }
		public int productType { get; private set; }
		public int itemId { get; private set; }
		public string articleName { get; private set; }
		public string articleInfo { get; private set; }
		public string code { get; private set; }
		public int articlePrice { get; private set; }
		public int order { get; private set; }
		public int count { get; private set; }
		public int os { get; private set; }
		public string startDate { get; private set; }
		public string endDate { get; private set; }
		public string param { get; private set; }
		public int[] paramAll { get; private set; }
		/// <summary>
		/// Writes a length int, then all fourteen fields in a fixed order that LoadData must
		/// follow; paramAll is not written and is rebuilt from param.
		/// </summary>
		public void SaveData(List<byte> datas) {
			List<byte> saveList = new List<byte>();
			#region WRITE
			Utility.WriteByteFromInt(saveList,shopId);
			Utility.WriteByteFromInt(saveList,articleId);
			Utility.WriteByteFromInt(saveList,productType);
			Utility.WriteByteFromInt(saveList,itemId);
			Utility.WriteByteFromString(saveList,articleName);
			Utility.WriteByteFromString(saveList,articleInfo);
			Utility.WriteByteFromString(saveList,code);
			Utility.WriteByteFromInt(saveList,articlePrice);
			Utility.WriteByteFromInt(saveList,order);
			Utility.WriteByteFromInt(saveList,count);
			Utility.WriteByteFromInt(saveList,os);
			Utility.WriteByteFromString(saveList,startDate);
			Utility.WriteByteFromString(saveList,endDate);
			Utility.WriteByteFromString(saveList,param);
			#endregion//WRITE
			Utility.WriteByteFromInt(datas,saveList.Count);
			datas.AddRange(saveList);
		}
		/// <summary>
		/// Reads the fields in write order and advances offset past the record.
		/// </summary>
		public void LoadData(List<byte> datas,ref int offset) {
			int length = Utility.ReadByteToInt(datas,ref offset);
			int sOffset = offset;
			#region READ
			shopId = Utility.ReadByteToInt(datas,ref offset);
			articleId = Utility.ReadByteToInt(datas,ref offset);
			productType = Utility.ReadByteToInt(datas,ref offset);
			itemId = Utility.ReadByteToInt(datas,ref offset);
			articleName = Utility.ReadByteToString(datas,ref offset);
			articleInfo = Utility.ReadByteToString(datas,ref offset);
			code = Utility.ReadByteToString(datas,ref offset);
			articlePrice = Utility.ReadByteToInt(datas,ref offset);
			order = Utility.ReadByteToInt(datas,ref offset);
			count = Utility.ReadByteToInt(datas,ref offset);
			os = Utility.ReadByteToInt(datas,ref offset);
			startDate = Utility.ReadByteToString(datas,ref offset);
			endDate = Utility.ReadByteToString(datas,ref offset);
			param = Utility.ReadByteToString(datas,ref offset);
			#endregion//READ
			// Drops bytes left inside the declared length, so offset reaches the next record even
			// if a record has extra trailing fields.
			while(offset-sOffset<length) {
				Utility.ReadByteToByte(datas,ref offset);
			}
			// Needs param to have been read, since paramAll is built from it.
			ParseParam();
		}
		/// <summary>
		/// Resets and then fills paramAll: "3_12_40" gives [3,12,40], while null or empty leaves it
		/// null. An empty or non-integer piece, as in "3__4", makes int.Parse throw.
		/// </summary>
		private void ParseParam() {
			paramAll = null;
			if(!string.IsNullOrEmpty(param)) {
				paramAll = Array.ConvertAll(param.Split('_'),i => int.Parse(i));
			}
		}
		/// <summary>
		/// Returns false when paramAll is null, as for an empty param or an article created by the
		/// empty constructor.
		/// </summary>
		public bool containInParams(int charaId) {
			if(paramAll!=null) {
				return paramAll.Contains(charaId);
			}
			return false;
		}
	};
	//-----------------
	private static MasterShop _instance;
	/// <summary>
	/// Keyed by articleId, not shopId, so articles sharing an articleId replace each other.
	/// </summary>
	private Dictionary<int,MasterShopData> dataList;

	public static MasterShop Instance {
		get {
			if(_instance==null) {
				_instance = new MasterShop();
				_instance.dataList = new Dictionary<int,MasterShopData>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Replaces an article with the same articleId instead of throwing on a duplicate key.
	/// </summary>
	public void AddData(int shopId,int articleId,int productType,int itemId,string articleName,string articleInfo,string code,int articlePrice,int order,int count,int os,string startDate,string endDate,string param) {
		if(dataList.ContainsKey(articleId)) {
			dataList.Remove(articleId);
		}
		dataList.Add(articleId,new MasterShopData(shopId,articleId,productType,itemId,articleName,articleInfo,code,articlePrice,order,count,os,startDate,endDate,param));
	}
	
	/// <summary>
	/// An unknown id yields an empty article (zeros, null strings, null paramAll), never null.
	/// </summary>
	public MasterShopData GetData(int articleId) {
		if(dataList.ContainsKey(articleId))
			return dataList[articleId];
		return new MasterShopData();
	}

	/// <summary>
	/// Returns the first enabled article, in dictionary enumeration order, whose code compares
	/// equal to the given code; otherwise it returns an empty article.
	/// </summary>
	public MasterShopData GetArticle(string code) {
		foreach(var data in dataList.Values) {
			if(!enableArticle(data)) {
				continue;
			}
			if(data.code.CompareTo(code)==0) {
				return data;
			}
		}
		return new MasterShopData();
	}

	/// <summary>
	/// Returns the first enabled article with this itemId whose paramAll contains charaId, or an
	/// empty article when none matches.
	/// </summary>
	public MasterShopData GetArticle(int itemId,int charaId) {
		List<MasterShopData> list = new List<MasterShopData>();
		foreach(var data in dataList.Values) {
			if(!enableArticle(data)) {
				continue;
			}
			if(data.itemId==itemId&&data.containInParams(charaId)) {
				return data;
			}
		}
		return new MasterShopData();
	}

	/// <summary>
	/// Builds one product from the code and productType of each currently enabled article.
	/// </summary>
	public List<IAPManager.ZensatraProduct> enablePurchaseCodeList() {
		return enablePurchaseDataList().ConvertAll(i => new IAPManager.ZensatraProduct(i.code,i.productType));
	}
	/// <summary>
	/// Lists every article that passes enableArticle, in dictionary enumeration order.
	/// </summary>
	public List<MasterShopData> enablePurchaseDataList() {
		List<MasterShopData> list = new List<MasterShopData>();
		foreach(var data in dataList.Values) {
			if(!enableArticle(data)) {
				continue;
			}
			list.Add(data);
		}
		return list;
	}
	/// <summary>
	/// An article is enabled only when os is 1 and Utility.beforeTerm returns true for its endDate;
	/// startDate is not checked here.
	/// </summary>
	private bool enableArticle(MasterShopData article) {
		if(article.os != 1) {
			return false;
		}
		//期限内
		if(!Utility.beforeTerm(article.endDate)) {
			return false;
		}
		return true;
	}

	public void ClearData() {
		dataList.Clear();
	}

	/// <summary>
	/// Writes version 5, the count and every record, replacing any existing file.
	/// </summary>
	public void SaveMaster() {
		List<byte> saveList = new List<byte>();
		#region WRITE
		Utility.WriteByteFromInt(saveList,5);//バージョン情報
		Utility.WriteByteFromInt(saveList,dataList.Count);
		foreach(var data in dataList.Values) {
			data.SaveData(saveList);
		}
		#endregion//WRITE

		string path = Utility.getSavePath("/msp.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		File.WriteAllBytes(path,saveList.ToArray());
	}

	/// <summary>
	/// Appends to the dictionary, which must not already hold a loaded articleId. A missing file or
	/// a version other than 5 loads nothing and records version 0 through UserStatus.
	/// </summary>
	public void LoadMaster() {
		string path = Utility.getSavePath("/msp.bin");
		if(!File.Exists(path)) {
			UserStatus.Instance.setMasterShopVersion(0);
			return;
		}
		int offset = 0;
		List<byte> datas = new List<byte>(File.ReadAllBytes(path));

		#region READ
		int version = Utility.ReadByteToInt(datas,ref offset);//バージョン情報
		if(version!=5) {
			UserStatus.Instance.setMasterShopVersion(0);
			return;
		}

		int listCount = Utility.ReadByteToInt(datas,ref offset);
		for(int i = 0;i<listCount;i++) {
			MasterShopData data = new MasterShopData();
			data.LoadData(datas,ref offset);
			dataList.Add(data.articleId,data);
		}
		#endregion//READ
	}
	/// <summary>
	/// Removes the file and empties the in-memory articles.
	/// </summary>
	public void DeleteMaster() {
		string path = Utility.getSavePath("/msp.bin");
		if(File.Exists(path)) {
			File.Delete(path);
		}
		dataList.Clear();
	}
};
