/*
 * Keeps the list of local players in memory as a lazily created singleton and stores it in a
 * binary save file whose path comes from Utility.getSavePath. Load fills dataList from that file,
 * or resets and rewrites it when the file is missing or its stored version differs from VERSION.
 * Save writes a version, a player count and one length-prefixed record per player, then deletes
 * the icon files that DeleteSelect queued. Each player moves between select and delete modes. Icon
 * textures are decoded on demand and cached by local id until ReleaseLoadIcon destroys them.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

//============================================
/// <summary>
/// ローカル参加者情報.
/// </summary>
//============================================
public class UserLocalUser
{
	private static UserLocalUser instance = null;
	/// <summary>
	/// Icon file paths of removed players, queued by DeleteSelect and deleted or dropped on the
	/// next Save.
	/// </summary>
	private List<string> deleteIconPathList = new List<string>();

	/// <summary>
	/// Textures decoded by GetIcon, keyed by local id; only ReleaseLoadIcon destroys them.
	/// </summary>
	private Dictionary<int, Texture2D> loadedIcons = new Dictionary<int, Texture2D>();

	/// <summary>
	/// Version this code reads and writes; a save file with any other version is discarded by Load.
	/// </summary>
	private const int VERSION = 1;
	private const string FILENAME = "/jrvsloc.bin";
	/// <summary>
	/// Version read from the file by LoadData, compared against VERSION by Load.
	/// </summary>
	private int saveversion = 1;

  private UserLocalUser(){}
	public static UserLocalUser Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new UserLocalUser();
				// The list is created here together with the instance, so every member can use
				// dataList without a null check.
				instance.dataList = new List<LocalUserData>();
			}
			return instance;
		}
	}

	public List<LocalUserData> dataList { get; private set; }

	public LocalUserData AddNewData(bool autoSelect)
	{
		int newId = 1;
		// The new id is one more than the id of the last entry, so it is only above every existing
		// id while the list is in ascending id order. For example, ids 1, 2, 5 give a new id of 6,
		// named "参加者6".
		if(dataList.Count > 0) newId = dataList[dataList.Count - 1].localId + 1;
		var data = new LocalUserData();
		data.Create(newId, "参加者" + newId, string.Empty, autoSelect);
		dataList.Add(data);
		return data;
	}

	public LocalUserData GetData(int localId)
	{
		for(int i = 0; i < dataList.Count; i++) {
			if(dataList[i].localId == localId) return dataList[i];
		}
		// A missing id returns a fresh object that is not in dataList, so changes made to it are
		// not kept.
		return new LocalUserData();
	}

	/// <summary>
	/// Goes through GetData, so for an unknown id the points and counts land on a discarded object.
	/// </summary>
	public void UpdateData(int localId,int addPoint,int addWinCount)
	{
		LocalUserData data = this.GetData(localId);
		data.AddData(addPoint, addWinCount);
	}

	/// <summary>
	/// Textures are cached per id until ReleaseLoadIcon; a player with no icon name or icon file
	/// gets the shared default icon, which is never cached or destroyed here.
	/// </summary>
	public Texture2D GetIcon(int localId)
	{
		if(loadedIcons.ContainsKey(localId)) return loadedIcons[localId];
		string iconPath = this.GetData(localId).playerIconName;
		// The full path built from the stored icon name is what is read; the bare name is only
		// checked for being empty.
		string savePath = this.GetData(localId).getPlayerIconPath;
		if(!string.IsNullOrEmpty(iconPath))
		{
			byte[] iconBytes = LocalData.Load(savePath);
			if(iconBytes != null)
			{
				var picture = new Texture2D(128, 128, TextureFormat.PVRTC_RGBA4, false);
				// LoadImage replaces the placeholder 128x128 contents with the decoded image
				// bytes.
				picture.LoadImage(iconBytes);
				loadedIcons.Add(localId,picture);
				return picture;
			}
		}
		return SingletonMonoBehaviour<IconManager>.Instance.icon_default;
	}

	public void ReleaseLoadIcon()
	{
		// The keys are copied first because the loop writes into the dictionary, and changing it
		// while enumerating its Keys directly would throw.
		var idList = new List<int>(loadedIcons.Keys);
		foreach(var id in idList)
		{
			Object.Destroy(loadedIcons[id]);
			loadedIcons[id] = null;
		}
		loadedIcons.Clear();
	}

	public void DeleteSelect()
	{
		List<int> deleteIndexList = new List<int>();
		// Indexes are collected in ascending order, and each marked player's icon path is queued
		// for deletion at the next Save.
		for(int i = 0; i < dataList.Count; i ++) {
			if(dataList[i].deleteSelected) {
				deleteIndexList.Add(i);
				if(!string.IsNullOrEmpty(dataList[i].getPlayerIconPath)) {
					deleteIconPathList.Add(dataList[i].getPlayerIconPath);
				}
			}
		}
		// Removing from the highest index down keeps the lower indexes valid. For example, marked
		// indexes 1 and 3 are removed as 3 and then 1.
		deleteIndexList.Reverse();
		for(int j = 0; j < deleteIndexList.Count; j++) {
			dataList.RemoveAt(deleteIndexList[j]);
		}
	}

	/// <summary>
	/// Returns how many players are still selected after every entry is switched back to select
	/// mode.
	/// </summary>
	public int SetSelectMode()
	{
		int selectCount = 0;
		for(int i = 0; i < dataList.Count; i++) {
			dataList[i].ChangeModeSelect();
			selectCount += dataList[i].selected ? 1 : 0;
		}
		return selectCount;
	}

	public void SetDeleteMode()
	{
		for(int i = 0; i < dataList.Count; i++) {
			dataList[i].ChangeModeDelete();
		}
	}

	/// <summary>
	/// Discards unsaved changes to dataList by reloading the file. The list must be cleared first
	/// because LoadData appends to it.
	/// </summary>
	public void Rollback()
	{
		dataList.Clear();
		this.Load();
	}

	public void Init()
	{
		// Deletes the save file as well as clearing memory, so a Save has to follow to recreate
		// it.
		File.Delete(this.getSavePath(FILENAME));
		saveversion = 1;
		dataList.Clear();
	}

	public void Load()
	{
		// A missing file is replaced at once by an empty one with the current version.
		if(File.Exists(this.getSavePath(FILENAME)) == false)
		{
			Init();
			Save();
		}
		else
		{
			LoadData();
			// An outdated file is thrown away rather than converted.
			if(saveversion != VERSION)
			{
				Init();
				Save();
			}
		}
	}

  private void LoadData()
  {
		List<byte> dataList = new List<byte>();
		byte[] bytedata = this.ReadFile(FILENAME);
    // An empty file adds no players and leaves saveversion unchanged.
    if(bytedata.Length > 0) {
      dataList.AddRange(bytedata);
      int offset = 0;

      //データバージョン
      this.saveversion = Utility.ReadByteToInt(dataList, ref offset);
      // Stops before the records on a version mismatch, so the caller Load can reset everything.
      if(this.saveversion != VERSION) return;

      //参加者人数
      int used = Utility.ReadByteToInt(dataList, ref offset);
      for(int i = 0; i < used; i++) {
        this.dataList.Add(new LocalUserData(dataList, ref offset));
      }
    }
  }

	/// <summary>
	/// Reads the whole file in a single Read call into a buffer sized from the stream length.
	/// </summary>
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
		List<byte> dataList = new List<byte>();

		//データバージョン
		Utility.WriteByteFromInt(dataList, this.saveversion);

		//参加者人数
		Utility.WriteByteFromInt(dataList, this.dataList.Count);

		// Each record carries its own length prefix, so the LocalUserData reading constructor can
		// skip fields it does not know.
		for(int i = 0; i < this.dataList.Count; i++) {
			this.dataList[i].Save(dataList);
		}

		this.WriteFile(FILENAME, dataList.ToArray());

		// A queued icon file is deleted only when no remaining player still has the same full icon
		// path; the queue is emptied either way.
		for(int i = 0; i < deleteIconPathList.Count; i++) {
			bool deleteable = true;
			for(int d = 0; d < this.dataList.Count; d++) {
				if(deleteIconPathList[i].CompareTo(this.dataList[d].getPlayerIconPath) == 0 ) {
					deleteable = false;
				}
			}
			if(deleteable) {
				if(File.Exists(deleteIconPathList[i])) File.Delete(deleteIconPathList[i]);
			}
		}
		deleteIconPathList.Clear();
	}

	/// <summary>
	/// The existing file is deleted first because FileMode.CreateNew throws when the file already
	/// exists.
	/// </summary>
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

	/// <summary>
	/// After sorting, the last entry holds the largest id, which is the one AddNewData adds one to.
	/// </summary>
	public void Sort()
	{
		//ローカルID順[昇順]
		dataList.Sort((d1, d2) => d1.localId - d2.localId);
	}

	public string getSavePath(string filename)
	{
		return Utility.getSavePath(filename);
	}

	public enum MODE
	{
		SELECT,
		DELETE,
		/// <summary>
		/// NORMAL is an alias that shares SELECT's value, so the two cannot be told apart at run
		/// time.
		/// </summary>
		NORMAL = SELECT,
	}

	//--------------------------------------------
	// 参加者情報.
	//--------------------------------------------
	[System.Serializable]
	public class LocalUserData : ScrollUnitData
	{
		public LocalUserData() {}
		/// <summary>
		/// Reads one record written by Save: a length prefix, then id, name, icon name, points and
		/// the selected flag. The game and win counts are read only if the record still has bytes
		/// left, so older shorter records leave them at 0. Any remaining bytes are skipped so that
		/// the offset ends exactly after this record.
		/// </summary>
		public LocalUserData(List<byte> dataList, ref int offset)
		{
			int datasize = Utility.ReadByteToInt(dataList, ref offset);
			int back_offset = offset;

			this.localId    = Utility.ReadByteToInt(dataList, ref offset);
			this.playerName = Utility.ReadByteToString(dataList, ref offset);
			this.playerIconName = Utility.ReadByteToString(dataList, ref offset);
			this.point      = Utility.ReadByteToInt(dataList, ref offset);
			this.selected   = Utility.ReadByteToBool(dataList, ref offset);
			if(datasize > (offset - back_offset)) {
				this.gameCount = Utility.ReadByteToInt(dataList, ref offset);
			}
			if(datasize > (offset - back_offset)) {
				this.winCount = Utility.ReadByteToInt(dataList, ref offset);
			}
			while(datasize > (offset - back_offset)) {
				Utility.ReadByteToByte(dataList, ref offset);
			}
			// Loaded players always start in select mode; neither the mode nor deleteSelected is
			// saved.
			this.selectMode = MODE.SELECT;
		}

		public int    localId    { get; private set; }
		public string playerName { get; private set; }
		/// <summary>
		/// Holds a file name that is turned into a full path through Utility.getSavePath, not a
		/// full path itself.
		/// </summary>
		public string playerIconName;
		public bool   selected   { get; private set; }
		public bool   deleteSelected { get; private set; }
		public int    point      { get; private set; }
		public int    gameCount { get; private set; }
		public int		winCount { get; private set; }

		public MODE   selectMode { get; private set; }


		public string getPlayerIconPath
		{
	    get{
	      return Utility.getSavePath(playerIconName);
	    }
	  }

		/// <summary>
		/// The game and win counts are not reset here; only the point total is set to 0.
		/// </summary>
		public void Create(
			int localId,
			string playerName,
			string playerIconPath,
			bool selected)
		{
			this.localId    = localId;
			this.playerName = playerName;
			this.playerIconName  = playerIconPath;
			this.selected   = selected;
			this.selectMode = MODE.SELECT;

			this.point      = 0;
		}

		/// <summary>
		/// Any nonzero addWinCount counts as one game played, but only a positive value adds wins.
		/// For example, AddData(10, -1) adds 10 points and one game and leaves winCount unchanged.
		/// </summary>
		public void AddData(int addParam, int addWinCount)
		{
			this.point += addParam;
			if(addWinCount != 0) this.gameCount ++;
			if(addWinCount > 0) this.winCount += addWinCount;
		}

		public void ClearData()
		{
			this.point = 0;
			this.gameCount = 0;
			this.winCount = 0;
		}

		public void ClearPoint()
		{
			this.point = 0;
		}

		public override void SetObject(GameObject messageTarget,ScrollUnitObject unitObject)
		{
			this.unitObject = unitObject;
      unitObject.Set(messageTarget,this);
			unitObject.ActiveObject(true);
      // Places the row yposition units below its parent's origin, which lays out the list
      // vertically.
      unitObject.transform.localPosition = Vector3.down * yposition;
		}
		//ローカルIDを取得
		public override int getId() { return localId; }

		//名前が変更された時、参加者データを更新するメソッド
		public void ChangeName(string updateName)
		{
			playerName = updateName;
		}

		public void ChangeIconPath(string updatePath)
		{
			playerIconName = updatePath;
		}

		public void Select()
		{
			this.selected = true;
		}
		//選択解除
		public void Release()
		{
			this.selected = false;
		}

		public void DeleteSelect()
		{
			this.deleteSelected = true;
		}
		//選択解除
		public void DeleteRelease()
		{
			this.deleteSelected = false;
		}

		//通常モードに変更するメソッド
		public void ChangeModeSelect()
		{
			this.selectMode = MODE.SELECT;
			// deleteSelected is cleared only when a row object is attached; without one, the mode
			// changes but delete marks stay.
			if(unitObject != null)
      {
        ((LocalUserObject)unitObject).ChangeMode();
        this.deleteSelected = false;
      }
		}

		//削除モードに変更するメソッド
		public void ChangeModeDelete()
		{
			this.selectMode = MODE.DELETE;
			if(unitObject!=null)  ((LocalUserObject)unitObject).ChangeMode();
		}




     //セーブ
    public void Save(List<byte> dataList)
    {
      // Fields go into a separate buffer first so their byte count can be written before them as
      // the record's length prefix.
      List<byte> work = new List<byte>();

      Utility.WriteByteFromInt(work, this.localId);
      Utility.WriteByteFromString(work, this.playerName);
      Utility.WriteByteFromString(work, this.playerIconName);
      Utility.WriteByteFromInt(work, this.point);
      Utility.WriteByteFromBool(work, this.selected);
      Utility.WriteByteFromInt(work, this.gameCount);
      Utility.WriteByteFromInt(work, this.winCount);

      Utility.WriteByteFromInt(dataList, work.Count);
      dataList.AddRange(work);
    }



	}
}
