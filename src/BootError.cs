/// <summary>
/// 起動中のエラーを辿る
/// </summary>
public class BootError
{
	/// <summary>
	/// Values start at 1, so a stored 0 means no code has been recorded yet. CheckSendBootError
	/// relies on this.
	/// </summary>
	public enum ERROR:int
	{
		BOOTSTART=1,
		END_LOADMASTER,
		END_LOADBREAK,
		END_GETMASTER,
		END_GETUSER,
		END_GETRESOURCEINFO,
		END_GETFRIEND,
		END_PARSE_1,
		END_LOADLOCAL,
		END_LOCALIAP,
		END_INITIAP,
		END_INITCHARA,
		END_AD,
		END_CHARA,
		START_RESOURCE,
		START_TITLE,
		END_TITLE_LOADCHARA,
		END_TITLE_EXECSTART,
		CHECK_TITLE_COMMONEXEC,
		CHECK_TITLE_COMMONEXEC_BREAK_ONLINE,
		CHECK_TITLE_COMMONEXEC_NEWS,
		CHECK_TITLE_COMMONEXEC_MESSAGE,
		CHECK_TITLE_COMMONEXEC_GIFT,
		CHECK_TITLE_COMMONEXEC_QUESTIONNAIRE,
		CHECK_TITLE_COMMONEXEC_REVIEW,
		CHECK_TITLE_COMMONEXEC_PUSHCONF,
		CHECK_TITLE_COMMONEXEC_NGNAME,
		CHECK_TITLE_COMMONEXEC_NGICON,
	}

	/// <summary>
	/// This version is written as the first int of the file. Load discards and rebuilds any file
	/// whose stored version differs.
	/// </summary>
	const int VERSION = 1;                                  // セーブデータのVERSION
	const string FILENAME = "/jrvsuber.bin";     // セーブするファイル名 

	private int saveversion = VERSION;

	// シングルトン
	static BootError instance = null;
	private BootError()
	{

	}
	/// <summary>
	/// The instance is created on first access, and every caller then shares the same counters and
	/// codes.
	/// </summary>
	public static BootError Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new BootError ();
			}
			return instance;
		}
	}
	
	/// <summary>
	/// 起動を検知したとき
	/// </summary>
	public int count_bootError { get; private set; }
	/// <summary>
	/// その際の1回目のエラーコード
	/// </summary>
	public int value_bootError1{ get; private set; }
	/// <summary>
	/// その際の2回目のエラーコード
	/// </summary>
	public int value_bootError2{ get; private set; }
	
	public void PrepareBootError()
	{
		count_bootError++;
	}
	/// <summary>
	/// The first PrepareBootError makes the count 1, so codes go to value_bootError1. A second boot
	/// without ClearBootError makes the count 2, so later codes overwrite value_bootError2. Each
	/// call saves at once, so the last step reached is kept on disk.
	/// </summary>
	public void SetBootError(ERROR errorValue)
	{
		if (1 < count_bootError)
		{
			value_bootError2 = (int)errorValue;
		}
		else 
		{
			value_bootError1 = (int)errorValue;
		}
		
		Save ();
	}
	/// <summary>
	/// This resets memory only. Save must follow for the file to match.
	/// </summary>
	public void ClearBootError()
	{
		count_bootError = 0;
		value_bootError1 = 0;
		value_bootError2 = 0;
		
	}
	/// <summary>
	/// Returns true only when two boots each recorded a code, for example value1=5 and value2=14.
	/// </summary>
	public bool CheckSendBootError()
	{
		if (0 < value_bootError1 && 0 < value_bootError2)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// The file is deleted and the fields are reset. Callers in Load then Save to recreate the file
	/// with zeroed values.
	/// </summary>
	public void Init()
	{
		//deleteしたほうが確定的にリセットできる
		System.IO.File.Delete(getSavePath(FILENAME));
		//あとはクラスの変数リセットで
		saveversion = VERSION;		

		ClearBootError();
	}

	/// <summary>
	/// データロード LoadDataを使用しての読み込みバージョン
	/// </summary>
	public void Load()
	{
		// データがない場合は初期化する
		if (false == System.IO.File.Exists (getSavePath(FILENAME))) 
		{
			Init ();
			Save();
		}
		else
		{
			try
			{
				LoadData();
			}
			catch (System.Exception)
			{
				// 読み込めないファイルは作り直す
				Init();
				Save();
				return;
			}
			// This is reached when LoadData returned early on a version mismatch, so the old
			// counters are not trusted and the file is rebuilt.
			if ( saveversion != VERSION )
			{
				Init();
				Save();
			}
		}
	}

	/// <summary>
	///  LoadDataを使用しての読み込み
	/// </summary>
	private void LoadData()
	{
		System.Collections.Generic.List<byte> byLst = new System.Collections.Generic.List<byte>();
		// バージョンわけ・・
		byte[] bytedata=ReadFile( FILENAME );
		// An empty file leaves saveversion and the counters as they were, so Load keeps going
		// without rebuilding.
		if(0>=bytedata.Length){
			// データがなかった
			return;
		}
		byLst.AddRange(bytedata);

		int readPoint = 0;
		saveversion = Utility.ReadByteToInt(byLst, ref readPoint);
		if( VERSION != saveversion ){
			return;
		}
		// The file layout is a version int, then the payload byte length, then count, value1 and
		// value2 in the order Save writes them.
		int length = Utility.ReadByteToInt(byLst, ref readPoint);
		int blockReadPoint = 0;
		// GetRange throws if the stored length runs past the bytes read. Load catches that and
		// rebuilds the file.
		System.Collections.Generic.List<byte> byLstRange = byLst.GetRange (readPoint, length);

		count_bootError = Utility.ReadByteToInt(byLstRange, ref blockReadPoint);
		value_bootError1 = Utility.ReadByteToInt(byLstRange, ref blockReadPoint);
		value_bootError2 = Utility.ReadByteToInt(byLstRange, ref blockReadPoint);
	}

	/// <summary>
	/// ファイル読み込み
	/// </summary>
	private byte[] ReadFile(string filename)
	{
		// ファイル読込オブジェクト作成＆読み込み
		System.IO.FileStream inFile = new System.IO.FileStream(
			getSavePath(filename), 
			System.IO.FileMode.Open);
		// データ格納場所、配列作成
		byte[] bytedata = new byte[inFile.Length];
		inFile.Read(bytedata, 0, (int)inFile.Length);
		inFile.Close();
		inFile = null;
		return bytedata;
	}

	/// <summary>
	/// セーブする
	/// </summary>
	public void Save()
	{
		System.Collections.Generic.List<byte> byLst = new System.Collections.Generic.List<byte>();

		Utility.WriteByteFromInt(byLst, count_bootError);
		Utility.WriteByteFromInt(byLst, value_bootError1);
		Utility.WriteByteFromInt(byLst, value_bootError2);

		System.Collections.Generic.List<byte> filebyLst = new System.Collections.Generic.List<byte>();
		Utility.WriteByteFromInt(filebyLst, VERSION);
		// The length prefix lets LoadData cut out just the payload block after the header.
		Utility.WriteByteFromInt(filebyLst, byLst.Count);
		filebyLst.AddRange(byLst);

		//存在しない場合作る
		WriteFile(FILENAME,filebyLst.ToArray());
	}

	/// <summary>
	/// ファイル書き込み
	/// </summary>
	private void WriteFile(string filename, byte[] bytedata)
	{
		// すでにその場所にあるファイルは削除
		if(System.IO.File.Exists(getSavePath(filename)))
		{
			// Removing the old file first is needed because FileMode.CreateNew fails when the file
			// already exists.
			System.IO.File.Delete(getSavePath(filename));
		}
		// ファイル書込オブジェクト作成＆書き込み
		System.IO.FileStream outFile = new System.IO.FileStream(getSavePath(filename), 
			System.IO.FileMode.CreateNew);
		outFile.Write(bytedata, 0, bytedata.Length);
		outFile.Flush();
		outFile.Close();
		outFile = null;
	}

	/// <summary>
	/// ファイルのセーブパスを返す
	/// </summary>
	public string getSavePath(string filename)
	{
		return Utility.getSavePath(filename);
	}
}
