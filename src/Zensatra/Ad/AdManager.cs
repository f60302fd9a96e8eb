/*
 * Reads one ad network list per instance name, turns it into adapter components, and routes
 * banner, movie and interstitial requests to them, reporting shows and clicks to AdResult.
 * GetAdNetwork must come first: its coroutine fills the adapter lists and then sets isInitialized,
 * even on failure. Before that, the lists are empty and the show calls report failure at once.
 * Adapters hand their SDK callbacks to EnqueueEvent, and Update drains that queue each frame and
 * also drives the timed banner reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zensatra.Ad
{
	/// <summary>
	/// Front of the ad library. The default instance and each named instance (GetInstance) read
	/// their own ad network list from the ad server, sending their name as ad_type, and hold one
	/// adapter component per network on their GameObject: one banner, and the movie and
	/// interstitial networks in order of priority, highest first. SDK callbacks are queued with
	/// EnqueueEvent and run on the main thread in Update.
	/// </summary>
	public class AdManager : MonoBehaviour
	{
		private static AdManager _instance;
		private static readonly Dictionary<string, AdManager> namedInstances = new Dictionary<string, AdManager>();
		/// <summary>
		/// Passes the name from Create to Awake, which runs inside AddComponent. It is cleared in
		/// finally, so a component added elsewhere later reads null and takes the default path.
		/// </summary>
		private static string creatingName;

		// 通常のインスタンス
		public static AdManager instance
		{
			get
			{
				// Made on first use; the new component's Awake is what sets _instance.
				if (_instance == null)
					Create(string.Empty);
				return _instance;
			}
		}

		// 名前付きインスタンス（"zensatra"など）
		public static AdManager GetInstance(string name)
		{
			// A null or empty name means the default instance.
			if (string.IsNullOrEmpty(name))
				return instance;
			AdManager manager;
			// A destroyed AdManager compares equal to null in Unity, so a stale entry is replaced
			// with a fresh instance.
			if (!namedInstances.TryGetValue(name, out manager) || manager == null)
				manager = Create(name);
			return manager;
		}

		private static AdManager Create(string name)
		{
			creatingName = name;
			try
			{
				// For example, the name "zensatra" gives a GameObject called AdManager_zensatra.
				var go = new GameObject(string.IsNullOrEmpty(name) ? "AdManager" : "AdManager_" + name);
				return go.AddComponent<AdManager>();
			}
			finally
			{
				creatingName = null;
			}
		}

		private class MovieEntry
		{
			public AdNetworkMovie.Id id;
			public AdPluginMovie plugin;
		}

		private class InterstitialEntry
		{
			public AdNetworkInterstitial.Id id;
			public AdPluginInterstitial plugin;
		}

		// インスタンス名（サーバへはad_typeとして送る）
		private string adType = string.Empty;
		private bool connecting;

		private AdPlugin banner;
		private AdNetwork.Id bannerId = AdNetwork.Id.None;
		private bool bannerVisible;
		private int reloadTime;
		private float nextReloadTime;

		private readonly List<MovieEntry> movies = new List<MovieEntry>();
		private readonly List<InterstitialEntry> interstitials = new List<InterstitialEntry>();

		private readonly Queue<Action> events = new Queue<Action>();

		// アドネットワーク一覧の取得が終わったか（失敗しても終わりとする）
		public bool isInitialized { get; private set; }

		// バナーを生成したか
		public bool isCreatedBanner { get; private set; }

		//============================================================================================
		// MonoBehaviour
		//

		private void Awake()
		{
			adType = creatingName ?? string.Empty;
			if (adType.Length == 0)
			{
				// Only one default instance is kept.
				if (_instance != null && _instance != this)
				{
					// Any second default instance destroys its own GameObject and leaves _instance
					// as it was.
					Destroy(gameObject);
					return;
				}
				_instance = this;
			}
			else
			{
				// A later instance with the same name overwrites the dictionary entry.
				namedInstances[adType] = this;
			}
			DontDestroyOnLoad(gameObject);
		}

		private void Update()
		{
			while (true)
			{
				Action action;
				// The lock covers only the dequeue, not the action. An action that enqueues more
				// events has them run in this same loop.
				lock (events)
				{
					if (events.Count == 0)
						break;
					action = events.Dequeue();
				}
				action();
			}

			// サーバ指定の間隔でバナーを読み直す
			if (isCreatedBanner && bannerVisible && reloadTime > 0 && Time.time >= nextReloadTime)
			{
				Reload();
			}
		}

		// メインスレッドで実行するイベントを積む（SDKのコールバックから呼ばれる）
		public void EnqueueEvent(Action action)
		{
			lock (events)
			{
				events.Enqueue(action);
			}
		}

		//============================================================================================
		// アドネットワーク取得
		//

		public void GetAdNetwork()
		{
			// A call made while a request is running is ignored.
			if (connecting)
				return;
			StartCoroutine(_GetAdNetwork());
		}

		private IEnumerator _GetAdNetwork()
		{
			connecting = true;
			var connector = gameObject.AddComponent<ConnectorGetAdNetwork>();
			yield return StartCoroutine(connector.Connect(adType));
			if (connector.success)
				SetAdNetwork(connector);
			else
				Debug.Log("AdManager(" + adType + "): the ad network list could not be read");
			Destroy(connector);
			connecting = false;
			// Set even when the request fails, so callers waiting on it go on; the adapters then
			// stay as they were, which is empty on the first try.
			isInitialized = true;
		}

		private void SetAdNetwork(ConnectorGetAdNetwork connector)
		{
			// Old adapters go first, so each successful read replaces the whole set.
			ClearPlugins();
			reloadTime = connector.reloadTime;

			// バナーは優先度の一番高い、対応しているネットワーク
			foreach (var info in connector.adInfos.OrderByDescending(i => i.priority))
			{
				var plugin = AddBannerPlugin(info.id);
				if (plugin == null)
					continue;
				plugin.SetParameter(info.parameter);
				banner = plugin;
				bannerId = info.id;
				break;
			}

			// Every supported movie network is kept, highest priority first, which is the order
			// ShowMovie searches.
			foreach (var info in connector.movieInfos.OrderByDescending(i => i.priority))
			{
				var plugin = AddMoviePlugin(info.id);
				if (plugin == null)
					continue;
				plugin.SetParameter(info.parameter);
				movies.Add(new MovieEntry { id = info.id, plugin = plugin });
			}

			// Every interstitial gets its parameters before any is made ready, since the nend video
			// reads the full board's for its fallback.
			foreach (var info in connector.interstitialInfos.OrderByDescending(i => i.priority))
			{
				var plugin = AddInterstitialPlugin(info.id);
				if (plugin == null)
					continue;
				plugin.SetParameter(info.parameter);
				var id = info.id;
				// The click handler stays subscribed and reports this network to AdResult on every
				// click.
				plugin.onClick += () => { AdResult.instance.OnClickInterstitial(id); };
				interstitials.Add(new InterstitialEntry { id = id, plugin = plugin });
			}

			Debug.Log("AdManager(" + adType + "): banner=" + bannerId
				+ " movie=" + string.Join(",", movies.Select(m => m.id.ToString()).ToArray())
				+ " interstitial=" + string.Join(",", interstitials.Select(i => i.id.ToString()).ToArray()));
		}

		private void ClearPlugins()
		{
			if (banner != null)
			{
				// DestroyBanner lets the adapter remove its view before the component is
				// destroyed.
				banner.DestroyBanner();
				Destroy(banner);
			}
			banner = null;
			bannerId = AdNetwork.Id.None;
			isCreatedBanner = false;
			// Destroy acts at the end of the frame; clearing the lists now means no later call
			// reaches the old adapters.
			movies.ForEach(m => Destroy(m.plugin));
			movies.Clear();
			interstitials.ForEach(i => Destroy(i.plugin));
			interstitials.Clear();
		}

		// Networks with no adapter here are left out.
		private AdPlugin AddBannerPlugin(AdNetwork.Id id)
		{
			switch (id)
			{
			case AdNetwork.Id.Nend: return gameObject.AddComponent<AdPluginNend>();
			case AdNetwork.Id.Zensatra: return gameObject.AddComponent<AdPluginZensatra>();
			default: return null;
			}
		}

		private AdPluginMovie AddMoviePlugin(AdNetworkMovie.Id id)
		{
			switch (id)
			{
			case AdNetworkMovie.Id.UnityAds: return gameObject.AddComponent<AdPluginMovieUnityAds>();
			case AdNetworkMovie.Id.AppLovin: return gameObject.AddComponent<AdPluginMovieAppLovin>();
			case AdNetworkMovie.Id.Maio: return gameObject.AddComponent<AdPluginMovieMaio>();
			case AdNetworkMovie.Id.Nend: return gameObject.AddComponent<AdPluginMovieNend>();
			default: return null;
			}
		}

		private AdPluginInterstitial AddInterstitialPlugin(AdNetworkInterstitial.Id id)
		{
			switch (id)
			{
			case AdNetworkInterstitial.Id.NendVideo: return gameObject.AddComponent<AdPluginInterstitialNendVideo>();
			case AdNetworkInterstitial.Id.NendFullBoard: return gameObject.AddComponent<AdPluginInterstitialNendFullBoard>();
			default: return null;
			}
		}

		//============================================================================================
		// バナー
		//

		public void CreateBanner(AdPlugin.Position position)
		{
			// With no banner adapter, as before the list arrives, nothing is made and
			// isCreatedBanner stays false.
			if (banner == null)
				return;
			banner.CreateBanner(position);
			isCreatedBanner = true;
			SetVisible(true);
			// The first timed reload comes reloadTime seconds after creation.
			nextReloadTime = Time.time + reloadTime;
		}

		public void SetVisible(bool visible)
		{
			// The flag is kept even before the banner exists, but CreateBanner then sets it to
			// true.
			bannerVisible = visible;
			if (isCreatedBanner)
				banner.SetVisible(visible);
		}

		public void Reload()
		{
			if (!isCreatedBanner)
				return;
			banner.Reload();
			// Every reload, timed or called, restarts the interval.
			nextReloadTime = Time.time + reloadTime;
		}

		// バナーのクリック（AdViewやネイティブ側から呼ばれる）
		public void OnClickBanner(string param)
		{
			if (bannerId != AdNetwork.Id.None)
				AdResult.instance.OnClickBanner(bannerId);
		}

		//============================================================================================
		// 動画
		//

		// 各動画ネットワークの準備
		public void ReadyMovie()
		{
			foreach (var movie in movies)
			{
				// Only networks that are not yet ready are asked to load; the results arrive later
				// through the adapters.
				if (!movie.plugin.IsReady())
					movie.plugin.Ready();
			}
		}

		public bool IsReadyMovie()
		{
			return movies.Exists(m => m.plugin.IsReady());
		}

		// 準備できている中で優先度の一番高いものを表示。終了時に完了したかを返す
		public void ShowMovie(Action<bool> onFinish)
		{
			// movies is in priority order, so Find picks the highest-priority ready network.
			var movie = movies.Find(m => m.plugin.IsReady());
			if (movie == null)
			{
				if (onFinish != null)
					onFinish(false);
				return;
			}
			AdResult.instance.OnShowMovie(movie.id);
			movie.plugin.onFinishShow += complete =>
			{
				AdResult.instance.OnFinishMovie(movie.id, complete);
				if (onFinish != null)
					onFinish(complete);
			};
			movie.plugin.Show();
		}

		//============================================================================================
		// インタースティシャル
		//

		// 準備できていないものを準備し、全て終わったら準備できたものがあるかを返す
		public void ReadyInterstitial(Action<bool> onFinish)
		{
			// Only the interstitials that are not ready are waited on.
			var waiting = interstitials.FindAll(i => !i.plugin.IsReady());
			if (waiting.Count == 0)
			{
				if (onFinish != null)
					onFinish(IsReadyInterstitial());
				return;
			}
			// count falls by one as each adapter reports. With two waiting, onFinish runs after
			// the second report and passes whether any interstitial is now ready.
			int count = waiting.Count;
			foreach (var entry in waiting)
			{
				// The handler is added before Ready because an adapter can report at once, inside
				// Ready.
				entry.plugin.onFinishReady += () =>
				{
					if (--count == 0 && onFinish != null)
						onFinish(IsReadyInterstitial());
				};
				entry.plugin.Ready();
			}
		}

		public bool IsReadyInterstitial()
		{
			return interstitials.Exists(i => i.plugin.IsReady());
		}

		public void ShowInterstitial(Action onFinish)
		{
			// With no ready interstitial, onFinish still runs so the caller can go on.
			var entry = interstitials.Find(i => i.plugin.IsReady());
			if (entry == null)
			{
				if (onFinish != null)
					onFinish();
				return;
			}
			// The adapter fires onFinishShow once and then drops it, so adding a handler for each
			// show does not pile them up.
			entry.plugin.onFinishShow += result =>
			{
				AdResult.instance.OnFinishShowInterstitial(entry.id, result);
				if (onFinish != null)
					onFinish();
			};
			entry.plugin.Show();
		}
	}
}
