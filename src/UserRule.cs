/*
 * Holds the game rule settings as a lazily created singleton with four RuleSet slots: the current
 * rule and separate saved rules for network, local and offline local play. The myRule property
 * picks one of the last three from TemporaryData and HttpConnecter state at each call. Load reads
 * a binary save file, or resets and rewrites it when the file is missing or its version differs
 * from VERSION; a truncated file sets a broken-save flag and resets to defaults. Save writes the
 * version, the total byte length and then the four RuleSets in a fixed order that LoadData reads
 * back.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;

//============================================
/// <summary>
/// ルール設定.
/// </summary>
//============================================
public class UserRule
{
  private static UserRule instance = null;

  /// <summary>
  /// Saved rule for network games, returned by myRule when a network game is running.
  /// </summary>
  private RuleSet myRule_network;
  private RuleSet myRule_local;
  private RuleSet myRule_local_offline;

  /// <summary>
  /// A stored version that differs from this makes Load discard the whole file.
  /// </summary>
  private const int VERSION = 8;
  private const string FILENAME = "/jrvsrule.bin";
  private int saveversion = VERSION;

  private UserRule(){}
	public static UserRule Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new UserRule();
		    instance.currentRule  = new RuleSet();
		    instance.myRule_network = new RuleSet();
		    instance.myRule_local   = new RuleSet();
		    instance.myRule_local_offline = new RuleSet();
			}
			return instance;
		}
	}

  public RuleSet currentRule { get; private set; }

  public RuleSet myRule {
    get
    {
      // Network play takes priority; the offline rule is used only when not in a network game and
      // HttpConnecter reports offline play.
      if(TemporaryData.Instance.IsNetworkGame()) return this.myRule_network;
      if(SingletonMonoBehaviour<HttpConnecter>.Instance.playOffline) return this.myRule_local_offline;
      return this.myRule_local;
    }
  }

  public void Init()
  {
    // Deletes the save file and resets all four rule sets to their defaults.
    File.Delete(this.getSavePath(FILENAME));
    this.saveversion = VERSION;
    currentRule.Init();
    myRule_network.Init();
    myRule_local.Init();
    myRule_local_offline.Init();
  }

  public void Load()
	{
		if(File.Exists(this.getSavePath(FILENAME)) == false)
		{
			this.Init();
			this.Save();
		}
		else
		{
			this.LoadData();
			if(this.saveversion != VERSION)
			{
				this.Init();
				this.Save();
			}
		}
	}

  private void LoadData()
  {
		List<byte> dataList = new List<byte>();
		byte[] bytedata = this.ReadFile(FILENAME);
    if(bytedata.Length > 0) {
      dataList.AddRange(bytedata);
      int offset = 0;

			// A file too short to hold the version is treated as broken; Init here also deletes
			// the file.
			if(dataList.Count < 4) {
				//セーブ壊れ_rule
				TemporaryData.Instance.flagBreakSaveFile_UserRule = true;
				this.Init();
				return;
			}

      //データバージョン
      this.saveversion = Utility.ReadByteToInt(dataList, ref offset);
			// Returns with the mismatched version in place so that Load resets and rewrites the
			// file.
			if(this.saveversion != VERSION) return;

			// A missing length becomes -1 so that the check below treats it like any other
			// impossible length.
			int len  = (dataList.Count - offset >= 4) ? Utility.ReadByteToInt(dataList, ref offset) : -1;
			// Rejects a length that is negative or larger than the bytes left, which keeps the
			// GetRange below inside the buffer.
			if(len < 0 || len > dataList.Count - offset) {
				//セーブ壊れ_rule
				TemporaryData.Instance.flagBreakSaveFile_UserRule = true;
				this.Init();
				return;
			}

			int offset_cnt = 0;
			// Parsing a copied sub-range means offset_cnt counts only bytes of the rule block, so
			// it can be compared with len.
			List<byte> sublist = dataList.GetRange(offset, len);

			this.currentRule = new RuleSet(sublist, ref offset_cnt);

			// Later rule sets are read only while bytes remain; a shorter file leaves the rest
			// with the values they already had.
			if(len > offset_cnt) this.myRule_network = new RuleSet(sublist, ref offset_cnt);
			if(len > offset_cnt) this.myRule_local = new RuleSet(sublist, ref offset_cnt);
			if(len > offset_cnt) this.myRule_local_offline = new RuleSet(sublist, ref offset_cnt);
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

		// This order must match the read order in LoadData.
		this.currentRule.Save(workList);
		this.myRule_network.Save(workList);
		this.myRule_local.Save(workList);
		this.myRule_local_offline.Save(workList);

		List<byte> saveList = new List<byte>();

		//データバージョン
		Utility.WriteByteFromInt(saveList, this.saveversion);
		// The byte length of the four rule sets is written before them and checked against the
		// file size on load.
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
		// CreateNew throws if the file exists, which is why the file is deleted first.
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
  // ルール.
  //--------------------------------------------
  public class RuleSet
  {
    public RuleSet()
    {
      Init();
    }

    /// <summary>
    /// Init runs first so that any rule the record has no byte for keeps its master default. The
    /// record starts with its own length, so rules added later are read only while bytes remain,
    /// and extra bytes are skipped so the offset lands on the next record.
    /// </summary>
    public RuleSet(List<byte> dataList, ref int offset)
    {
      Init();
      int datasize = Utility.ReadByteToInt(dataList, ref offset);
      int back_offset = offset;

      //データバージョン
      this.version = Utility.ReadByteToInt(dataList, ref offset);

      //使用キャラクターリスト
      int len  = Utility.ReadByteToShort(dataList, ref offset);
      // A zero count leaves ruleChara as the list built by Init.
      if(len > 0) {
        this.ruleChara = new int[len];
        for(int i = 0; i < len; i ++) {
          this.ruleChara[i] = Utility.ReadByteToShort(dataList, ref offset);
        }
      }

      //参加者人数
      this.playerNum  = Utility.ReadByteToByte(dataList, ref offset);

      //ルールセット
      foreach(GameConst.RULEID e in GameConst.RULEID.GetValues(typeof(GameConst.RULEID)))
      {
				// The rules are read in enum order, one byte each, into the array slot of each
				// rule id.
				if(datasize > (offset - back_offset)) this.rules[(int)e] = Utility.ReadByteToByte(dataList, ref offset);
      }
			//予備格納場所
			while(datasize > (offset - back_offset)) {
				Utility.ReadByteToByte(dataList, ref offset);
			}
    }

    public int version     { get; private set; }
    public int[] ruleChara { get; private set; }
    public int   playerNum { get; private set; }
    public byte[] rules    { get; private set; }    

    public void Init()
    {
      // The 18-slot array is created once and reused on later resets, so references held to it
      // stay the same.
      if(this.rules == null) this.rules = new byte[18];
      this.version   = VERSION;
      // Default player count used until SetPlayerNum or a loaded record changes it.
      this.playerNum = 9;
      foreach(GameConst.RULEID e in GameConst.RULEID.GetValues(typeof(GameConst.RULEID)))
      {
        this.rules[(int)e] = (byte)MasterRules.Instance.ruleSet.GetRuleData(e).defaultValue;
      }
      // Builds the default character list. Every open master character key is repeated
      // defaultJoinNum times; for example, key 3 with defaultJoinNum 2 adds 3, 3.
      List<int> joinList = new List<int>();
      foreach(var key in MasterCharacter.Instance.GetDataKeyList())
      {
        var masterData = MasterCharacter.Instance.GetData(key);
        if(masterData.open == 0) continue;
        int joinNum = masterData.defaultJoinNum;
        for(int i = 0; i < joinNum; i++) {
          joinList.Add(key);
        }
      }
      this.ruleChara = joinList.ToArray();
    }

    /// <summary>
    /// Copies into this object's existing rules array but gives ruleChara a new array, so later
    /// changes to srcRule's characters are not shared.
    /// </summary>
    public void Copy(RuleSet srcRule)
    {
      this.version = srcRule.version;
      this.playerNum = srcRule.playerNum;
      for(int i = 0; i < this.rules.Length; i ++) {
        this.rules[i] = srcRule.rules[i];
      }
      this.ruleChara = new int[srcRule.ruleChara.Length];
      for(int i = 0; i < this.ruleChara.Length; i ++) {
        this.ruleChara[i] = srcRule.ruleChara[i];
      }
    }

    public bool isDifferent(RuleSet srcRule)
    {
      bool differentResult = false;
      // A version mismatch alone makes the sets differ, without comparing anything else.
      if(this.version != srcRule.version) return true;
      differentResult |= (this.playerNum != srcRule.playerNum);
      for(int i = 0; i < this.rules.Length; i ++) {
        differentResult |= (this.rules[i] != srcRule.rules[i]);
      }
      // Character lists of different lengths differ without comparing their items.
      differentResult |= (this.ruleChara.Length != srcRule.ruleChara.Length);
      // Items are compared only when nothing else differs, which also means both lists have the
      // same length and every index is in range.
      if(!differentResult) {
        for(int i = 0; i < this.ruleChara.Length; i ++) {
          differentResult |= (this.ruleChara[i] != srcRule.ruleChara[i]);
        }
      }
      return differentResult;
    }

    public int GetValue(GameConst.RULEID ruleId)
    {
      return rules[(int)ruleId];
    }

    //セーブ
    public void Save(List<byte> dataList)
    {
      List<byte> work = new List<byte>();
      //データバージョン
      Utility.WriteByteFromInt(work, this.version);

      //使用キャラクターリスト
      if(this.ruleChara == null) {
        // A null character list is saved as a zero count, which the reading constructor turns back
        // into Init's default list.
        Utility.WriteByteFromShort(work, 0);
      }else{
        Utility.WriteByteFromShort(work, (short)this.ruleChara.Length);
        for(int i = 0; i < this.ruleChara.Length; i ++) {
          Utility.WriteByteFromShort(work, (short)this.ruleChara[i]);
        }
      }

      //参加者人数
      Utility.WriteByteFromByte(work, (byte)this.playerNum);

      //ルールセット
      foreach(GameConst.RULEID e in GameConst.RULEID.GetValues(typeof(GameConst.RULEID)))
      {
        // Each rule value is stored as one byte, so values must fit in 0 to 255.
        Utility.WriteByteFromByte(work, (byte)this.rules[(int)e]);
      }

      Utility.WriteByteFromInt(dataList, work.Count);
      dataList.AddRange(work);
    }

    public void SetPlayerNum(int playerNum)
    {
      this.playerNum = playerNum;
    }

    public void SetRuleValue(GameConst.RULEID ruleId, int param)
    {
      rules[(int)ruleId] = (byte)param;
    }

    public void SetRuleChara(int[] useCharaList)
    {
      // Stores the caller's array itself, so later changes to that array show in this rule set.
      this.ruleChara = useCharaList;
    }

    /// <summary>
    /// Produces the rule bytes in slot order, each followed by a comma, for example "1,0,3,".
    /// </summary>
    public override string ToString()
    {   
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      for(int i = 0; i < this.rules.Length; i ++) {
        sb.Append(this.rules[i]);
        sb.Append(",");
      }
      return sb.ToString();
    }
  }
}
