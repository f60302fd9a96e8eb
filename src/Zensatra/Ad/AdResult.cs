/*
 * Queues banner, movie-ad and interstitial ad events, saves the queue to a binary file after every
 * change, and uploads it through the three Connector subclasses. Every On* callback goes through
 * an AddResult method. That method may raise a Unity Analytics event, then appends a record and
 * saves. It then sends at once, or in InBoot mode waits until that list holds 100 entries or the
 * app starts or resumes. The send mode and the analytics switch are stored in the same file, and
 * server responses overwrite them.
 */
namespace Zensatra.Ad
{
	using UnityEngine;
	using UnityEngine.Analytics;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	public class AdResult : MonoBehaviour
	{
		/// <summary>
		/// File under persistentDataPath that holds the serialized queue and settings; Load deletes
		/// it when it cannot be parsed.
		/// </summary>
		private static readonly String path = Application.persistentDataPath
			+ "/Zc604vCYd5"; // ランダム文字列でわざと分かりづらくしている
		
		protected static AdResult _instance;
		
		/// <summary>
		/// One banner event. Read and Write store each enum field as a single byte, so only values
		/// 0 to 255 survive a round trip.
		/// </summary>
		public class Result
		{
			public AdConfig.ResultType resultType;
			public AdNetwork.Id adNetworkId;
			
			public Result()
			{
			}
			
			public Result(BinaryReader r)
			{
				Read(r);
			}
			
			public void Read(BinaryReader r)
			{
				resultType = (AdConfig.ResultType)r.ReadByte();
				adNetworkId = (AdNetwork.Id)r.ReadByte();
			}
			
			public void Write(BinaryWriter w)
			{
				w.Write((Byte)resultType);
				w.Write((Byte)adNetworkId);
			}
		}
		
		public class ResultMovie
		{
			public AdConfig.ResultTypeMovie resultType;
			public AdNetworkMovie.Id movieId;
			
			public ResultMovie()
			{
			}
			
			public ResultMovie(BinaryReader r)
			{
				Read(r);
			}
			
			public void Read(BinaryReader r)
			{
				resultType = (AdConfig.ResultTypeMovie)r.ReadByte();
				movieId = (AdNetworkMovie.Id)r.ReadByte();
			}
			
			public void Write(BinaryWriter w)
			{
				w.Write((Byte)resultType);
				w.Write((Byte)movieId);
			}
		}
		
		public class ResultInterstitial
		{
			public AdConfig.ResultType resultType;
			public AdNetworkInterstitial.Id adNetworkId;

			public ResultInterstitial()
			{
			}

			public ResultInterstitial(BinaryReader r)
			{
				Read(r);
			}

			public void Read(BinaryReader r)
			{
				resultType = (AdConfig.ResultType)r.ReadByte();
				adNetworkId = (AdNetworkInterstitial.Id)r.ReadByte();
			}

			public void Write(BinaryWriter w)
			{
				w.Write((Byte)resultType);
				w.Write((Byte)adNetworkId);
			}
		}

		/// <summary>
		/// Creates the component lazily on first access. AddComponent runs Awake immediately, and
		/// Awake sets _instance before this getter returns.
		/// </summary>
		public static AdResult instance
		{
			get
			{
				if (_instance == null)
					CreateInstance();
				return _instance;
			}
		}

		public static AdResult CreateInstance()
		{
			return new GameObject("AdResult").AddComponent<AdResult>();
		}
		
		private List<Result> results;
		/// <summary>
		/// Stop drops new events, InBoot batches them, and any other value sends after every event.
		/// </summary>
		public AdConfig.ResultSendMode resultSendMode;
		public Boolean enableUnityAnalytics;
		
		private Boolean connecting;
		private List<ResultMovie> resultsMovie;
		private List<ResultInterstitial> resultsInterstitial;

		/// <summary>
		/// Only the first instance loads the file and survives scene changes; later duplicates
		/// destroy themselves.
		/// </summary>
		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
				_instance.Load();
				DontDestroyOnLoad(_instance.gameObject);
			}
			else
				Destroy(gameObject);
		}
		
		private void Start()
		{
			if (resultSendMode == AdConfig.ResultSendMode.InBoot)
			{
				SendResult();
			}
		}

		/// <summary>
		/// Resuming (pause false) in InBoot mode also triggers an upload, except in the Windows and
		/// macOS editors.
		/// </summary>
		private void OnApplicationPause(Boolean pause)
		{
			if (Application.platform == RuntimePlatform.WindowsEditor
				|| Application.platform == RuntimePlatform.OSXEditor)
				return;
			if (pause == false)
				if (resultSendMode == AdConfig.ResultSendMode.InBoot)
					SendResult();
		}

		private void Init()
		{
			results = new List<Result>();
			resultsMovie = new List<ResultMovie>();
			resultsInterstitial = new List<ResultInterstitial>();
			resultSendMode = AdConfig.ResultSendMode.EveryTime;
			enableUnityAnalytics = false;
		}

		/// <summary>
		/// The field order must match Write exactly: banner count and records, movie count and
		/// records, send-mode byte, analytics bool, then interstitial count and records.
		/// </summary>
		private void Read(BinaryReader r)
		{
			var count = r.ReadInt32();
			while (count-- > 0)
			{
				results.Add(new Result(r));
			}
			count = r.ReadInt32();
			while (count-- > 0)
			{
				resultsMovie.Add(new ResultMovie(r));
			}
			resultSendMode = (AdConfig.ResultSendMode)r.ReadByte();
			enableUnityAnalytics = r.ReadBoolean();
			count = r.ReadInt32();
			while (count-- > 0)
			{
				resultsInterstitial.Add(new ResultInterstitial(r));
			}
		}
		
		/// <summary>
		/// Example: 2 banner records, no movie records and 1 interstitial record take
		/// 4+4+4+0+1+1+4+2 = 20 bytes, because counts are 4-byte ints and each record is 2 bytes.
		/// </summary>
		private void Write(BinaryWriter w)
		{
			w.Write(results.Count);
			results.ForEach(obj => obj.Write(w));
			w.Write(resultsMovie.Count);
			resultsMovie.ForEach(obj => obj.Write(w));
			w.Write((Byte)resultSendMode);
			w.Write(enableUnityAnalytics);
			w.Write(resultsInterstitial.Count);
			resultsInterstitial.ForEach(obj => obj.Write(w));
		}

		private void Load()
		{
			Init();
			if (File.Exists(path) == false)
				return;
			try
			{
				using(var fs = new MemoryStream(File.ReadAllBytes(path)))
				using(var br = new BinaryReader(fs))
					Read(br);
			}
			catch (Exception e)
			{
				// Any parse failure removes the broken file and resets to defaults, so the next
				// launch starts clean; debug builds rethrow after this cleanup.
				Debug.LogException(e);
				File.Delete(path);
				Init();
				if (Debug.isDebugBuild)
					throw e;
			}
		}
		
		/// <summary>
		/// Serializing to memory first and writing with one call means an error during
		/// serialization never leaves a half-written file.
		/// </summary>
		private void Save()
		{
			try
			{
				Byte[] b;
				using(var fs = new MemoryStream())
				{
					using(var bw = new BinaryWriter(fs))
						Write(bw);
					b = fs.ToArray();
				}
				File.WriteAllBytes(path, b);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				if (Debug.isDebugBuild)
					throw e;
			}
		}
		
		public void OnFinishReloadBanner(AdNetwork.Id _id, Boolean result)
		{
			AddResult(result
				? AdConfig.ResultType.Load
				: AdConfig.ResultType.LoadFail
				, _id);
		}
		
		public void OnClickBanner(AdNetwork.Id _id)
		{
			AddResult(AdConfig.ResultType.Click
				, _id);
		}

		/// <summary>
		/// Stop mode discards the event entirely, including the analytics event. Example in InBoot
		/// mode: the 100th banner record brings Count to 100 and calls SendResult, which uploads
		/// all three lists, not just banners.
		/// </summary>
		private void AddResult(AdConfig.ResultType _resultType, AdNetwork.Id _adNetworkId)
		{
			if (resultSendMode == AdConfig.ResultSendMode.Stop)
				return;
			if (enableUnityAnalytics)
			{
				var dict = new Dictionary<String, object> {
					{ "ad_network", _adNetworkId.ToString().ToLower() },
				};
				// The event name is the prefix plus the lowercased enum name, so ResultType.Click
				// becomes banner_click.
				UnityAnalyticsCustomEvent("banner_" + _resultType.ToString().ToLower(), dict);
			}
			results.Add(new Result()
			{
				resultType = _resultType,
				adNetworkId = _adNetworkId,
			});
			// Saved before any send attempt, so the event survives a crash or a failed upload.
			Save();
			if (resultSendMode == AdConfig.ResultSendMode.InBoot) {
				if (results.Count < 100)
					return;
			}
			SendResult();
		}

		/// <summary>
		/// Debug builds also log the event as name,{key=value,} before it is forwarded to Unity
		/// Analytics.
		/// </summary>
		private void UnityAnalyticsCustomEvent(String customEventName, Dictionary<String, object> dictionary)
		{
			if (Debug.isDebugBuild)
			{
				var builder = new StringBuilder();
				builder.Append(customEventName);
				builder.Append(",{");
				foreach (var obj in dictionary)
				{
					builder.Append(obj.Key);
					builder.Append("=");
					builder.Append(obj.Value);
					builder.Append(",");
				}
				builder.Append("}");
				Debug.Log(builder.ToString());
			}
			Analytics.CustomEvent(customEventName, dictionary);
		}
		
		/// <summary>
		/// Does nothing when all three lists are empty or when an upload is already running.
		/// </summary>
		private void SendResult()
		{
			if (results.Count == 0
				&& resultsMovie.Count == 0
				&& resultsInterstitial.Count == 0)
				return;
			if (connecting == false)
				StartCoroutine(_SendResult());
		}

		/// <summary>
		/// Uploads the banner, movie and interstitial lists in that order, each through a temporary
		/// connector that is destroyed after use. A failure at any step ends the round with nothing
		/// removed, so lists uploaded earlier in that round are sent again next time.
		/// </summary>
		private IEnumerator _SendResult()
		{
			connecting = true;
			// 通常広告
			var resultsSend = new List<Result>(results);
			if (resultsSend.Count > 0)
			{
				var connector = gameObject.AddComponent<ConnectorExecAdResult>();
				yield return StartCoroutine(connector.Connect(resultsSend));
				var success = connector.success;
				Destroy(connector);
				if (success == false)
				{
					connecting = false;
					yield break;
				}
			}
			// 動画広告
			var resultsSendMovie = new List<ResultMovie>(resultsMovie);
			if (resultsSendMovie.Count > 0)
			{
				var connector = gameObject.AddComponent<ConnectorExecAdResultMovie>();
				yield return StartCoroutine(connector.Connect(resultsSendMovie));
				var success = connector.success;
				Destroy(connector);
				if (success == false)
				{
					connecting = false;
					yield break;
				}
			}
			//インターステーシャル広告
			var resultsSendInterstitial = new List<ResultInterstitial>(resultsInterstitial);
			if (resultsSendInterstitial.Count > 0)
			{
				var connector = gameObject.AddComponent<ConnectorExecAdResultInterstitial>();
				yield return StartCoroutine(connector.Connect(resultsSendInterstitial));
				var success = connector.success;
				Destroy(connector);
				if (success == false)
				{
					connecting = false;
					yield break;
				}
			}
			// Contains compares references against the snapshots, so only the sent entries are
			// removed; records added while the requests were pending stay queued.
			results.RemoveAll(obj => resultsSend.Contains(obj));
			resultsMovie.RemoveAll(obj => resultsSendMovie.Contains(obj));
			resultsInterstitial.RemoveAll(obj => resultsSendInterstitial.Contains(obj));
			Save();
			connecting = false;
		}
		
		public void OnShowMovie(AdNetworkMovie.Id _id)
		{
			AddResult(AdConfig.ResultTypeMovie.Show
				, _id);
		}

		public void OnFinishMovie(AdNetworkMovie.Id _id, Boolean success)
		{
			AddResult(success
				? AdConfig.ResultTypeMovie.Finish
				: AdConfig.ResultTypeMovie.Fail
				, _id);
		}

		/// <summary>
		/// Same flow as the banner AddResult, but with movie_ event names, a movie_network key, and
		/// the 100-entry threshold counted on resultsMovie.
		/// </summary>
		private void AddResult(AdConfig.ResultTypeMovie _resultType, AdNetworkMovie.Id _movieId)
		{
			if (resultSendMode == AdConfig.ResultSendMode.Stop)
				return;
			if (enableUnityAnalytics)
			{
				var dict = new Dictionary<String, object> {
					{ "movie_network", _movieId.ToString().ToLower() },
				};
				UnityAnalyticsCustomEvent("movie_" + _resultType.ToString().ToLower(), dict);
			}
			resultsMovie.Add(new ResultMovie()
			{
				resultType = _resultType,
				movieId = _movieId,
			});
			Save();
			if (resultSendMode == AdConfig.ResultSendMode.InBoot) {
				if (resultsMovie.Count < 100)
					return;
			}
			SendResult();
		}
		
		// インタースティショナル広告
		public void OnFinishShowInterstitial(AdNetworkInterstitial.Id _id, Boolean result)
		{
			AddResultInterstitial(result
			                      ? AdConfig.ResultType.Load
			                      : AdConfig.ResultType.LoadFail
			                      , _id);
		}

		public void OnClickInterstitial(AdNetworkInterstitial.Id _id)
		{
			AddResultInterstitial(AdConfig.ResultType.Click
			                      , _id);
		}

		/// <summary>
		/// Same flow for interstitials, with interstitial_ event names and the threshold counted on
		/// resultsInterstitial.
		/// </summary>
		private void AddResultInterstitial(AdConfig.ResultType _resultType, AdNetworkInterstitial.Id _adNetworkId)
		{
			if (resultSendMode == AdConfig.ResultSendMode.Stop)
				return;
			if (enableUnityAnalytics)
			{
				var dict = new Dictionary<String, object> {
					{ "ad_network", _adNetworkId.ToString().ToLower() },
				};
				UnityAnalyticsCustomEvent("interstitial_" + _resultType.ToString().ToLower(), dict);
			}
			resultsInterstitial.Add(new ResultInterstitial()
			                        {
				resultType = _resultType,
				adNetworkId = _adNetworkId,
			});
			Save();
			if (resultSendMode == AdConfig.ResultSendMode.InBoot) {
				if (resultsInterstitial.Count < 100)
					return;
			}
			SendResult();
		}
	}
}
