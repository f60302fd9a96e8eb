/*
 * Keeps one TriggerData per integer id in a singleton dictionary, filled through AddTrigger and
 * read through GetTrigger either by raw id or by the ID enum.
 */
using UnityEngine;
using System.Collections.Generic;

//アプリ全体を通していろいろなことのトリガーとなる処理
//最初はフォトグラレビューのためだけに作った（enableの値を１ならフォトグラの処理する）
namespace Zensatra{
	public class Trigger{
		public class TriggerData{
			public int id{ get; private set; }
			public int enable{ get; private set; }//フォトグラ起動するか？
			public int result{ get; private set; }//最後にフォトグラを表示した(もしくはしようとした)時の結果。RESULT_NONDEFに設定しておくとフォトグラ起動する
			public string lastdate{ get; private set; }//最後に「はい」を押してフォトグラを表示した日付。一日一回しか表示させないようにするため。

			public TriggerData(int id, int enable, int result, string lastdate){
				this.id = id;
				this.enable = enable;
				this.result = result;
				this.lastdate = lastdate;
			}
		}
		private static Trigger _instance;
		public static Trigger Instance{
			get {
				if(_instance == null){
					_instance = new Trigger();
					_instance.triggerList = new Dictionary<int, TriggerData>();
				}
				return _instance;
			}
		}


		private Dictionary<int, TriggerData> triggerList;
		public enum ID{
			REVIEW = 1,
			QUESTIONNAIRE = 4,//アンケート
		}

		/// <summary>
		/// Adding an id that already exists replaces its entry instead of throwing.
		/// </summary>
		public void AddTrigger(int id, int enable, int result, string lastdate){
			if(triggerList.ContainsKey(id)){
				triggerList.Remove(id);
			}
			triggerList.Add(id, new TriggerData(id, enable, result, lastdate));
		}

		/// <summary>
		/// The enum values are used directly as dictionary keys, so REVIEW looks up id 1.
		/// </summary>
		public TriggerData GetTrigger(ID value){
			return GetTrigger((int)value);
		}

		/// <summary>
		/// idに対応したTriggerDataをリストから探して返す。
		/// </summary>
		public TriggerData GetTrigger(int value){
			if(triggerList.ContainsKey(value)){
				return triggerList[value];
			}
			// A missing id gives a new entry with enable and result set to 0 and an empty date. It
			// is not stored, so each later lookup builds another one.
			return new TriggerData(value, 0, 0, string.Empty);
		}

		public void ClearData(){
			triggerList.Clear();
		}
	}
}
