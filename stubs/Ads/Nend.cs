// Stand-in for the nend SDK's Unity plugin (NendUnityPlugin): banners show nothing, videos and the
// full board load at once and a shown video plays to the end.
using System;
using UnityEngine;

namespace NendUnityPlugin.AD
{
    /// <summary>A banner with nothing to draw: each call is only logged.</summary>
    public class NendAdBanner : MonoBehaviour
    {
        public void Show() { Debug.Log("[Nend] banner " + gameObject.name + " Show"); }

        public void Hide() { Debug.Log("[Nend] banner " + gameObject.name + " Hide"); }

        /// <summary>
        /// Pause and Resume do nothing here, while the nend plugin's banner stops its ad rotation
        /// on Pause until Resume.
        /// </summary>
        public void Pause() { }

        public void Resume() { }
    }
}

namespace NendUnityPlugin.AD.Video
{
    public class NendAdRewardedItem
    {
        public string currencyName { get; internal set; }
        public int currencyAmount { get; internal set; }
    }

    /// <summary>
    /// Load reports AdLoaded on the next frame; Show plays the whole video on the next frame
    /// (AdShown, AdStarted, AdCompleted, then AdClosed), after which it has to be loaded again.
    /// </summary>
    public abstract class NendAdVideo
    {
        protected readonly string spotId;
        protected readonly string apiKey;
        bool loaded;
        bool released;

        public event Action<NendAdVideo> AdLoaded;
        public event Action<NendAdVideo, int> AdFailedToLoad;
        public event Action<NendAdVideo> AdFailedToPlay;
        public event Action<NendAdVideo> AdShown;
        public event Action<NendAdVideo> AdStarted;
        public event Action<NendAdVideo> AdStopped;
        public event Action<NendAdVideo> AdCompleted;
        public event Action<NendAdVideo> AdClicked;
        public event Action<NendAdVideo> InformationClicked;
        public event Action<NendAdVideo> AdClosed;

        protected NendAdVideo(string spotId, string apiKey)
        {
            this.spotId = spotId;
            this.apiKey = apiKey;
        }

        public bool IsLoaded() { return loaded && !released; }

        public void Load()
        {
            Debug.Log("[Nend] video " + spotId + " Load");
            EngineLoop.RunOnMainThread(() =>
            {
                if (released) return;
                loaded = true;
                AdLoaded?.Invoke(this);
            });
        }

        public void Show()
        {
            Debug.Log("[Nend] video " + spotId + " Show");
            EngineLoop.RunOnMainThread(() =>
            {
                if (released) return;
                if (!loaded)
                {
                    AdFailedToPlay?.Invoke(this);
                    return;
                }
                loaded = false;
                AdShown?.Invoke(this);
                AdStarted?.Invoke(this);
                AdCompleted?.Invoke(this);
                OnCompleted();
                AdClosed?.Invoke(this);
            });
        }

        protected virtual void OnCompleted() { }

        public void Release()
        {
            released = true;
            loaded = false;
        }
    }

    public class NendAdRewardedVideo : NendAdVideo
    {
        public event Action<NendAdVideo, NendAdRewardedItem> Rewarded;

        NendAdRewardedVideo(string spotId, string apiKey) : base(spotId, apiKey) { }

        public static NendAdRewardedVideo NewVideoAd(string spotId, string apiKey)
        {
            return new NendAdRewardedVideo(spotId, apiKey);
        }

        protected override void OnCompleted()
        {
            // The reward here is always one unit named "reward", while the nend plugin reports the
            // currency name and amount set for the ad spot.
            Rewarded?.Invoke(this, new NendAdRewardedItem { currencyName = "reward", currencyAmount = 1 });
        }
    }

    public class NendAdInterstitialVideo : NendAdVideo
    {
        NendAdInterstitialVideo(string spotId, string apiKey) : base(spotId, apiKey) { }

        public static NendAdInterstitialVideo NewVideoAd(string spotId, string apiKey)
        {
            return new NendAdInterstitialVideo(spotId, apiKey);
        }

        /// <summary>The video always loads here, so the fallback is only noted.</summary>
        public void AddFallbackFullboard(string spotId, string apiKey)
        {
            Debug.Log("[Nend] video " + this.spotId + " fallback full board " + spotId);
        }
    }
}

namespace NendUnityPlugin.AD.FullBoard
{
    /// <summary>Load reports AdLoaded on the next frame; Show shows and dismisses the board on the next frame.</summary>
    public class NendAdFullBoard
    {
        readonly string spotId;
        bool loaded;

        public event Action<NendAdFullBoard> AdLoaded;
        public event Action<NendAdFullBoard> AdClicked;
        public event Action<NendAdFullBoard> AdDismissed;

        NendAdFullBoard(string spotId) { this.spotId = spotId; }

        public static NendAdFullBoard NewFullBoardAd(string spotId, string apiKey)
        {
            // The apiKey is ignored here, unlike the nend plugin, which needs it together with the
            // spot ID to load a full board.
            return new NendAdFullBoard(spotId);
        }

        public bool IsLoaded() { return loaded; }

        public void Load()
        {
            Debug.Log("[Nend] full board " + spotId + " Load");
            EngineLoop.RunOnMainThread(() =>
            {
                loaded = true;
                AdLoaded?.Invoke(this);
            });
        }

        public void Show()
        {
            Debug.Log("[Nend] full board " + spotId + " Show");
            EngineLoop.RunOnMainThread(() =>
            {
                loaded = false;
                AdDismissed?.Invoke(this);
            });
        }
    }
}
