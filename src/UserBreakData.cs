/*
 * Saves a game in progress to one binary file and restores it, so a broken-off game can be
 * resumed. The file holds an int save version, a bool saying whether break data is present, an int
 * length, and then the BreakData block, which carries its own length prefix. LoadHead runs first:
 * it creates the file when it is missing and resets it when the version is not 5. LoadAll then
 * rebuilds mBreakData. Save writes the current mBreakData, while Delete writes a header only.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
public class UserBreakData{
	#region Singleton
	private static UserBreakData instance = null;
	private UserBreakData(){}
	public static UserBreakData Instance{
		get{
			if(instance == null){
				instance = new UserBreakData();
				instance.mBreakData = new BreakData();
			}
			return instance;
		}
	}
	#endregion
	
	/// <summary>
	/// This is the expected format version, and a file with any other value is treated as broken
	/// and recreated.
	/// </summary>
	private int saveversion = 5;
	public bool haveBreakData{ get; private set; }

	public enum BREAKSTATE{
		PROLOG_START = 0,
		PROLOG_END,
		DAY_START,
		VOTE_START,
		VOTE_END,
		OTHER_EVENING_START,
		OTHER_EVENING_END,
		TALENT_START,
		TALENT_END,
		OTHER_NIGHT_START,
		OTHER_NIGHT_END,
		CHECK_ALLONCE_NIGHT,
	}

	/// <summary>
	/// Save and the reading constructor must use exactly the same field order, including
	/// nextSelectMode coming after memberDatas rather than with the other scalars.
	/// </summary>
	public class BreakData{
		public BREAKSTATE state;
		public int turnDay;
		public bool showStealStage;
		public int daySickWolf;
		public int dayDeadElder;
		public bool firstDeadPlayer;
		public int playerCount;
		public int nextSelectMode;
		public bool enableSkipForRule;

		public int localPlayCount;

		public List<int> executionUserIds;
		public List<int> dayDeadUserIds;
		public Dictionary<int, int> attackedUserIds;

		public List<ExTalentData> exTalentResults;

		public List<byte> memberDatas;

		public UserRule.RuleSet ruleSet;


		public BreakData(){
			executionUserIds = new List<int>();
			dayDeadUserIds = new List<int>();
			attackedUserIds = new Dictionary<int, int>();

			exTalentResults = new List<ExTalentData>();

			memberDatas = new List<byte>();

			ruleSet = new UserRule.RuleSet();
		}

		/// <summary>
		/// Reads its own length prefix and remembers where the body starts, so that any bytes left
		/// over after the known fields can be skipped.
		/// </summary>
		public BreakData(List<byte> dataList, ref int offset){
			int size = Utility.ReadByteToInt(dataList, ref offset);
			int readbyte = offset;
			state = (BREAKSTATE)Utility.ReadByteToInt(dataList, ref offset);
			turnDay = Utility.ReadByteToInt(dataList, ref offset);
			showStealStage = Utility.ReadByteToBool(dataList, ref offset);
			daySickWolf = Utility.ReadByteToInt(dataList, ref offset);
			dayDeadElder = Utility.ReadByteToInt(dataList, ref offset);
			firstDeadPlayer = Utility.ReadByteToBool(dataList, ref offset);
			playerCount = Utility.ReadByteToInt(dataList, ref offset);
			enableSkipForRule = Utility.ReadByteToBool(dataList, ref offset);

			localPlayCount = Utility.ReadByteToInt(dataList, ref offset);

			ruleSet = new UserRule.RuleSet(dataList, ref offset);

			int byteSize = Utility.ReadByteToInt(dataList, ref offset);
			byte[] bytes = Utility.ReadBytetoBytes(dataList, byteSize, ref offset);
			memberDatas = new List<byte>(bytes);

			nextSelectMode = Utility.ReadByteToInt(dataList, ref offset);
			
			int count = Utility.ReadByteToInt(dataList, ref offset);
			executionUserIds = new List<int>();
			for(int i = 0 ; i < count ; i++){
				executionUserIds.Add(Utility.ReadByteToInt(dataList, ref offset));
			}
			
			count = Utility.ReadByteToInt(dataList, ref offset);
			dayDeadUserIds = new List<int>();
			for(int i = 0 ; i < count ; i++){
				dayDeadUserIds.Add(Utility.ReadByteToInt(dataList, ref offset));
			}
			
			count = Utility.ReadByteToInt(dataList, ref offset);
			attackedUserIds = new Dictionary<int, int>();
			for(int i = 0 ; i < count ; i++){
				int key = Utility.ReadByteToInt(dataList, ref offset);
				int value = Utility.ReadByteToInt(dataList, ref offset);
				attackedUserIds.Add(key, value);
			}

			//天啓結果
			count = Utility.ReadByteToInt(dataList, ref offset);
			exTalentResults = new List<ExTalentData>();
			for(int i = 0 ; i < count ; i++){
				// Each result is rebuilt from a fresh list of four ints, with its own offset
				// starting at 0, separate from the outer offset.
				int exTalentOffset = 0;
				List<int> intList = new List<int>();
				intList.Add(Utility.ReadByteToInt(dataList, ref offset));
				intList.Add(Utility.ReadByteToInt(dataList, ref offset));
				intList.Add(Utility.ReadByteToInt(dataList, ref offset));
				intList.Add(Utility.ReadByteToInt(dataList, ref offset));
				exTalentResults.Add(new ExTalentData(intList, ref exTalentOffset));
			}

			// Skips trailing bytes inside the declared size. For example, a size of 60 with 52
			// bytes read discards 8, leaving the offset at the end of the block.
			while(size > (offset-readbyte)){
				Utility.ReadByteToByte(dataList, ref offset);
			}
		}

		/// <summary>
		/// The body is built in a separate list first, so its length is known and can be written
		/// ahead of it.
		/// </summary>
		public void Save(List<byte> dataList){
			List<byte> breakBytes = new List<byte>();
			Utility.WriteByteFromInt(breakBytes, (int)state);
			Utility.WriteByteFromInt(breakBytes, turnDay);
			Utility.WriteByteFromBool(breakBytes, showStealStage);
			Utility.WriteByteFromInt(breakBytes, daySickWolf);
			Utility.WriteByteFromInt(breakBytes, dayDeadElder);
			Utility.WriteByteFromBool(breakBytes, firstDeadPlayer);
			
			Utility.WriteByteFromInt(breakBytes, playerCount);
			Utility.WriteByteFromBool(breakBytes, enableSkipForRule);

			Utility.WriteByteFromInt(breakBytes, localPlayCount);

			List<byte> ruleBytes = new List<byte>();
			ruleSet.Save(ruleBytes);
			breakBytes.AddRange(ruleBytes);

			Utility.WriteByteFromInt(breakBytes, memberDatas.Count);
			breakBytes.AddRange(memberDatas);
			
			Utility.WriteByteFromInt(breakBytes, nextSelectMode);

			Utility.WriteByteFromInt(breakBytes, executionUserIds.Count);
			for(int i = 0 ; i < executionUserIds.Count ; i++){
				Utility.WriteByteFromInt(breakBytes, executionUserIds[i]);
			}
			
			Utility.WriteByteFromInt(breakBytes, dayDeadUserIds.Count);
			for(int i = 0 ; i < dayDeadUserIds.Count ; i++){
				Utility.WriteByteFromInt(breakBytes, dayDeadUserIds[i]);
			}
			
			Utility.WriteByteFromInt(breakBytes, attackedUserIds.Count);
			// Written as key and value pairs, in the same order the read loop expects.
			foreach(int key in attackedUserIds.Keys){
				Utility.WriteByteFromInt(breakBytes, key);
				Utility.WriteByteFromInt(breakBytes, attackedUserIds[key]);
			}

			//天啓結果
			Utility.WriteByteFromInt(breakBytes, exTalentResults.Count);
			for(int i = 0 ; i < exTalentResults.Count ; i++){
				// ToArray gives the four ints that the reader later passes back to the
				// ExTalentData constructor.
				List<int> intlist = exTalentResults[i].ToArray();
				Utility.WriteByteFromInt(breakBytes, intlist[0]);
				Utility.WriteByteFromInt(breakBytes, intlist[1]);
				Utility.WriteByteFromInt(breakBytes, intlist[2]);
				Utility.WriteByteFromInt(breakBytes, intlist[3]);
			}

			Utility.WriteByteFromInt(dataList, breakBytes.Count);//ここを使ってバイト配列の部分を区別して読み込む
			dataList.AddRange(breakBytes);
		}

		/// <summary>
		/// Only member data and the rule set are reset, while the state, days and id lists keep
		/// their values.
		/// </summary>
		public void Clear(){
			memberDatas.Clear();
			ruleSet.Init();
		}
	}
	public BreakData mBreakData{ get; private set; }
	
	/// <summary>
	/// Deletes the file and resets the header state, but mBreakData in memory is left as it is.
	/// </summary>
	public void Init(){
		File.Delete(getSavePath("/jrvsubreak.bin"));
		saveversion = 5; 
		haveBreakData = false;
	}


	public void LoadHead(){
		// A missing file is replaced with a fresh one, written from the current mBreakData with
		// haveBreakData set to false.
		if(!File.Exists(getSavePath("/jrvsubreak.bin"))){
			Init();
			Save(false);
		}
		else{
			_LoadHead();
			if(saveversion != 5){
				TemporaryData.Instance.flagBreakSaveFile_BreakData = true;
				Init();
				Save(false);
			}
		}
	}

	private void _LoadHead(){
		List<byte> loadData = new List<byte>();
		byte[] bytes = ReadFile("/jrvsubreak.bin");
		// An empty file leaves the version and flag from before unchanged.
		if(bytes.Length <= 0){
			return;
		}
		loadData.AddRange(bytes);
		
		int index = 0;

		// A file shorter than 4 bytes is flagged as broken and deleted before anything is read.
		if(bytes.Length < 4){
			TemporaryData.Instance.flagBreakSaveFile_BreakData = true;
			Init();
			return;
		}
		saveversion = Utility.ReadByteToInt(loadData, ref index);
		if(saveversion != 5){
			TemporaryData.Instance.flagBreakSaveFile_BreakData = true;
			Init();
			return;
		}
		// Only the header is read here, and the break body stays on disk until LoadAll.
		haveBreakData = Utility.ReadByteToBool(loadData, ref index);
	}

	public void LoadAll(){
		List<byte> loadData = new List<byte>();
		byte[] bytes = ReadFile("/jrvsubreak.bin");
		if(bytes.Length <= 0){
			return;
		}
		loadData.AddRange (bytes);

		int index = 0;

		saveversion = Utility.ReadByteToInt(loadData, ref index);//saveverは事前に必ず通るので再度チェックは行わない
		haveBreakData = Utility.ReadByteToBool(loadData, ref index);
		
		// The outer length covers the whole BreakData block, including its own length prefix. The
		// block is copied out so that the constructor reads it from offset 0.
		int size = Utility.ReadByteToInt(loadData, ref index);
		int offset = 0;
		List<byte> breakData = loadData.GetRange(index, size);
		mBreakData = new BreakData(breakData, ref offset);
	}
	
	/// <summary>
	/// Reads the whole file into memory, and FileMode.Open throws if the file does not exist.
	/// </summary>
	private byte[] ReadFile(string filename){
		FileStream file = new FileStream(getSavePath(filename), FileMode.Open);
		byte[] bytes = new byte[file.Length];
		
		file.Read(bytes, 0, (int)file.Length);
		file.Close();
		file = null;
		
		return bytes;
	}
	
	/// <summary>
	/// haveBreakData only changes after the file has been written.
	/// </summary>
	public void Save(bool setHaveBreakData){
		List<byte> breakData = new List<byte>();
		mBreakData.Save(breakData);
		
		List<byte> saveData = new List<byte>();
		Utility.WriteByteFromInt(saveData, saveversion);//versionはintで
		Utility.WriteByteFromBool(saveData, setHaveBreakData);
		Utility.WriteByteFromInt(saveData, breakData.Count);
		saveData.AddRange(breakData);
		
		WriteFile("/jrvsubreak.bin", saveData.ToArray());
		haveBreakData = setHaveBreakData;
	}

	/// <summary>
	/// Writes just the version and a false flag, with no length or body, and keeps mBreakData in
	/// memory.
	/// </summary>
	public void Delete(){
		List<byte> delete = new List<byte>();
		Utility.WriteByteFromInt(delete, saveversion);//versionはintで
		Utility.WriteByteFromBool(delete, false);
		WriteFile("/jrvsubreak.bin", delete.ToArray());
		haveBreakData = false;
	}
	
	/// <summary>
	/// Any existing file is removed first, because FileMode.CreateNew throws when the file already
	/// exists.
	/// </summary>
	private void WriteFile(string filename, byte[] bytedata){
		if(File.Exists(getSavePath(filename))){
			File.Delete(getSavePath(filename));
		}
		FileStream file = new FileStream(getSavePath(filename), FileMode.CreateNew);
		file.Write(bytedata, 0, bytedata.Length);
		file.Flush();
		file.Close();		
		file = null;
	}
	
	public string getSavePath(string filename){
		return Utility.getSavePath(filename);
	}
}
