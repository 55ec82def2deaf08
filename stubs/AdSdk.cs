// Stand-in for the ad SDK behind ADSDKManager: an express reward ad that loads, shows (prints
// that it plays) and reports its close a moment of game time later, never within the show call.
using System;
using UnityEngine;

namespace AdSdk
{
    public class ExpressRewardAd
    {
        public const float PlaySeconds = 1;
        bool loaded, disposed;

        public void Load() => loaded = true;

        public void Show(Action onClose)
        {
            if (!loaded || disposed) throw new InvalidOperationException("express reward ad is not loaded");
            Debug.Log("[ad] express reward ad playing");
            Engine.After(PlaySeconds, () =>
            {
                if (!disposed) onClose();
            });
        }

        public void Dispose() => disposed = true;
    }
}
