/*
 * Start-up tests of the Android app. They check the launcher activity and the App type, the main
 * menu state and its painted canvases. They also check the platform services that
 * DependencyService resolves and the level packs loaded from resources. The last test saves user,
 * settings and progress, restarts, and reads them back. Code that touches the app runs inside
 * OnMain.
 */
using System.Linq;
using OneLineDrawingDuel.DependencyServices;
using OneLineDrawingDuel.Droid;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.Model;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void TheLauncherActivityStartsTheAppOnThePaintedMainMenu()
        {
            Assert.IsType<MainActivity>(Phone.Activity);
            Assert.IsType<App>(OnMain(() => Application.Current));
            Assert.Equal(GAMESTATE.MAIN_MENU, ViewModel.GameState);
            // A Snapshot on both menu canvases is taken as proof that they have been painted.
            WaitFor(() => Page.FindByName<SKCanvasView>("_SKCanvasViewMenu").Snapshot != null
                && Page.FindByName<SKCanvasView>("_SKCanvasViewMenuProfile").Snapshot != null);
        }

        [Fact]
        public void DependencyServiceHandsTheAppTheAndroidAdAndVersionInfo()
        {
            var (ad, version) = OnMain(() => (DependencyService.Get<IAdInterstitial>(), DependencyService.Get<IVersionInfo>()));

            // The ad service must come from the Android project's assembly, the one that holds
            // MainActivity.
            Assert.Equal(typeof(MainActivity).Assembly, ad.GetType().Assembly);
            Assert.Equal(1, version.GetBuildNumber());
            Assert.Equal("1.0", version.GetVersion());
        }

        [Fact]
        public void TheLevelPacksLoadFromTheEmbeddedResources()
        {
            var packs = OnMain(() => DataBag.Instance.LevelPacks);

            Assert.Equal(new[] { 0, 1, 2 }, packs.Select(pack => pack.Index));
            // There are three packs, indexed 0 to 2, with three levels each.
            Assert.All(packs, pack => Assert.Equal(3, pack.levels.Count));
        }

        [Fact]
        public void ASecondStartKeepsTheSavedUserProgressAndSettings()
        {
            OnMain(() =>
            {
                ((IDialogProfileEditCallback)Page).OnOk("Ada", 7, 9);
                new DialogSettingsViewModel(Page).Sound = false;
                ((IDialogSettingsCallback)Page).OnClose();
                DataBag.Instance.PracticeProgress.Add(1, 2, 4321);
                // The zipped practice progress is stored by hand under its property key and then
                // saved, so that it can survive the restart.
                Application.Current.Properties[Const.PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString()] = DataBag.Instance.PracticeProgress.Zip();
                Application.Current.SavePropertiesAsync();
            });

            Restart();

            OnMain(() =>
            {
                // After Restart every value set before it must be read back unchanged.
                Assert.Equal("Ada", DataBag.Instance.User.Data.Name);
                Assert.Equal(7, DataBag.Instance.User.Data.Icon);
                Assert.Equal(9, DataBag.Instance.User.Data.Flag);
                Assert.False(DataBag.Instance.Settings.Data.Sound);
                Assert.Equal(4321, DataBag.Instance.PracticeProgress.Get(1, 2));
            });
        }
    }
}
