/*
 * Drives the app through online duels against Bob, a second player the test plays over the
 * protocol through Opponent. Each test sends Bob's requests, waits for the app's state or screen
 * to follow, and uses Expect to check what the server forwards to Bob. StartRandomDuel reaches a
 * running duel from the users dialog. Question and Answer find and answer the yes/no dialogs that
 * follow the end of a duel or a request to quit.
 */
using System.Reflection;
using OneLineDrawingDuel.GUI;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.GUI.Game;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class DuelTests : OnlineTest
    {
        /// <summary>
        /// Connected in the constructor, so each test begins with one other player logged in;
        /// OnlineTest closes him when the test is disposed.
        /// </summary>
        readonly Opponent _bob;

        public DuelTests()
        {
            _bob = Connect("Bob");
        }

        /// <summary>
        /// Leaves the app in GAMESTATE.GAME with Game.IsPlaying set, after checking that the
        /// gamestart Bob received names this app's player as his opponent.
        /// </summary>
        void StartRandomDuel()
        {
            Tap(Text(OpenUsers(), AppResource.IDS_NEW_GAME));
            Popup<DialogNewGameWaiting>();
            _bob.Send(new JSONGameStart(-1, -1));
            Assert.Equal(Me.Name, (string)_bob.Expect("gamestart")["Param"]["Opponent"]["Name"]);
            WaitFor(() => State == GAMESTATE.GAME && Game.IsPlaying);
        }

        /// <summary>
        /// Waits for a DialogQuestion and requires it to show the given text, so a wrong question
        /// fails here rather than at the answer.
        /// </summary>
        DialogQuestion Question(string text)
        {
            var question = Popup<DialogQuestion>();
            Text(question, text);
            return question;
        }

        /// <summary>
        /// Picks the answer by position: yes taps the question's canvas whose X is beyond 100, and
        /// no taps the one at 100 or less.
        /// </summary>
        void Answer(DialogQuestion question, bool yes) => Tap(Find<SKCanvasView>(question, canvas => yes == canvas.X > 100));

        [Fact]
        public void ARandomDuelIsPlayedAgainstTheOpponentWonAndPlayedAgain()
        {
            var users = OpenUsers();
            Text(users, "Bob");
            Tap(Text(users, AppResource.IDS_NEW_GAME));
            var waiting = Popup<DialogNewGameWaiting>();
            Assert.Equal(GAMESTATE.GAME_WAITING_NEW_GAME, State);
            // Tapping the waiting dialog's canvas withdraws the search, which closes the dialog
            // and puts the app back on the users list.
            Tap(Find<SKCanvasView>(waiting));
            WaitFor(() => !Shown<DialogNewGameWaiting>() && State == GAMESTATE.MAIN_MENU_USERS_LIST);
            Phone.Wait(1100);

            Tap(Text(users, AppResource.IDS_NEW_GAME));
            Popup<DialogNewGameWaiting>();
            _bob.Send(new JSONGameStart(-1, -1));
            _bob.Expect("gamestart");
            WaitFor(() => State == GAMESTATE.GAME);
            // Before play begins, the timer callback of the page shows the full Const.ROUND_TIME.
            Assert.Equal(Const.ROUND_TIME.ToString(), ((ICanvasTimerCallback)Page).Time);
            WaitFor(() => Game.IsPlaying);

            // Bob reports that he is 50 percent done.
            _bob.Send(new JSONGameProgress(50));
            // The opponent's progress is held only in private fields, so reflection reads
            // PageMain._canvasOpponentIcon and then that icon's _percent.
            var opponentIcon = typeof(PageMain).GetField("_canvasOpponentIcon", BindingFlags.Instance | BindingFlags.NonPublic);
            var percent = typeof(CanvasTopIcon).GetField("_percent", BindingFlags.Instance | BindingFlags.NonPublic);
            WaitFor(() => (int)percent.GetValue(opponentIcon.GetValue(Page)) == 50);

            Draw(Solution());
            // Drawing the solution makes the server send Bob opponentwin; its score must lie
            // between 1 and ROUND_TIME and match the score and win the app records.
            var score = (int)_bob.Expect("opponentwin")["Param"]["score"];
            Assert.InRange(score, 1, Const.ROUND_TIME);
            WaitFor(() => Me.Score == score && Me.Win == 1);
            Assert.Equal(AppResource.IDS_YOU_WIN, Game.GameOverMessage);

            // Yes to the rematch leaves the app in GAME_WAITING_REMATCH until Bob's
            // JSONGameRestart starts the next duel.
            Answer(Question(AppResource.IDS_REMATCH + "?"), yes: true);
            Popup<DialogNewGameWaiting>();
            Assert.Equal(GAMESTATE.GAME_WAITING_REMATCH, State);
            _bob.Send(new JSONGameRestart());
            _bob.Expect("gamestart");
            WaitFor(() => State == GAMESTATE.GAME && Game.IsPlaying);
        }

        [Fact]
        public void TheOpponentDrawingFirstWinsAndNoRematchReturnsToTheMenu()
        {
            StartRandomDuel();
            // Bob claims the win with 40 before this player has drawn anything.
            _bob.Send(new JSONGameFinished(JSONGameFinished.REASON.win, 40));

            WaitFor(() => Game.GameOverMessage == AppResource.IDS_YOU_LOST + System.Environment.NewLine + AppResource.IDS_OPPONENT_WAS_QUICKER);
            WaitFor(() => Me.Lose == 1);
            // No to the rematch closes the question and returns to the main menu.
            Answer(Question(AppResource.IDS_REMATCH + "?"), yes: false);
            WaitFor(() => State == GAMESTATE.MAIN_MENU && !Shown<DialogQuestion>());
        }

        [Fact]
        public void TheTimeRunningOutEndsTheDuel()
        {
            StartRandomDuel();
            // Restarting the countdown at 1 on the main thread makes the round run out almost at
            // once.
            OnMain(() => ViewModel.TimerGameTimeCountDown.Start(1));

            WaitFor(() => Game.GameOverMessage == AppResource.IDS_TIMEOUT);
            // Bob reports the timeout as well; the duel is then counted in TotalPlay, and the
            // rematch question is still expected.
            _bob.Send(new JSONGameFinished(JSONGameFinished.REASON.timeout));
            WaitFor(() => Me.TotalPlay == 1);
            Question(AppResource.IDS_REMATCH + "?");
        }

        [Fact]
        public void TheOpponentLeavingIsShown()
        {
            StartRandomDuel();
            // Bob leaving shows an info dialog and puts the app back on the main menu.
            _bob.Send(new JSONGameLeft());

            Text(Popup<DialogInfo>(), AppResource.IDS_OPPONENT_LEFT);
            Assert.Equal(GAMESTATE.MAIN_MENU, State);
        }

        [Fact]
        public void QuittingADuelAsksFirst()
        {
            StartRandomDuel();
            Tap(Page.FindByName<SKCanvasView>("_SKCanvasViewTopQuit"));
            Answer(Question(AppResource.IDS_QUIT_GAME + "?"), yes: true);

            // Confirming the quit makes the server forward opponentleft to Bob.
            _bob.Expect("opponentleft");
            WaitFor(() => State == GAMESTATE.MAIN_MENU);
        }
    }
}
