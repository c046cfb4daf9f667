/*
 * Exercises the main menu with no server: the profile editor and viewer, the settings switches,
 * the More page, and the app's response to sleep, resume and a destroyed activity. Hold sends raw
 * touch events to a Skia canvas to make long presses. PickImage chooses avatar and flag images.
 * Results are checked in the DataBag, the saved application properties, the Audio state and the
 * text the app writes to Output.
 */
using System.Linq;
using System.Text.RegularExpressions;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using Rg.Plugins.Popup.Services;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class MenuTests : AppTest
    {
        /// <summary>
        /// Looked up by name on every access rather than stored.
        /// </summary>
        SKCanvasView ProfileCanvas => Page.FindByName<SKCanvasView>("_SKCanvasViewMenuProfile");

        /// <summary>
        /// Opens the image list from the given canvas, taps the grid whose bound
        /// DialogImageListItem has the given Id, then waits for the list to close.
        /// </summary>
        void PickImage(VisualElement canvas, int id)
        {
            Phone.Wait(1100);
            Tap(canvas);
            var list = Popup<DialogImageList>();
            Phone.Wait(300);
            Tap(Find<Grid>(list, grid => ((DialogImageListItem)grid.BindingContext).Id == id));
            WaitFor(() => !Shown<DialogImageList>());
        }

        /// <summary>A finger pressed on the canvas and held there before it is lifted.</summary>
        void Hold(SKCanvasView canvas, double x, double y)
        {
            // Waits until the canvas has drawn once and no popup is open, so the touch reaches the
            // canvas and not a dialog.
            WaitFor(() => canvas.Snapshot != null && PopupNavigation.Instance.PopupStack.Count == 0);
            // x and y are fractions of the canvas size, so x 0.91 on a canvas 400 wide gives 364.
            var location = OnMain(() => new SkiaSharp.SKPoint((float)(canvas.Width * x), (float)(canvas.Height * y)));
            OnMain(() => canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, location)));
            // The finger stays down a little over a second between Pressed and Released.
            Phone.Wait(1100);
            OnMain(() => canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Released, location)));
            Phone.Wait(100);
        }

        [Fact]
        public void TheProfileEditorSavesABlankNameAsTheDefaultWithTheChosenAvatarAndFlag()
        {
            // A name is set first so the test can see that blank input replaces it.
            OnMain(() => DataBag.Instance.User.Data.Name = "Ada");
            Hold(ProfileCanvas, 0.91, 0.2);
            var editor = Popup<DialogProfileEdit>();
            // Exactly one popup is stacked, which means the hold opened only the editor.
            Assert.Single(OnMain(() => PopupNavigation.Instance.PopupStack));
            Tap(Find<Entry>(editor));
            // Three spaces are typed, and the saved name must come back as UserData.DEFAULT_NAME.
            Phone.Type("   ");
            PickImage(editor.FindByName<VisualElement>("_SKCanvasViewIcon"), 3);
            PickImage(editor.FindByName<VisualElement>("_SKCanvasViewFlag"), 5);
            // The current snapshot is kept so the test can wait for the profile canvas to redraw
            // after saving.
            var menu = OnMain(() => ProfileCanvas.Snapshot);
            Phone.Wait(1100);
            Tap(editor.FindByName<VisualElement>("_SKCanvasViewOkButton"));

            WaitFor(() => !Shown<DialogProfileEdit>() && ProfileCanvas.Snapshot != menu);
            // The user is read back from the properties saved under KEY_USER, not from memory.
            var saved = User.FromJSON(OnMain(() => (string)Application.Current.Properties[Const.PROPERTY_KEYS.KEY_USER.ToString()])).Data;
            Assert.Equal((UserData.DEFAULT_NAME, 3, 5), (saved.Name, saved.Icon, saved.Flag));
            Assert.Equal(GAMESTATE.MAIN_MENU, State);
        }

        [Fact]
        public void TheProfileViewShowsTheOwnStatistics()
        {
            OnMain(() =>
            {
                var user = DataBag.Instance.User.Data;
                (user.Name, user.Score, user.Position, user.TotalPlay, user.Win, user.Lose) = ("Ada", 42, 3, 4, 3, 1);
            });
            WaitFor(() => ProfileCanvas.Snapshot != null);
            // A tap low in the middle of the profile canvas opens the view; the hold near its
            // right edge opens the editor.
            Tap(ProfileCanvas, 0.5, 0.9);

            var view = Popup<DialogProfileView>();
            Text(view, "Ada");
            Text(view, $"{AppResource.IDS_TOTAL_PLAYED}: 4");
            Text(view, $"{AppResource.IDS_SCORE}: 42");
            Text(view, $"{AppResource.IDS_POSITION}: 3");
        }

        [Fact]
        public void TheSwitchesChangeTheSettingsWhichAreSavedWhenTheDialogCloses()
        {
            Hold(Page.FindByName<SKCanvasView>("_SKCanvasViewMenu"), 0.75, 0.85);
            var settings = Popup<DialogSettings>();
            // Opening settings logs exactly one audio player play.
            Assert.Single(Regex.Matches(Output, @"\[audio\] player 1 play"));
            var switches = OnMain(() => Screen.Descendants(settings).OfType<Switch>().ToList());

            // The first switch toggles music: after two taps it is playing, and a third tap stops
            // it.
            Tap(switches[0]);
            Tap(switches[0]);
            Assert.True(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));
            Tap(switches[0]);
            Assert.False(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));
            Tap(switches[1]);
            Tap(switches[2]);
            // Output is measured before the fourth switch so only the text after it is searched
            // for play; no [vibrate] 100 line may appear anywhere.
            var sounds = Output.Length;
            Tap(switches[3]);
            Assert.DoesNotContain("play", Output.Substring(sounds));
            Assert.DoesNotContain("[vibrate] 100", Output);
            Text(settings, AppResource.IDS_NO_INVITATION_DURING_PRACTICE_INFO_ON);

            Tap(Text(settings, "✕"));
            WaitFor(() => !Shown<DialogSettings>());
            // Restart reloads the app, so the tuple checks the settings saved when the dialog
            // closed, and music must still be off.
            Restart();

            var data = OnMain(() => DataBag.Instance.Settings.Data);
            Assert.Equal((false, false, false, true), (data.Music, data.Sound, data.Vibration, data.MuteInvitationsDuringPractice));
            Assert.False(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));
        }

        [Fact]
        public void MoreOpensTheStoreMailShareAndPrivacyPage()
        {
            TapMenu(0.75, 0.85);
            Tap(Text(Popup<DialogSettings>(), AppResource.IDS_MORE + "..."));
            var more = Popup<DialogSettingsMore>();
            // Each canvas on the More page is tapped in turn, with a pause between taps; each tap
            // writes one of the Output lines the asserts look for.
            foreach (var canvas in OnMain(() => Screen.Descendants(more).OfType<SKCanvasView>().ToList()))
            {
                Phone.Wait(800);
                Tap(canvas);
            }

            Assert.Contains("[store] review page of YOUR_ANDROID_PACKAGE_NAME", Output);
            Assert.Contains($"[mail] to {Const.EMAIL_SUPPORT}: {AppResource.IDS_EMAIL_SUBJECT}", Output);
            Assert.Contains($"[share] {AppResource.IDS_APPNAME}: {AppResource.IDS_SHARE_INVITE}", Output);
            Assert.Contains($"[browser] {Const.URL.PRIVACY_SITE}", Output);
        }

        [Fact]
        public void SleepStopsTheAudioAndResumePlaysTheMusicAgain()
        {
            // Sleep sends the page to the background and Resume brings it back with music playing;
            // the second round checks that music really stops while asleep.
            Phone.Sleep();
            Assert.True(OnMain(() => Page.IsInBackground));
            Phone.Resume();
            Assert.False(OnMain(() => Page.IsInBackground));
            Assert.True(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));

            Phone.Sleep();
            Assert.False(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));
            Phone.Resume();
            Assert.True(OnMain(() => Audio.Instance.IsPlayingMusic(Audio.MUSICS.MUSIC1)));
        }

        [Fact]
        public void DestroyingTheActivityShutsTheAppDown()
        {
            // The page is kept before the activity is destroyed because ShutDown is checked on
            // that same instance.
            var page = Page;
            Phone.Activity.Destroy();
            Assert.True(OnMain(() => page.ShutDown));
        }
    }
}
