// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// Xamarin.Forms its platform services on the main looper, and the activity loads the application,
// drives its start, sleep and resume, and hands the back button to the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Screen.Show(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started)
                _application.SendResume();
            else
                _application.SendStart();
            _started = true;
            _application.MainPage?.SendAppearing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application.MainPage?.SendDisappearing();
            _application.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (_application.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly Handler Main = new Handler(Looper.MainLooper);
        readonly global::Android.Content.Context _activity;

        public AndroidPlatformServices(global::Android.Content.Context activity)
        {
            _activity = activity;
        }

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas Xamarin.Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        /// <summary>The assemblies loaded in the app, the activity's first, so DependencyService finds its classes.</summary>
        public Assembly[] GetAssemblies() =>
            new[] { _activity.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct().ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        /// <summary>
        /// Throws, where Xamarin.Forms on Android hands out the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only writes the link to the console, instead of starting an Android activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var millis = (long)interval.TotalMilliseconds;
            void Tick()
            {
                if (callback())
                    Main.PostDelayed(Tick, millis);
            }
            Main.PostDelayed(Tick, millis);
        }

        public void QuitApplication() => (_activity as global::Android.App.Activity)?.Finish();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            NativeSize.Measure(view, widthConstraint, heightConstraint);
    }

    /// <summary>Animation frames every 16 ms on the main looper while Xamarin.Forms animates.</summary>
    class LooperTicker : Ticker
    {
        static readonly Handler Main = new Handler(Looper.MainLooper);
        int _generation;

        protected override void EnableTimer()
        {
            var generation = ++_generation;
            void Frame()
            {
                if (generation != _generation)
                    return;
                SendSignals();
                Main.PostDelayed(Frame, 16);
            }
            Main.Post(Frame);
        }

        protected override void DisableTimer() => _generation++;
    }

    /// <summary>The device's screen, at density 1.</summary>
    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => Screen.Bounds.Size;
        public override Size ScaledScreenSize => Screen.Bounds.Size;
        public override double ScalingFactor => 1;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so none of the Device.Styles keys, such as the title and body
        /// styles, resolve to platform styles as they do on Android.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Current.Properties in a file in the app's data folder.</summary>
    class PropertiesDeserializer : IDeserializer
    {
        static readonly object Lock = new object();
        readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        static string FilePath => Path.Combine(global::Android.App.Application.Context.FilesDir, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (Lock)
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)_serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var temp = FilePath + ".tmp";
                using (var stream = File.Create(temp))
                    _serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                File.Move(temp, FilePath, true);
            }
            return Task.CompletedTask;
        }
    }
}
