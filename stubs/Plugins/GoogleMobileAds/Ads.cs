// Stand-in for the mobile ads SDK (ads are not rebuilt here): banner and rewarded video with the events the
// game listens to. Nothing is fetched; loading succeeds at once and every call is logged.
using System;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public int Width { get; private set; }
        public int Height { get; private set; }
        public AdSize(int width, int height) { Width = width; Height = height; }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class BannerView
    {
        readonly IBannerClient client = new DummyBannerClient();

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { client.CreateBannerView(adUnitId, adSize, position); }
        public void LoadAd(AdRequest request) { client.LoadAd(request); }
        public void Show() { client.ShowBannerView(); }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            Debug.Log("Rewarded video loaded (" + adUnitId + ")");
            loaded = true;
            // OnAdLoaded fires synchronously inside LoadAd in this stub, whereas the real SDK
            // loads over the network and raises it later.
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Debug.Log("Rewarded video shown");
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            // Opening, a fixed reward of 1 and closing all fire at once inside Show, whereas the
            // real SDK grants the reward only after the user has watched the video.
            if (OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "coins", Amount = 1 });
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}

namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>A banner backend that shows nothing: loading succeeds at once, the rest is logged.</summary>
    internal class DummyBannerClient : IBannerClient
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position) { Debug.Log("Banner created at " + position); }
        public void LoadAd(AdRequest request) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
        public void ShowBannerView() { Debug.Log("Banner shown"); }
        public void HideBannerView() { Debug.Log("Banner hidden"); }
        public void DestroyBannerView() { Debug.Log("Banner destroyed"); }
    }
}
