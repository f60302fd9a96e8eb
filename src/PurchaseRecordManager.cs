/*
 * Keeps purchase records in a static dictionary keyed by transaction ID and saves them to one
 * encrypted file under the persistent data path. Each PurchaseRecord serializes to a five-field
 * comma-separated line with its receipt Base64-encoded. Save writes one line per record and
 * encrypts the whole text; Load decrypts the file, splits it on newlines and adds each record back
 * through Add. Load must run before the lookups can return stored records, and Save must follow
 * any change for it to persist.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// 購入履歴/レシートを保存しておくクラス
/// </summary>
public class PurchaseRecord {
	/// <summary>
	/// Must be above zero for Add to store the record.
	/// </summary>
	public int articleId;
	public string transactionId = string.Empty;
	public string receipt = string.Empty;
	public string param = string.Empty;
	public string created = string.Empty;
	
	public PurchaseRecord() {
	}

	public PurchaseRecord(int articleId, string transactionId, string receipt, string param, string created) {
		this.articleId = articleId;
		this.transactionId = transactionId;
		this.receipt = receipt;
		this.param = param;
		this.created = created;
	}

	public string Serialize() {
		string str = "";
		str += articleId.ToString();
		str += ",";
		str += transactionId;
		str += ",";
		// The receipt is Base64-encoded, so commas inside it cannot split the line. The other
		// fields are written raw, so a comma in transactionId, param or created makes DeSerialize
		// reject the line.
		str += string.IsNullOrEmpty(receipt) ? string.Empty : Cipher.encode_base64(receipt);
		str += ",";
		str += param;
		str += ",";
		str += created;

		return str;
	}

	public bool DeSerialize(string str) {

		if(string.IsNullOrEmpty(str)) {
			return false;
		}

		// Example: "12,tx1,,p,t" splits into five parts with an empty receipt, which becomes
		// string.Empty.
		string[] chars = str.Split(new char[]{ ',' });

		if (chars.Length != 5) {
			return false;
		}

		// On a parse failure TryParse sets articleId to 0.
		bool result = int.TryParse(chars[0], out articleId);

		if (!result) {
			return false;
		}

		transactionId = chars[1];
		receipt = string.IsNullOrEmpty(chars[2]) ? string.Empty : Cipher.decode_base64(chars[2]);
		param = chars[3];
		created = chars[4];
		
		return true;
	}
}

public class PurchaseConst {
	public const string PURCHASE_PASSWORD = "YOUR_PURCHASE_PASSWORD";
	public const string PURCHASE_SAVEDIRECTORY = "/jtvs";
	public const string PURCHASE_SAVEPATH = "/app/";
}

public class PurchaseRecordManager {

	/// <summary>
	/// Keyed by transactionId; Add keeps one record per ID.
	/// </summary>
	static Dictionary<string, PurchaseRecord> list = new Dictionary<string, PurchaseRecord>();

	/// <summary>
	/// 購入時に使われるトランザクションID。プラグインで拾えない場合、この値で取得を試みる。
	/// </summary>
	public const string DEV_TRANSACTION_PREFIX = "[dtr]";

	public PurchaseRecordManager() {
	}

	/// <summary>
	/// Returns the single record the dictionary enumerates first, not a collection; returns null
	/// when the store is empty.
	/// </summary>
	public static PurchaseRecord getAllRecord() {

		if (list.Count == 0) {
			return null;
		}

		foreach (var rec in list.Values) {
			return rec;
		}

		return null;
	}

	public static PurchaseRecord getPurchaseRecordWithReceipt() {

		if (list.Count == 0) {
			return null;
		}

		// Returns the first record that has a receipt, in dictionary enumeration order.
		foreach (var rec in list.Values) {

			if ( !string.IsNullOrEmpty(rec.receipt) ) {
				return rec;
			}
		}

		return null;
	}

	public static List<PurchaseRecord> getPurchaseRecordListWithReceipt() {

		// Returns null when the store is empty, but an empty list when records exist and none of
		// them has a receipt.
		if (list.Count == 0) {
			return null;
		}

		List<PurchaseRecord> recList = new List<PurchaseRecord>();

		foreach (var rec in list.Values) {

			if (!string.IsNullOrEmpty(rec.receipt)) {
				recList.Add(rec);
			}
		}

		return recList;
	}

	/// <summary>
	/// Finds the first record for articleId that still has no receipt.
	/// </summary>
	public static PurchaseRecord getPrepareRecord(int articleId) {
		if (list.Count == 0) {
			return null;
		}

		foreach (var rec in list.Values) {

			if (rec.articleId == articleId && string.IsNullOrEmpty(rec.receipt)) {
				return rec;
			}
		}

		return null;
	}

	/// <summary>
	/// Records with articleId zero or below, or with no transactionId, are dropped. A repeated
	/// transactionId replaces the stored record.
	/// </summary>
	public static void Add(PurchaseRecord record) {
		if (record.articleId <= 0) {
			return;
		}

		if (string.IsNullOrEmpty(record.transactionId)) {
			return;
		}

		if (! list.ContainsKey(record.transactionId)) {
			list.Add(record.transactionId, record);
		}
		else {
			list[record.transactionId] = record;
		}
	}

	public static bool Exist(string transactionId) {
		return list.ContainsKey(transactionId);
	}
	
	public static PurchaseRecord Get(string transactionId) {
		if (list.ContainsKey(transactionId)) {
			return list[transactionId];
		}

		return null;
	}

	public static void UpdateReceipt(string transactionId, string receipt) {
	}

	public static void Remove(string transactionId) {
		if (list.ContainsKey(transactionId)) {
			list.Remove(transactionId);
		}
	}

	public static void Init() {
		// Clears memory and then saves; with nothing left to write, Save deletes the file and
		// writes no new one.
		list.Clear();
		Save();
	}

	public static void Load() {

		string path = getDataPath("app.log");
		
		list.Clear();

		if (File.Exists(path)) {
			string text = File.ReadAllText(path);

			// The file holds the Rijndael-encrypted text written by Save.
			string plainText = Cipher.decrypt_rijndael(text, PurchaseConst.PURCHASE_PASSWORD);
			// The piece after the final newline is empty. DeSerialize rejects it and leaves
			// articleId at 0, so Add then drops it.
			string[] texts = plainText.Split(new char[] {'\n'});

			foreach(string t in texts) {
				PurchaseRecord rec = new PurchaseRecord();
				
				if(rec.DeSerialize(t)) {
				}

				Add(rec);
			}
		}
	}

	public static void Save() {

		string path = getDataPath("app.log");

		StringBuilder encryptText = new StringBuilder();

		foreach (var item in list) {
			encryptText.Append(item.Value.Serialize());
			encryptText.AppendLine();
		}

		// The old file is removed first, so an empty store leaves no file at all.
		File.Delete(path);
		
		if (encryptText.Length > 0) {
			var writeData = Cipher.encrypt_rijndael(encryptText.ToString(), PurchaseConst.PURCHASE_PASSWORD);
			File.WriteAllText(path, writeData);
		}
	}

	public static string getDataPath(string filename) {

		// Creates the save directory and its app subdirectory if they are missing, then returns
		// the path built from the persistent data path, the save directory constant and filename.
		string path = Utility.getPersistentDataPath();

		string appdat = path + PurchaseConst.PURCHASE_SAVEDIRECTORY + filename;

		if (!Directory.Exists(path + PurchaseConst.PURCHASE_SAVEDIRECTORY)) {
			Directory.CreateDirectory(path + PurchaseConst.PURCHASE_SAVEDIRECTORY);
		}

		if(!Directory.Exists(path + PurchaseConst.PURCHASE_SAVEDIRECTORY + PurchaseConst.PURCHASE_SAVEPATH)) {
			Directory.CreateDirectory(path + PurchaseConst.PURCHASE_SAVEDIRECTORY + PurchaseConst.PURCHASE_SAVEPATH);
		}
		
		return appdat;
	}
}
