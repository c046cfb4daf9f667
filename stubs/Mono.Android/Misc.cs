// Stand-in for Android.Util.Log, Android.Runtime.ResourceIdManager and the Google Mobile Ads
// interstitial (an ad service stand-in: a load succeeds on the main thread, Show reports
// "interstitial shown" on the device's output and then closes the ad).
using System;
using Android.Content;
using Android.OS;

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"[log] E {tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The ids of the app's resource class are final here; there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdLoaded() { }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        readonly Handler _main = new Handler(Looper.MainLooper);

        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request) => _main.Post(() =>
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        });

        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            Console.WriteLine($"[ad] interstitial shown ({AdUnitId})");
            _main.Post(() => AdListener?.OnAdClosed());
        }
    }
}
