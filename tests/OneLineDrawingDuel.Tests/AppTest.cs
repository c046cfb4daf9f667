using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AndroidDevice;
using OneLineDrawingDuel.GUI;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Starts the app the way the phone does, with a data folder of its own, and quits it after the
    /// test. The app is one per process, so these tests run one after the other.
    /// </summary>
    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "onelineduel-test-" + Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Phone = Phone.Start(DataFolder);
        }

        protected Phone Phone { get; private set; }

        protected PageMain Page => OnMain(() => (PageMain)Application.Current.MainPage);

        protected PageMainViewModel ViewModel => OnMain(() => (PageMainViewModel)Page.BindingContext);

        protected static T OnMain<T>(Func<T> function) => Phone.OnMain(function);

        protected static void OnMain(Action action) => Phone.OnMain(action);

        protected void Restart()
        {
            Phone.Quit();
            Phone = Phone.Start(DataFolder);
        }

        protected static void WaitFor(Func<bool> condition, int timeoutMillis = 8000)
        {
            var clock = Stopwatch.StartNew();
            while (!OnMain(condition))
            {
                if (clock.ElapsedMilliseconds > timeoutMillis)
                    throw new TimeoutException("The app did not get there in time.");
                System.Threading.Thread.Sleep(50);
            }
        }

        protected static T TopPopup<T>() where T : class => OnMain(() => PopupNavigation.Instance.PopupStack.LastOrDefault() as T);

        public virtual void Dispose()
        {
            Phone.Quit();
            Directory.Delete(DataFolder, true);
        }
    }
}
