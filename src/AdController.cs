/*
 * Keeps one ad object across scene loads that shows a top banner and plays rewarded videos which
 * add m_rewardMoney to Shop.money. Only the first instance subscribes to the shared video ad's
 * load and reward events, and any later instance destroys itself. LoadRewardedVideo must run
 * before ShowRewardedVideo does anything. videoWasLoaded is set by the load event and cleared when
 * a video is shown.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// Shows the top banner and the rewarded video. One instance is kept across scene loads; the
/// reward adds m_rewardMoney to the player's money.
/// </summary>
public class AdController : MonoBehaviour
{
    public static AdController singleton;

    public string m_bannerUnitId;
    public string m_videoUnitId;
    public int m_rewardMoney = 500;
    [HideInInspector]
    public bool videoWasLoaded;

    BannerView _banner;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (singleton == null)
        {
            singleton = this;
            RewardBasedVideoAd.Instance.OnAdLoaded += OnVideoLoaded;
            RewardBasedVideoAd.Instance.OnAdRewarded += OnVideoRewarded;
        }
        else
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        // A duplicate destroyed in Awake never subscribed, so it must not remove the first
        // instance's handlers.
        if (singleton != this) return;
        RewardBasedVideoAd.Instance.OnAdLoaded -= OnVideoLoaded;
        RewardBasedVideoAd.Instance.OnAdRewarded -= OnVideoRewarded;
    }

    public void ShowTopBanner()
    {
        // The banner is made and requested only once; later calls just show it again.
        if (_banner == null)
        {
            _banner = new BannerView(m_bannerUnitId, AdSize.Banner, AdPosition.Top);
            _banner.LoadAd(new AdRequest.Builder().Build());
        }
        _banner.Show();
    }

    public void LoadRewardedVideo()
    {
        RewardBasedVideoAd.Instance.LoadAd(new AdRequest.Builder().Build(), m_videoUnitId);
    }

    public void ShowRewardedVideo()
    {
        if (RewardBasedVideoAd.Instance.IsLoaded())
        {
            videoWasLoaded = false;
            RewardBasedVideoAd.Instance.Show();
        }
    }

    void OnVideoLoaded(object sender, EventArgs args)
    {
        videoWasLoaded = true;
    }

    void OnVideoRewarded(object sender, Reward reward)
    {
        Shop.money += m_rewardMoney;
    }
}
