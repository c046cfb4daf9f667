// Stand-in for Android.App, Android.Content and Android.Content.PM of Mono.Android: the application
// context (its package manager reads package, versionCode and versionName from the app's
// AndroidManifest.xml), the activity lifecycle, and the system's side of it: starting the launcher
// activity, sending it to the background and back, the back button and destroying it.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context ApplicationContext => Android.App.Application.Context;
        public PackageManager PackageManager => Android.App.Application.InstalledPackage;
        public string PackageName => PackageManager.Package.PackageName;

        /// <summary>The app's private data folder.</summary>
        public string FilesDir => Android.App.Application.DataFolder;
    }
}

namespace Android.Content.PM
{
    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        internal PackageInfo Package { get; set; }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Package.PackageName)
                throw new Java.Lang.Exception();
            return Package;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();

        internal static PackageManager InstalledPackage { get; private set; }
        internal static string DataFolder { get; private set; }

        /// <summary>Installs the app: its manifest, embedded in its assembly, and its data folder.</summary>
        internal static void Install(Assembly app, string filesDir)
        {
            using (var stream = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                var manifest = XDocument.Load(stream).Root;
                XNamespace android = "http://schemas.android.com/apk/res/android";
                InstalledPackage = new PackageManager
                {
                    Package = new PackageInfo
                    {
                        PackageName = (string)manifest.Attribute("package"),
                        VersionCode = (int)manifest.Attribute(android + "versionCode"),
                        VersionName = (string)manifest.Attribute(android + "versionName")
                    }
                };
            }
            DataFolder = filesDir;
        }
    }

    public class Activity : Context
    {
        static readonly Handler Main = new Handler(Looper.MainLooper);

        bool _resumed;

        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => Main.Post(Destroy);

        /// <summary>
        /// Installs the app of the given assembly with its data folder and starts its launcher activity
        /// (create, start, resume) on the main thread.
        /// </summary>
        public static Activity Launch(Assembly app, string filesDir)
        {
            Application.Install(app, filesDir);
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity activity = null;
            Main.Invoke(() =>
            {
                activity = (Activity)Activator.CreateInstance(type);
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnResume();
                activity._resumed = true;
            });
            return activity;
        }

        /// <summary>The user leaves the app (home button): pause, stop.</summary>
        public void SendToBackground() => Main.Invoke(() =>
        {
            if (!_resumed || IsDestroyed)
                return;
            _resumed = false;
            OnPause();
            OnStop();
        });

        /// <summary>The user comes back to the app: restart, start, resume.</summary>
        public void BringToForeground() => Main.Invoke(() =>
        {
            if (_resumed || IsDestroyed)
                return;
            OnRestart();
            OnStart();
            OnResume();
            _resumed = true;
        });

        public void PressBack() => Main.Invoke(() =>
        {
            if (!IsDestroyed)
                OnBackPressed();
        });

        /// <summary>The activity is destroyed (pausing and stopping it first when it runs).</summary>
        public void Destroy() => Main.Invoke(() =>
        {
            if (IsDestroyed)
                return;
            if (_resumed)
            {
                _resumed = false;
                OnPause();
                OnStop();
            }
            OnDestroy();
            IsDestroyed = true;
        });
    }
}
