/*
 * Records which stamps were used most recently, as a lazily created singleton keyed by "group_id",
 * along with the last stamp group chosen. AddHistory time-stamps each use, moves a repeated stamp
 * to its new time and evicts the entry with the lowest time once HISTORY_LIMIT entries are held.
 * GetSortedHistory returns the entries newest first, and Load and Save keep them in a versioned
 * binary file in the same way as the other save classes.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

//============================================
/// <summary>
/// 絵文字の使用履歴.
/// </summary>
//============================================
public class UserStampHistory
{

	/// <summary>
	/// Most entries kept; at this count a new stamp evicts the one with the lowest time.
	/// </summary>
	private const int HISTORY_LIMIT = 29;
	private const int VERSION = 2;
	private const string FILENAME = "/jrvsstahis.bin";
	private static UserStampHistory instance = null;

	/// <summary>
	/// Keyed by StampSet.key, so one stamp appears at most once.
	/// </summary>
	private Dictionary<string,StampSet> historyList;

	private int saveversion = 2;

  private UserStampHistory(){}
	public static UserStampHistory Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new UserStampHistory();
				instance.historyList = new Dictionary<string,StampSet>();
			}
			return instance;
		}
	}

	public int latestGroupId { get; private set; }
	public void SetLatestGroupId(int latestGroupId)
	{
		this.latestGroupId = latestGroupId;
	}

	public void AddHistory(int stampGroup, int stampId, long time)
	{
		StampSet newData = new StampSet(stampGroup,stampId);
		newData.updateTime(time);
		// A repeated stamp is replaced with its new time and does not count against the limit. A
		// new stamp at 29 entries first drops the last entry of the sorted list, the one with the
		// lowest time.
		if(historyList.ContainsKey(newData.key)){
			historyList.Remove(newData.key);
		}else if(historyList.Count >= HISTORY_LIMIT){
			string removeKey = GetSortedHistory()[historyList.Count - 1].Key;
			historyList.Remove(removeKey);
		}
		historyList.Add(newData.key,newData);
	}

	public List<KeyValuePair<string,StampSet>> GetSortedHistory()
	{
		List<KeyValuePair<string,StampSet>> list = new List<KeyValuePair<string,StampSet>>(historyList);

		//時刻の大きい順にソート
		list.Sort(
			delegate(KeyValuePair<string,StampSet> p1,KeyValuePair<string,StampSet> p2){
				// Sorts by descending time, so index 0 holds the most recent stamp.
				return (int)(p2.Value.time - p1.Value.time);
			}
		);

		return list;
	}

	public void Init()
	{
		saveversion = 2;
		latestGroupId = 0;
		historyList.Clear();
		File.Delete(this.getSavePath(FILENAME));
	}

	public void Load()
	{
		if(File.Exists(this.getSavePath(FILENAME)) == false)
		{
			Init();
			Save();
		}
		else
		{
			LoadData();
			if(saveversion != VERSION)
			{
				Init();
				Save();
			}
		}
	}

	private void LoadData()
	{
		// Cleared before reading so that a version mismatch or an empty file leaves no old entries
		// behind.
		latestGroupId = 0;
		historyList.Clear();

		List<byte> dataList = new List<byte>();
		byte[] bytedata = this.ReadFile(FILENAME);
    if(bytedata.Length > 0) {
      dataList.AddRange(bytedata);
      int offset = 0;

      //データバージョン
      this.saveversion = Utility.ReadByteToInt(dataList, ref offset);
      if(this.saveversion != VERSION) return;
		
			latestGroupId = Utility.ReadByteToInt(dataList, ref offset);

      //履歴件数
			int len = Utility.ReadByteToInt(dataList,ref offset);

			int offset_cnt = 0;
			// The stamp block is copied out so offset_cnt counts only bytes inside it.
			List<byte> sublist = dataList.GetRange(offset, len);

			int stampLength  = Utility.ReadByteToInt(sublist, ref offset_cnt);
			for(int i = 0; i < stampLength; i++){
				StampSet data = new StampSet(sublist, ref offset_cnt);
				this.historyList.Add(data.key,data);
			}
    }
	}

	private byte[] ReadFile(string filename)
	{
		var fs = new FileStream(this.getSavePath(filename), FileMode.Open);
		byte[] bytedata = new byte[fs.Length];
		fs.Read(bytedata, 0, (int)fs.Length);
		fs.Close();
		fs = null;
		return bytedata;
	}

	public void Save()
	{
		List<byte> workList = new List<byte>();

		// The block starts with the entry count, which LoadData reads before the entries.
		Utility.WriteByteFromInt(workList,this.historyList.Count);
		foreach(StampSet set in this.historyList.Values){
			set.Save(workList);
		}

		List<byte> saveList = new List<byte>();
		//データバージョン
		Utility.WriteByteFromInt(saveList, VERSION);
		// Layout after the version: last group id, the byte length of the stamp block, then the
		// block itself.
		Utility.WriteByteFromInt(saveList, this.latestGroupId);
		Utility.WriteByteFromInt(saveList, workList.Count);

		saveList.AddRange(workList);
		this.WriteFile(FILENAME, saveList.ToArray());
	}

	private void WriteFile(string filename, byte[] bytedata)
	{
		//同一ファイルへの書き込みがある場合は削除してから書き込む
		if(File.Exists(this.getSavePath(filename))) 
		{
			File.Delete(this.getSavePath(filename));
		}
		var fs = new FileStream(this.getSavePath(filename), FileMode.CreateNew);
		fs.Write(bytedata, 0, bytedata.Length);
		fs.Flush();
		fs.Close();
		fs = null;
	}

	public string getSavePath(string filename)
	{
		return Utility.getSavePath(filename);
	}

	//--------------------------------------------
	// スタンプリスト.
	//--------------------------------------------
	public class StampSet
	{
		public StampSet(){}
		public StampSet(int stampGroup, int stampId)
		{
			this.stampGroup = stampGroup;
			this.stampId = stampId;
		}

    /// <summary>
    /// Reads a length-prefixed record of group, id and time, then skips any extra bytes so the
    /// offset ends after the record.
    /// </summary>
    public StampSet(List<byte> dataList, ref int offset)
		{
      int datasize = Utility.ReadByteToInt(dataList, ref offset);
      int back_offset = offset;

			this.stampGroup  = Utility.ReadByteToInt(dataList, ref offset);
			this.stampId  = Utility.ReadByteToInt(dataList, ref offset);
      this.time    = Utility.ReadByteToLong(dataList, ref offset);
			//予備格納場所
			while((offset - back_offset) < datasize) {
				Utility.ReadByteToByte(dataList, ref offset);
			}
		}

		public int stampGroup{get;private set;}
		public int stampId{get;private set;}
		public long time{get;private set;}
		/// <summary>
		/// Combines group and id, for example group 2 and id 5 give "2_5".
		/// </summary>
		public string key{get{return this.stampGroup + "_" + this.stampId;}}


		public void updateTime(long time)
		{
			this.time = time;
		}


    //セーブ
    public void Save(List<byte> dataList)
    {
      List<byte> work = new List<byte>();

			Utility.WriteByteFromInt(work, this.stampGroup);
			Utility.WriteByteFromInt(work, this.stampId);
      Utility.WriteByteFromLong(work, this.time);

      Utility.WriteByteFromInt(dataList, work.Count);
      dataList.AddRange(work);
    }
	}
}
