/*
 * Android launcher activity that sets up the popup library and Xamarin.Forms, loads App, and tells
 * App when the activity is destroyed.
 */
using Android.App;
using Android.OS;

namespace OneLineDrawingDuel.Droid
{
    [Activity(Label = "One Line Duel", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        public override void OnBackPressed()
        {
            // Open popups get the back press first, and base.OnBackPressed runs only if none of
            // them takes it.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        protected override void OnDestroy()
        {
            (Xamarin.Forms.Application.Current as App)?.AndroidOnDestroy();
            base.OnDestroy();
        }
    }
}
