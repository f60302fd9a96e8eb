/*
 * Holds stamp and stamp-group master records in a lazily created singleton and saves them to one
 * binary file. Records come in through AddData and AddGroupData, or through LoadMaster, which
 * reads the file that SaveMaster writes. The file holds a version int, then the group block, then
 * the stamp block; each block is a count followed by records that each start with their length.
 * GetGroupStampList builds and caches per-group stamp id lists ordered by sort. GetGroupList
 * returns the groups ordered the same way.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class MasterStamp
{

	private static MasterStamp _instance;

	public static MasterStamp Instance
	{
		get
		{
			// The three dictionaries are allocated here and nowhere else, so every other member
			// depends on the instance coming from this getter.
			if (MasterStamp._instance == null) {
				MasterStamp._instance = new MasterStamp ();
				MasterStamp._instance.dataList = new Dictionary<int, MasterStampData> ();
				MasterStamp._instance.groupList = new Dictionary<int, List<int>> ();
				MasterStamp._instance.groupDataList = new Dictionary<int, MasterStampGroupData> ();
			}
			return MasterStamp._instance;
		}
	}

	/// <summary>
	/// One stamp record. Its fields are set only by the full constructor or LoadData. The
	/// parameterless constructor leaves ints at 0, strings null and isAnime false, and GetData
	/// returns such a record for unknown ids.
	/// </summary>
	public class MasterStampData
	{
		public int stampId { get; private set; }

		public int groupId { get; private set; }

		public string text { get; private set; }

		public int sort { get; private set; }

		public string texName { get; private set; }

		public string soundName { get; private set; }

		public bool isAnime { get; private set; }

		public int scale { get; private set; }

		public MasterStampData ()
		{
		}

		public MasterStampData (
			int stampId,
			int groupId,
			string text,
			int sort,
			string texName,
			string soundName,
			bool isAnime,
			int scale
		)
		{
			this.stampId = stampId;
			this.groupId = groupId;
			this.text = text;
			this.sort = sort;
			this.texName = texName;
			this.soundName = soundName;
			this.isAnime = isAnime;
			this.scale = scale;
		}

		//ファイルから読み込む
		public void LoadData(List<byte> datas,ref int offset)
		{	
			// Each record starts with the byte count of its body, as SaveData writes it.
			// offsetBase is taken after that int, so size counts only the field bytes.
			int size = Utility.ReadByteToInt(datas, ref offset);

			int offsetBase = offset;

			this.stampId = Utility.ReadByteToInt (datas, ref offset);
			this.groupId = Utility.ReadByteToInt (datas, ref offset);
			this.text = Utility.ReadByteToString (datas, ref offset);
			this.sort = Utility.ReadByteToInt (datas, ref offset);
			this.texName = Utility.ReadByteToString (datas, ref offset);
			this.soundName = Utility.ReadByteToString (datas, ref offset);
			this.isAnime = Utility.ReadByteToBool (datas, ref offset);
			this.scale = Utility.ReadByteToInt (datas, ref offset);

			// Skips any body bytes past the fields read above so the offset lands on the next
			// record. For example, with size 40 and 34 bytes consumed, 6 single bytes are read and
			// dropped.
			while (offset-offsetBase < size) {
				Utility.ReadByteToByte (datas, ref offset);
			}
		}

		//ファイルへ保存
		public void SaveData (List<byte> datas)
		{
			// The body is built in its own list first because its byte length has to be written
			// ahead of it.
			List<byte> cache = new List<byte>();

			Utility.WriteByteFromInt (cache, this.stampId);
			Utility.WriteByteFromInt (cache, this.groupId);
			Utility.WriteByteFromString (cache, this.text);
			Utility.WriteByteFromInt (cache, this.sort);
			Utility.WriteByteFromString (cache, this.texName);
			Utility.WriteByteFromString (cache, this.soundName);
			Utility.WriteByteFromBool (cache, this.isAnime);
			Utility.WriteByteFromInt (cache, this.scale);

			Utility.WriteByteFromInt (datas, cache.Count);
			datas.AddRange (cache);
		}


	}

	/// <summary>
	/// One stamp group record, using the same length-prefixed layout as MasterStampData.
	/// </summary>
	public class MasterStampGroupData
	{
		public int groupId { get; private set; }
		public string texNameOn { get; private set; }
		public string texNameOff { get; private set; }
		public int sort { get; private set; }
		public int texFrom { get; private set; }
		public string texBundleName { get; private set; }
		public string sndBundleName { get; private set; }
		public bool showflag { get; private set; }

		public MasterStampGroupData()
		{
		}

		public MasterStampGroupData (
			int groupId,
			string texNameOn,
			string texNameOff,
			int sort,
			int texFrom,
			string texBundleName,
			string sndBundleName,
			bool showflag
		)
		{
			this.groupId = groupId;
			this.texNameOn = texNameOn;
			this.texNameOff = texNameOff;
			this.sort = sort;
			this.texFrom = texFrom;
			this.texBundleName = texBundleName;
			this.sndBundleName = sndBundleName;
			this.showflag = showflag;
		}

		//ファイルから読み込む
		public void LoadData(List<byte> datas,ref int offset)
		{	
			int size = Utility.ReadByteToInt(datas, ref offset);

			int offsetBase = offset;

			this.groupId = Utility.ReadByteToInt (datas, ref offset);
			this.texNameOn = Utility.ReadByteToString (datas, ref offset);
			this.texNameOff = Utility.ReadByteToString (datas, ref offset);
			this.sort = Utility.ReadByteToInt (datas, ref offset);
			this.texFrom = Utility.ReadByteToInt (datas, ref offset);
			this.texBundleName = Utility.ReadByteToString (datas, ref offset);
			this.sndBundleName = Utility.ReadByteToString (datas, ref offset);
			// showflag is read only if the body still has bytes left. A record whose size ends
			// after sndBundleName therefore loads with showflag false; SaveData always writes the
			// flag.
			if (offset - offsetBase < size) {
				this.showflag = Utility.ReadByteToBool(datas, ref offset);
			}

			while (offset-offsetBase < size) {
				Utility.ReadByteToByte (datas, ref offset);
			}
		}

		//ファイルへ保存
		public void SaveData (List<byte> datas)
		{
			List<byte> cache = new List<byte>();

			Utility.WriteByteFromInt (cache, this.groupId);
			Utility.WriteByteFromString (cache, this.texNameOn);
			Utility.WriteByteFromString (cache, this.texNameOff);
			Utility.WriteByteFromInt (cache, this.sort);
			Utility.WriteByteFromInt (cache, this.texFrom);
			Utility.WriteByteFromString (cache, this.texBundleName);
			Utility.WriteByteFromString (cache, this.sndBundleName);
			Utility.WriteByteFromBool(cache, this.showflag);

			Utility.WriteByteFromInt (datas, cache.Count);
			datas.AddRange (cache);
		}


	}

	/// <summary>
	/// Stamps keyed by stampId.
	/// </summary>
	private Dictionary<int, MasterStampData> dataList;

	/// <summary>
	/// Cache of ordered stamp ids per groupId. GetGroupStampList fills it lazily and ClearData
	/// empties it.
	/// </summary>
	private Dictionary<int, List<int>> groupList;

	/// <summary>
	/// Groups keyed by groupId.
	/// </summary>
	private Dictionary<int, MasterStampGroupData> groupDataList;

	public void AddData(
		int stampId,
		int groupId,
		string text,
		int sort,
		string texName,
		string soundName,
		bool isAnime,
		int scale
	)
	{
		// A stamp with the same id is replaced, so the last AddData call for an id wins.
		if (this.dataList.ContainsKey (stampId)) {
			this.dataList.Remove (stampId);
		}
		this.dataList.Add (stampId, new MasterStampData (stampId, groupId, text, sort, texName, soundName, isAnime, scale));
	}

	public MasterStampData GetData(int stampId)
	{
		if (this.dataList.ContainsKey (stampId)) {
			return this.dataList [stampId];
		}
		// Unknown ids get a fresh empty record instead of null. It is not stored, and callers can
		// tell it apart only by its default fields, such as stampId 0.
		return new MasterStampData ();
	}


	public void ClearData(){
		this.dataList.Clear ();
		this.groupList.Clear ();
	}

	public void ClearGroupData(){
		this.groupDataList.Clear ();
	}

	/// <summary>
	/// Returns the stamp ids of groupId in ascending sort order, scanning dataList once per group
	/// and caching the result. Later AddData calls do not change a cached list until ClearData
	/// empties groupList. The cached list itself is returned, so a caller's changes persist.
	/// Example: stamps 10 (sort 3), 11 (sort 1) and 12 (sort 2) in group 5 give [11, 12, 10]; a
	/// group with no stamps caches an empty list.
	/// </summary>
	public List<int> GetGroupStampList(int groupId)
	{
		if(!this.groupList.ContainsKey(groupId)){
			List<MasterStampData> list = new List<MasterStampData>();
			foreach(MasterStampData data in dataList.Values){
				if (data.groupId == groupId) {
					list.Add (data);
				}
			}
			// List.Sort is not stable, so stamps with equal sort values may come out in any order.
			list.Sort ((MasterStampData s1, MasterStampData s2) => { return s1.sort - s2.sort; });
			this.groupList.Add (groupId, new List<int> (System.Array.ConvertAll(list.ToArray(),input=>input.stampId)));
		}
		return this.groupList [groupId];
	}

	public void AddGroupData(
		int groupId,
		string texNameOn,
		string texNameOff,
		int sort,
		int texFrom,
		string texBundleName,
		string sndBundleName,
		bool showflag
	)
	{
		if (this.groupDataList.ContainsKey (groupId)) {
			this.groupDataList.Remove (groupId);
		}
		this.groupDataList.Add (groupId, new MasterStampGroupData (groupId, texNameOn, texNameOff, sort, texFrom, texBundleName, sndBundleName,(showflag)));
	}

	public MasterStampGroupData GetGroupData(int groupId)
	{
		if (this.groupDataList.ContainsKey (groupId)) {
			return this.groupDataList [groupId];
		}
		// Unknown ids get an unstored empty group with null texture names and showflag false.
		return new MasterStampGroupData ();
	}

	public List<KeyValuePair<int,MasterStampGroupData>> GetGroupList()
	{
		// Copies the pairs into a new list so that sorting by each group's sort value leaves the
		// dictionary untouched.
		List<KeyValuePair<int,MasterStampGroupData>> list = new List<KeyValuePair<int,MasterStampGroupData>>(this.groupDataList);
		list.Sort ((KeyValuePair<int,MasterStampGroupData> d1, KeyValuePair<int,MasterStampGroupData> d2) => { return d1.Value.sort - d2.Value.sort; });
		return list;
	}
	/*	--	MASTERの保存/読み込み・削除	--	*/
	//SaveMaster
	public void SaveMaster()
	{
		List<byte> cache = new List<byte>();

		// Format version. LoadMaster accepts only 1, so a layout change here must be matched by
		// the check there.
		Utility.WriteByteFromInt (cache, 1);//version

		// Groups are written before stamps, and LoadMaster reads the two blocks in this same
		// order.
		Utility.WriteByteFromInt (cache, this.groupDataList.Count);//データ数
		foreach (MasterStampGroupData data in this.groupDataList.Values) {
			data.SaveData (cache);
		}

		Utility.WriteByteFromInt (cache, this.dataList.Count);//データ数
		foreach (MasterStampData data in this.dataList.Values) {
			data.SaveData (cache);
		}

		// Same file name as LoadMaster and DeleteMaster use.
		string path = Utility.getSavePath ("/ms.bin");//セーブファイルパス
		if(System.IO.File.Exists(path)){
			System.IO.File.Delete (path);
		}
		System.IO.File.WriteAllBytes (path, cache.ToArray());
	}

	//LoadMaster
	public void LoadMaster()
	{
		string path = Utility.getSavePath ("/ms.bin");//セーブファイルパス
		// With no file, the stamp master version in UserStatus is set to 0 and the in-memory
		// dictionaries stay as they were.
		if(!System.IO.File.Exists(path)){
			UserStatus.Instance.setMasterStampVersion (0);
			return;
		}

		int offset = 0;
		List<byte> datas = new List<byte>(System.IO.File.ReadAllBytes (path));
		int version = Utility.ReadByteToInt(datas, ref offset);

		//バージョンチェック
		if(version != 1){
			// Any version other than 1 is handled the same way as a missing file.
			UserStatus.Instance.setMasterStampVersion(0);
			return;
		}

		int dataNum = Utility.ReadByteToInt(datas, ref offset);

		for(int i=0;i<dataNum;i++){
			MasterStampGroupData data = new MasterStampGroupData();
			data.LoadData (datas, ref offset);
			// Dictionary.Add throws on a duplicate key, so the dictionaries must not already hold
			// these ids. ClearData and ClearGroupData empty them.
			this.groupDataList.Add (data.groupId, data);
		}

		dataNum = Utility.ReadByteToInt(datas, ref offset);
		for(int i=0;i<dataNum;i++){
			MasterStampData data = new MasterStampData();
			data.LoadData (datas, ref offset);
			this.dataList.Add (data.stampId, data);
		}

		//ロード完了！
	}

	//DeleteMaster
	public void DeleteMaster()
	{
		string path = Utility.getSavePath ("/ms.bin");//セーブファイルパス
		if(System.IO.File.Exists(path)){
			System.IO.File.Delete (path);
		}

		this.dataList.Clear ();
	}


}
