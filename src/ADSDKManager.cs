using System;
using AdSdk;

/// <summary>
/// Shows the ad SDK's express reward ads. OnCloseAction runs when the shown ad closes.
/// </summary>
public class ADSDKManager : MonoSingleton<ADSDKManager>
{
    public Action OnCloseAction;

    private ExpressRewardAd rewardAd;

    public void LoadExpressRewardAd()
    {
        rewardAd = new ExpressRewardAd();
        rewardAd.Load();
    }

    /// <summary>
    /// Shows the loaded ad, loading one first when the last was disposed.
    /// </summary>
    public void ShowExpressRewardAd()
    {
        if (rewardAd == null)
        {
            LoadExpressRewardAd();
        }
        rewardAd.Show(() =>
        {
            if (OnCloseAction != null)
                OnCloseAction();
        });
    }

    public void DisposeAds()
    {
        if (rewardAd != null)
        {
            rewardAd.Dispose();
            rewardAd = null;
        }
    }
}
