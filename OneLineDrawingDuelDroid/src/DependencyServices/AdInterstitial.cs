/*
 * Supplies the shared Xamarin.Forms code with full-screen interstitial ads on Android, through the
 * IAdInterstitial dependency service. The constructor creates one ad, attaches a listener that
 * points back to this instance, and starts the first load. Show displays the ad only when it has
 * finished loading, and otherwise starts a new load. The listener keeps an ad ready: it reloads
 * after the user closes an ad and retries ten seconds after a failed load. Java exceptions are
 * caught and ignored, so ad problems never stop the game.
 */
using Android.App;
using Android.Gms.Ads;
using Android.OS;
using OneLineDrawingDuel.DependencyServices;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(OneLineDrawingDuel.Droid.DependencyServices.AdInterstitial))]
namespace OneLineDrawingDuel.Droid.DependencyServices
{
    [Preserve(AllMembers = true)]
    class AdInterstitial : IAdInterstitial
    {
        /// <summary>
        /// Created once in the constructor and reused for every load and show, including those
        /// started by the listener.
        /// </summary>
        InterstitialAd _interstitialAd;

        public AdInterstitial()
        {
            try
            {
                _interstitialAd = new InterstitialAd(Application.Context);
                _interstitialAd.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
                // The listener gets this instance so that its callbacks can call LoadAd on the
                // same ad object.
                _interstitialAd.AdListener = new MyAdListener(this);
                LoadAd();
            }
            catch (Java.Lang.Exception) { }
        }

        internal void LoadAd()
        {
            try
            {
                AdRequest.Builder adRequestBuilder = new AdRequest.Builder();
                _interstitialAd.LoadAd(adRequestBuilder.Build());
            }
            catch (Java.Lang.Exception) { }
        }

        public bool Show()
        {
            bool ret = false;
            try
            {
                // When no ad is ready, Show returns false and starts a load, so a later call can
                // succeed.
                if (_interstitialAd.IsLoaded)
                {
                    _interstitialAd.Show();
                    ret = true;
                }
                else
                {
                    LoadAd();
                }
            }
            catch (Java.Lang.Exception) { }

            return ret;
        }

        class MyAdListener : AdListener
        {
            AdInterstitial _owner;

            internal MyAdListener(AdInterstitial owner) : base()
            {
                _owner = owner;
            }

            public override void OnAdClosed()
            {
                try
                {
                    base.OnAdClosed();
                    _owner?.LoadAd();
                }
                catch (Java.Lang.Exception) { }
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                try
                {
                    base.OnAdFailedToLoad(errorCode);
                    Handler handler = new Handler();
                    // Waits 10000 ms (ten seconds) before the next load. Each failure schedules
                    // another retry, so retries keep going until a load succeeds.
                    handler.PostDelayed(new Java.Lang.Runnable(() =>
                    {
                        _owner?.LoadAd();
                    }), 10000);
                }
                catch (Java.Lang.Exception) { }
            }

            public override void OnAdLoaded()
            {
                try
                {
                    base.OnAdLoaded();
                }
                catch (Java.Lang.Exception) { }
            }
        }
    }
}
