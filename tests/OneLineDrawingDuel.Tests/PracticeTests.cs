/*
 * Checks single-player practice: solving a level and saving its best time, the rules for drawing
 * the line, the quit question, unlocking level packs, and the spacing of ads. Complete writes
 * progress straight into the DataBag so tests can start with packs already finished. Win draws the
 * level's solution and waits for GAME_PRACTICE_FINISHED, and TapBoard then leaves the finished
 * level.
 */
using System;
using System.Linq;
using System.Reflection;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.GUI.Game;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class PracticeTests : AppTest
    {
        void Win()
        {
            Draw(Solution());
            WaitFor(() => State == GAMESTATE.GAME_PRACTICE_FINISHED);
        }

        void TapBoard() => Tap(Page.FindByName<VisualElement>("_SKCanvasViewDrawing"));

        /// <summary>
        /// Marks the given levels of a pack as done with a time of 9000, changing only the
        /// in-memory progress.
        /// </summary>
        void Complete(int pack, params int[] levels) => OnMain(() =>
        {
            foreach (var level in levels)
                DataBag.Instance.PracticeProgress.Add(pack, level, 9000);
        });

        /// <summary>
        /// Reads the item from the view model of the DialogLevelPacks popup that is open at that
        /// moment.
        /// </summary>
        DialogLevelPacksListItem PackItem(int pack) =>
            OnMain(() => Popup<DialogLevelPacks>().BindingContext as DialogLevelPacksViewModel).LevelPacks[pack];

        [Fact]
        public void SolvingALevelSavesItsBestTimeAndATapReturnsToTheLevels()
        {
            OpenLevel(0, 0);
            Win();

            Assert.Equal(AppResource.IDS_YOU_WIN, Game.GameOverMessage);
            Assert.True(OnMain(() => Page.FindByName<Label>("_labelStars").IsVisible));
            var time = OnMain(() => DataBag.Instance.PracticeProgress.Get(0, 0));
            // The best time stored in memory equals the game's win time, and the same value is in
            // the zipped progress saved under KEY_LOCAL_GAME_PROGRESS.
            Assert.Equal(Game.WinTime, time);
            var saved = OnMain(() => (string)Application.Current.Properties[Const.PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString()]);
            Assert.Equal(time, LevelPackProgress.Unzip(saved).Get(0, 0));

            Phone.Wait(1100);
            TapBoard();

            var levels = Popup<DialogLevels>();
            // The levels list shows the time divided by 1000 with two decimals, so a time of 12345
            // gives 12.345, written as "12.35" by the ######.00 pattern.
            Find<Label>(levels, label => label.Text.EndsWith((time / 1000.0).ToString("######.00")));
            Assert.Equal(GAMESTATE.MAIN_MENU, State);
        }

        [Fact]
        public void TheLineGoesOnlyAlongUnusedEdgesToNeighboursAndUndoAndResetTakeItBack()
        {
            OpenLevel(0, 1);
            // Draw takes two point indices. After 0→1, the app accepts neither 1→3 nor 1→0 back
            // along the used edge, so only points 0 and 1 are solved; 1→2 then adds a second edge.
            Draw(0, 1);
            Draw(1, 3);
            Draw(1, 0);
            var solved = OnMain(() => ViewModel.Drawing.PointsSolved.Select(p => ViewModel.Drawing.Points.List.IndexOf(p)).ToArray());
            Assert.Equal(new[] { 0, 1 }, solved);

            Draw(1, 2);
            Assert.Equal(2, OnMain(() => ViewModel.Drawing.EdgesSolved.Count));

            // Undo removes the last edge, and Reset clears the whole line while the level keeps
            // playing.
            Tap(Page.FindByName<VisualElement>("_SKCanvasViewBottomUndo"));
            Assert.Equal(1, OnMain(() => ViewModel.Drawing.EdgesSolved.Count));

            Tap(Page.FindByName<VisualElement>("_SKCanvasViewBottomReset"));
            Assert.Empty(OnMain(() => ViewModel.Drawing.PointsSolved));
            Assert.True(Game.IsPlaying);
        }

        [Fact]
        public void QuittingALevelAsksFirstNoGoesOnYesLeaves()
        {
            OpenLevel(0, 0);
            Tap(Page.FindByName<VisualElement>("_SKCanvasViewTopQuit"));
            var question = Popup<DialogQuestion>();
            // The timer stands still while the quit question is open and runs again once it is
            // dismissed.
            var shownTime = ((ICanvasTimerCallback)Page).Time;
            Phone.Wait(1300);
            Assert.Equal(shownTime, ((ICanvasTimerCallback)Page).Time);

            // A tap in the middle of the question's first canvas dismisses it, and practice goes
            // on.
            Tap(Find<SkiaSharp.Views.Forms.SKCanvasView>(question), 0.5, 0.5);
            WaitFor(() => !Shown<DialogQuestion>());
            Assert.Equal(GAMESTATE.GAME_PRACTICE, State);
            Phone.Wait(1300);
            Assert.NotEqual(shownTime, ((ICanvasTimerCallback)Page).Time);

            // The back button asks the same question; the canvas right of X 100 confirms, and the
            // app returns to the level list.
            Phone.Back();
            question = Popup<DialogQuestion>();
            Phone.Wait(1100);
            Tap(Find<SkiaSharp.Views.Forms.SKCanvasView>(question, canvas => canvas.X > 100));
            Popup<DialogLevels>();
            Assert.Equal(GAMESTATE.MAIN_MENU, State);
        }

        [Fact]
        public void ThePacksAfterTheSecondOpenWhenThePacksBeforeAreComplete()
        {
            // Pack 0 gets levels 0 to 2 and pack 1 levels 0 and 1, so pack 0 shows its star, pack
            // 1 shows "2 / 3" and pack 2 stays locked.
            Complete(0, 0, 1, 2);
            Complete(1, 0, 1);
            TapMenu(0.5, 0.6);
            Assert.False(PackItem(0).Locked);
            Assert.True(PackItem(0).StarVisible);
            Assert.False(PackItem(1).Locked);
            Assert.Equal("2 / 3", PackItem(1).Progress);
            Assert.True(PackItem(2).Locked);

            OpenLevel(1, 2);
            Win();
            Phone.Wait(1100);
            TapBoard();
            // After pack 1 is finished, the first tap on the board shows the unlock message
            // formatted with 3; the next tap returns to the pack list, where pack 2 is now open.
            WaitFor(() => Game.GameOverMessage == string.Format(AppResource.IDS_LEVEL_PACK_UNLOCKED, 3));

            Phone.Wait(1100);
            TapBoard();
            Popup<DialogLevelPacks>();
            Assert.False(PackItem(2).Locked);
        }

        [Fact]
        public void CompletingTheLastPackSaysThatAllAreDone()
        {
            Complete(0, 0, 1, 2);
            Complete(1, 0, 1, 2);
            // Only level 2 of pack 2 is left unsolved, so winning it shows that all packs are
            // done.
            Complete(2, 0, 1);
            OpenLevel(2, 2);
            Win();
            Phone.Wait(1100);
            TapBoard();
            WaitFor(() => Game.GameOverMessage == AppResource.IDS_ALL_LEVEL_PACK_COMPLETED);
        }

        [Fact]
        public void AnAdIsShownAfterAWinOnlyTwoMinutesAfterTheLastOne()
        {
            OpenLevel(0, 0);
            Win();
            Phone.Wait(1100);
            TapBoard();
            StartLevel(0);
            Win();
            // Two wins in a row have logged no ad.
            Assert.DoesNotContain("[ad]", Output);

            var lastAd = typeof(GUI.PageMain).GetField("_lastTimeAdDisplayed", BindingFlags.Instance | BindingFlags.NonPublic);
            // Setting the private _lastTimeAdDisplayed two minutes back makes the next win log an
            // interstitial.
            OnMain(() => lastAd.SetValue(Page, DateTime.Now.AddMinutes(-2)));
            Phone.Wait(1100);
            TapBoard();
            StartLevel(1);
            Draw(Solution());
            WaitFor(() => Output.Contains("[ad] interstitial shown"));
            WaitFor(() => State == GAMESTATE.GAME_PRACTICE_FINISHED);
        }
    }
}
