/*
 * UI tests that drive the running app while scripted opponent clients, made by Connect, talk to
 * the same server. Each test gets a fresh instance, so the constructor connects Carol before every
 * test. The highscore test first has Carol win a game so she has a score to show. The switch-user
 * tests reach their dialog through the settings popup and then type a code into it.
 */
using System.Linq;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class ProfileTests : OnlineTest
    {
        /// <summary>
        /// Connected once per test by the constructor; the highscore test also connects Dave, who
        /// only serves as Carol's opponent.
        /// </summary>
        readonly Opponent _carol;

        public ProfileTests()
        {
            _carol = Connect("Carol");
        }

        [Fact]
        public void TheHighscoreListsThePlayersByScoreAndOpensTheirProfile()
        {
            var dave = Connect("Dave");
            // Carol and Dave both send a game start; Dave's "gamestart" reply shows the match is
            // set up before Carol reports her win of 70.
            _carol.Send(new JSONGameStart(-1, -1));
            dave.Send(new JSONGameStart(-1, -1));
            dave.Expect("gamestart");
            _carol.Send(new JSONGameFinished(JSONGameFinished.REASON.win, 70));
            _carol.Expect("refreshuser");

            // Menu taps use fractions of the menu's size, not pixels.
            TapMenu(0.25, 0.85);
            var highscore = Popup<DialogHighscore>();
            var list = Find<CollectionView>(highscore);
            // The list is read only once it is fully shown, at opacity 1.
            WaitFor(() => list.Opacity == 1);
            // Several Grids can share one bound item, so Distinct keeps one entry per player
            // before the rows are counted.
            var rows = OnMain(() => Xamarin.Forms.Platform.Android.Screen.Descendants(list).OfType<Grid>()
                .Select(row => row.BindingContext).OfType<DialogHighscoreListItem>().Distinct().ToList());
            Assert.Equal(("Carol", "1", 70), (rows[0].Name, rows[0].Position, rows[0].Score));
            // Three rows in total, with Carol first at position 1 because her 70 leads the list.
            Assert.Equal(3, rows.Count);

            Tap(Text(highscore, "Carol"));
            var profile = Popup<DialogProfileView>();
            Text(profile, "Carol");
            Text(profile, $"{AppResource.IDS_SCORE}: 70");
        }

        [Fact]
        public void APlayerOfTheUsersListShowsTheirProfile()
        {
            Tap(Text(OpenUsers(), "Carol"));

            var profile = Popup<DialogProfileView>();
            Text(profile, "Carol");
            Text(profile, $"{AppResource.IDS_TOTAL_PLAYED}: 0");
        }
    }

    public class SwitchUserTests : OnlineTest
    {
        /// <summary>
        /// Settings is opened by a menu tap, and its switch button then opens the switch-user
        /// dialog.
        /// </summary>
        DialogSwitchUser OpenSwitchUser()
        {
            TapMenu(0.75, 0.85);
            Tap(Popup<DialogSettings>().FindByName<VisualElement>("_SKCanvasViewSwitchButton"));
            return Popup<DialogSwitchUser>();
        }

        void SwitchTo(DialogSwitchUser dialog, string code)
        {
            Tap(dialog.FindByName<VisualElement>("_entryNewGUID"));
            Phone.Type(code);
            Phone.Wait(800);
            Tap(dialog.FindByName<VisualElement>("_SKCanvasViewSwitchButton"));
        }

        [Fact]
        public void AnotherPlayersCodeTakesOverTheirUserAndProgress()
        {
            var bob = Connect("Bob");
            var progress = new LevelPackProgress();
            progress.Add(1, 0, 555);
            // Bob backs up practice progress of 555 for level (1, 0); the takeover is later
            // checked against this value.
            bob.Send(new JSONBackupLocalGame(progress));

            var dialog = OpenSwitchUser();
            Text(dialog, Me.Guid);
            Tap(dialog.FindByName<VisualElement>("_SKCanvasViewShareButton"), 0.1);
            // The share action is observed through the "[share]" line it writes to Output, built
            // from the same resource strings.
            Assert.Contains($"[share] {AppResource.IDS_YOUR_GUID}: {string.Format(AppResource.IDS_SHARE_CODE_BODY, Me.Guid)}", Output);

            SwitchTo(dialog, bob.User.Guid);
            var question = Popup<DialogQuestion>();
            Text(question, string.Format(AppResource.IDS_SWITCH_USER_CONFIRMATION, "Bob"));
            // Of the question's canvases, the one lying past x = 100 is tapped to confirm.
            Tap(Find<SKCanvasView>(question, canvas => canvas.X > 100));

            // Both the user id and the restored practice time must have changed to Bob's before
            // the test goes on.
            WaitFor(() => Me.Id == bob.User.Id && DataBag.Instance.PracticeProgress.Get(1, 0) == 555);
            Assert.Equal(bob.User.Guid, Me.Guid);
            // Completion means a login message naming Bob's id and guid appears in the server log
            // and the user is logged in again, with a longer 15000 limit.
            WaitFor(() => Output.Contains($"[server] ?: login {{\"Id\":{bob.User.Id},\"Guid\":\"{bob.User.Guid}\"") && DataBag.Instance.User.LoggedIn, 15000);
        }

        [Fact]
        public void AnUnknownCodeIsInvalid()
        {
            SwitchTo(OpenSwitchUser(), "nosuchcode");

            Text(Popup<DialogInfo>(), AppResource.IDS_SWITCH_USER_GUID_INVALID);
            // An invalid code shows only the info dialog and never reaches the confirmation
            // question.
            Assert.False(Shown<DialogQuestion>());
        }
    }
}
