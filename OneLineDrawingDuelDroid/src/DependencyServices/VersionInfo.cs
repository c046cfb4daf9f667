/*
 * Returns the app's version name and version code, read from the Android package manager for this
 * app's own package. On any exception, it logs the error and falls back to an empty string or 0.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Util;
using OneLineDrawingDuel.DependencyServices;
using Xamarin.Forms.Internals;
using Log = Android.Util.Log;

[assembly: Xamarin.Forms.Dependency(typeof(OneLineDrawingDuel.Droid.DependencyServices.VersionInfo))]
namespace OneLineDrawingDuel.Droid.DependencyServices
{
    [Preserve(AllMembers = true)]
    class VersionInfo : IVersionInfo
    {
        public string GetVersion()
        {
            string rtn = "";
            try
            {
                // Appending to "" turns a null VersionName into an empty string, so this method
                // never returns null.
                rtn = rtn + Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
            }
            catch (Exception ex)
            {
                //  バージョン情報を取得できなかったら、空の文字列が返されます。
                Log.Error("Android.DependencyServices.VersionInfo", $"Android.DependencyServices.VersionInfo: {ex}");
            }

            return rtn;
        }

        public int GetBuildNumber()
        {
            int rtn = 0;
            try
            {
                // If the lookup throws, rtn stays 0, which also serves as the "unknown" build
                // number.
                rtn = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionCode;
            }
            catch (Exception ex)
            {
                Log.Error("Android.DependencyServices.VersionInfo", $"Android.DependencyServices.VersionInfo: {ex}");
            }

            return rtn;
        }
    }
}
