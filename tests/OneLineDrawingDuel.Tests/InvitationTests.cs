/*
 * Checks duel invitations in both directions between the app's player and Bob. When the app
 * invites, Reply has Bob answer with a JSONGameInviteReply addressed to the app player's id. When
 * Bob sends JSONGameStart with that id as its second argument, the app shows DialogInvitationAsk,
 * and its answer reaches Bob as gameinvitereply. Each test follows the GAMESTATE values the app
 * passes through.
 */
using System.Text.RegularExpressions;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using Request = OneLineDrawingDuel.JSON.Websocket.Request;

namespace OneLineDrawingDuel.Tests
{
    public class InvitationTests : OnlineTest
    {
        readonly Opponent _bob;

        public InvitationTests()
        {
            _bob = Connect("Bob");
        }

        /// <summary>
        /// The reply is addressed to the inviter by Me.Id.
        /// </summary>
        void Reply(Request.JSONGameInviteReply.REPLY reply) => _bob.Send(new Request.JSONGameInviteReply(reply, Me.Id));

        /// <summary>
        /// Several labels can read IDS_DUEL; only those bound to a DialogUsersListItem are a
        /// player's invite button.
        /// </summary>
        Label InviteButton(DialogUsers users) => Find<Label>(users, label => label.Text == AppResource.IDS_DUEL && label.BindingContext is DialogUsersListItem);

        [Fact]
        public void AnInvitedPlayerCancelsOrAcceptsAndTheInviterMayWithdraw()
        {
            var users = OpenUsers();
            Tap(InviteButton(users));
            Popup<DialogInvitationWaiting>();
            Assert.Equal(GAMESTATE.GAME_WAITING_INVITATION, State);
            // The invitation Bob receives carries the inviter's id.
            Assert.Equal(Me.Id, (int)_bob.Expect("gameinvited")["Param"]["Id"]);
            Reply(Request.JSONGameInviteReply.REPLY.cancel);
            var info = Popup<DialogInfo>();
            Text(info, AppResource.IDS_INVITATION_REPLY_CANCEL);
            WaitFor(() => State == GAMESTATE.MAIN_MENU_USERS_LIST);
            Tap(Text(info, "OK"));

            Phone.Wait(1100);
            Tap(InviteButton(users));
            var waiting = Popup<DialogInvitationWaiting>();
            _bob.Expect("gameinvited");
            // The inviter withdraws by tapping the waiting dialog; Bob accepting after that gets a
            // failed result.
            Tap(Find<SKCanvasView>(waiting));
            WaitFor(() => !Shown<DialogInvitationWaiting>() && State == GAMESTATE.MAIN_MENU_USERS_LIST);
            Reply(Request.JSONGameInviteReply.REPLY.accept);
            Assert.Equal("failed", (string)_bob.Expect("gameinvitereply")["Result"]);

            Phone.Wait(1100);
            Tap(InviteButton(users));
            _bob.Expect("gameinvited");
            Reply(Request.JSONGameInviteReply.REPLY.accept);
            _bob.Expect("gamestart");
            WaitFor(() => State == GAMESTATE.GAME && Game.IsPlaying);
        }

        [Fact]
        public void AnInvitationIsAskedAndTheAnswerGoesBack()
        {
            // The app player's id as the second argument turns Bob's game start into an invitation
            // for this player.
            _bob.Send(new JSONGameStart(-1, Me.Id));
            var ask = Popup<DialogInvitationAsk>();
            Text(ask, string.Format(AppResource.IDS_OPPONENT_INVITATION, "Bob"));
            Assert.Equal(GAMESTATE.GAME_WAITING_INVITED_ASK_GAME, State);
            // The canvases of the ask dialog are told apart by size and place. The one at least 80
            // high opens Bob's profile. Of the lower ones, the canvas left of X 100 refuses and
            // the one right of it accepts.
            Tap(Find<SKCanvasView>(ask, canvas => canvas.Height >= 80));
            Text(Popup<DialogProfileView>(), "Bob");
            Phone.Wait(300);
            // Opening the profile must have sent exactly one getuserinfo request, as counted in
            // the log.
            Assert.Single(Regex.Matches(Output, ": getuserinfo "));
            Phone.Back();
            WaitFor(() => !Shown<DialogProfileView>());
            Tap(Find<SKCanvasView>(ask, canvas => canvas.X < 100 && canvas.Height < 80));
            Assert.Equal("cancel", (string)_bob.Expect("gameinvitereply")["Param"]["reply"]);
            WaitFor(() => !Shown<DialogInvitationAsk>() && State == GAMESTATE.MAIN_MENU);

            Phone.Wait(1100);
            _bob.Send(new JSONGameStart(-1, Me.Id));
            ask = Popup<DialogInvitationAsk>();
            Tap(Find<SKCanvasView>(ask, canvas => canvas.X > 100 && canvas.Height < 80));
            _bob.Expect("gamestart");
            WaitFor(() => State == GAMESTATE.GAME && Game.IsPlaying);
        }

        [Fact]
        public void DuringPracticeAnInvitationIsAskedUnlessMutedAndABusyPlayerRefusesIt()
        {
            // With practice level 0 of pack 0 open, the invitation is asked in
            // GAME_WAITING_INVITED_ASK_GAME_GAMEPLAY, and refusing it returns to GAME_PRACTICE.
            OpenLevel(0, 0);
            _bob.Send(new JSONGameStart(-1, Me.Id));
            var ask = Popup<DialogInvitationAsk>();
            Assert.Equal(GAMESTATE.GAME_WAITING_INVITED_ASK_GAME_GAMEPLAY, State);
            Tap(Find<SKCanvasView>(ask, canvas => canvas.X < 100 && canvas.Height < 80));
            _bob.Expect("gameinvitereply");
            WaitFor(() => !Shown<DialogInvitationAsk>() && State == GAMESTATE.GAME_PRACTICE);

            // With invitations muted during practice, the app answers cannotaccept by itself and
            // shows no dialog.
            OnMain(() => DataBag.Instance.Settings.Data.MuteInvitationsDuringPractice = true);
            _bob.Send(new JSONGameStart(-1, Me.Id));
            Assert.Equal("cannotaccept", (string)_bob.Expect("gameinvitereply")["Param"]["reply"]);
            Assert.False(Shown<DialogInvitationAsk>());

            // With the quit question open, a further invitation still gets cannotaccept.
            Tap(Page.FindByName<VisualElement>("_SKCanvasViewTopQuit"));
            Popup<DialogQuestion>();
            _bob.Send(new JSONGameStart(-1, Me.Id));
            Assert.Equal("cannotaccept", (string)_bob.Expect("gameinvitereply")["Param"]["reply"]);
        }
    }
}
