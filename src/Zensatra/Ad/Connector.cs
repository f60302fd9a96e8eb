/*
 * Base component for uploads to the ad server. _Connect builds the common fields, lets the
 * caller's callback add its own, packs the dictionary with MessagePack and POSTs it. A reply
 * without a network error is unpacked and may update AdResult's send mode and analytics switch;
 * only after that is success set. Callers run _Connect to completion before reading success.
 */
namespace Zensatra.Ad
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;
	using System.Linq;

	public abstract class Connector : MonoBehaviour
	{
		private MsgPack.BoxingPacker boxingPacker = new MsgPack.BoxingPacker();

		/// <summary>
		/// 1 for Android and the Windows editor, 2 for iOS and the macOS editor, 0 for any other
		/// platform.
		/// </summary>
		protected int OS_CODE
		{
			get
			{
				if (Application.platform == RuntimePlatform.Android
				    || Application.platform == RuntimePlatform.WindowsEditor)
				{
					return 1;
				}
				if (Application.platform == RuntimePlatform.IPhonePlayer
				    || Application.platform == RuntimePlatform.OSXEditor)
				{
					return 2;
				}
				return 0;
			}
		}

		public Boolean success { get; protected set; }
		
		protected IEnumerator _Connect(String url
			, Action<Dictionary<string, object>> onCreatePostData
			, Action<Dictionary<string, object>> onParseResponse)
		{
			// Reset first, so a request that fails leaves the component reporting false.
			success = false;
			var dic = CreatePostData();
			if (onCreatePostData != null)
				onCreatePostData(dic);
			if (Debug.isDebugBuild)
			{
				var builder = new StringBuilder();
				builder.AppendLine(url);
				builder.Append(ToStringMsgPackData(dic));
				Debug.Log(builder.ToString());
			}
			var postData = boxingPacker.Pack(dic);
			using (var www = new WWW(url, postData))
			{
				yield return www;
				if (String.IsNullOrEmpty(www.error))
					try
					{
						ParseResponse(www, onParseResponse);
						success = true;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						if (Debug.isDebugBuild)
							throw e;
					}
				else
				{
					Debug.Log("www.error=" + www.error);
				}
			}
		}
		
		private Dictionary<string, object> CreatePostData()
		{
			return new Dictionary<string, object>()
			{
				{"app_code",   AdConfig.appCode},
				{"ver_lib",    "1.7.2"},
				{"os_code",    OS_CODE},
				{"ver_app",    AdConfig.appVersion},
				{"ver_unity",  Application.unityVersion},
			};
		}
		
		private void ParseResponse(WWW www, Action<Dictionary<string, object>> onParseResponse)
		{
			// A reply whose top level is not a map makes this cast throw; _Connect logs the error
			// and success stays false.
			var dic = (Dictionary<string, object>)ConvertMsgPackData(boxingPacker.Unpack(www.bytes));
			if (Debug.isDebugBuild)
				Debug.Log(ToStringMsgPackData(dic));
			if (dic.ContainsKey("result_send_mode"))
			{
				// Server values arrive as strings, so the mode is parsed as an integer, and the
				// analytics flag is on only for the string 1.
				AdResult.instance.resultSendMode = (AdConfig.ResultSendMode)(int.Parse((string)dic["result_send_mode"]));
			}
			if (dic.ContainsKey("enable_unity_analytics"))
			{
				AdResult.instance.enableUnityAnalytics = ((string)dic["enable_unity_analytics"]) == "1";
			}
			if (onParseResponse != null)
				onParseResponse(dic);
		}
		
		/// <summary>
		/// Byte arrays become UTF-8 strings, arrays become lists, and maps become dictionaries with
		/// UTF-8 string keys. Null becomes the text null, and any other type, such as a number or
		/// boolean, throws.
		/// </summary>
		private object ConvertMsgPackData(object o)
		{
			if (o == null)
				return "null";
			if (o is byte[])
			{
				return Encoding.UTF8.GetString((byte[])o);
			}
			if(o is object[])
			{
				var list = new List<object>();
				foreach(var i in (object[])o) {
					list.Add(ConvertMsgPackData(i));
				}
				return list;
			}
			if (o is Dictionary<object, object>)
			{
				var dic = new Dictionary<string, object>();
				foreach (var d in (Dictionary<object, object>)o)
				{
					dic.Add(Encoding.UTF8.GetString((byte[])d.Key), ConvertMsgPackData(d.Value));
				}
				return dic;
			}
			throw new Exception("not support responce object=" + o.ToString());
		}

		/// <summary>
		/// Debug dump of the request and the reply; each nesting level is indented by one more
		/// space.
		/// </summary>
		private string ToStringMsgPackData(object o, string intent = "")
		{
			var nextIntent = intent + " ";
			if (o == null)
				return "null";
			if (o is object[])
			{
				o = new List<object>((object[])o);
			}
			if(o is List<object>)
			{
				var list = (List<object>)o;
				var builder = new StringBuilder();
				builder.AppendLine("list[" + list.Count + "]{");
				foreach(var i in list) {
					builder.AppendFormat("{0}{1},\n", nextIntent, ToStringMsgPackData(i, nextIntent));
				}
				builder.Append(intent + "}");
				return builder.ToString();
			}
			if(o is Dictionary<string, object>)
			{
				var dic = (Dictionary<string, object>)o;
				var builder = new StringBuilder();
				builder.AppendLine("dic[" + dic.Count + "]{");
				foreach (var i in dic)
				{
					builder.AppendFormat("{0}{1}={2},\n", nextIntent, i.Key, ToStringMsgPackData(i.Value, nextIntent));
				}
				builder.Append(intent + "}");
				return builder.ToString();
			}
			return o.ToString();
		}
	}
}
