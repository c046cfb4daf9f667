/*
 * Covers going online: registering on first login, logging in again after a restart, reconnecting
 * after the server restarts, showing the info text from the server's documents, and refusing an
 * app older than the server's minimum build. The constructor arguments of InfoMessageTests and
 * OutdatedAppTests are written into info.json and minver.json before the app starts.
 */
using Newtonsoft.Json.Linq;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.GUI.MainMenu;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using Xamarin.Forms;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    public class GoingOnlineTests : OnlineTest
    {
        [Fact]
        public void TheFirstLoginRegistersThePlayerWhomLaterStartsLogInAgainWithTheirProgress()
        {
            var me = Me;
            Assert.True(me.Id > 0);
            Assert.NotEmpty(me.Guid);
            var saved = User.FromJSON(OnMain(() => (string)Application.Current.Properties[Const.PROPERTY_KEYS.KEY_USER.ToString()])).Data;
            Assert.Equal((me.Id, me.Guid), (saved.Id, saved.Guid));
            // With no one else connected, the menu counts 0 players online; Bob's login raises the
            // count to 1.
            WaitFor(() => ((ICanvasMenuCallback)Page).OnlineUserCount == 0);

            var bob = Connect("Bob");
            WaitFor(() => ((ICanvasMenuCallback)Page).OnlineUserCount == 1);

            OnMain(() =>
            {
                // Level 1 of pack 0 gets 777, and the zipped progress is saved to the properties.
                // After Restart, Bob switches to this player's Guid and gets the same progress
                // back from the server.
                DataBag.Instance.PracticeProgress.Add(0, 1, 777);
                Application.Current.Properties[Const.PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString()] = DataBag.Instance.PracticeProgress.Zip();
            });
            Restart();
            WaitFor(() => DataBag.Instance.User.LoggedIn);
            Assert.Equal((me.Id, me.Guid), (Me.Id, Me.Guid));

            bob.Send(new JSONUserSwitch(me.Guid));
            var backup = bob.Expect("userswitch")["Param"]["LocalProgressZip"];
            Assert.Equal(777, LevelPackProgress.Unzip((string)backup).Get(0, 1));
        }

        [Fact]
        public void WhenTheConnectionDropsTheAppGoesOfflineAndConnectsAgain()
        {
            // While the server is down the test waits for the app to notice the loss; once the
            // server is back, the app must log in again within 20 seconds.
            RestartServer(whileDown: () => WaitFor(() => !DataBag.Instance.User.LoggedIn && !DataBag.Instance.Online.IsConnected));

            WaitFor(() => DataBag.Instance.User.LoggedIn, 20000);
            Assert.Equal(GAMESTATE.MAIN_MENU, State);
        }
    }

    public class InfoMessageTests : OnlineTest
    {
        public InfoMessageTests() : base(info: "Duels are open all day.")
        {
        }

        [Fact]
        public void TheInfoDocumentIsShownAtStart()
        {
            Text(Popup<DialogInfo>(), "Duels are open all day.");
        }
    }

    public class OutdatedAppTests : OnlineTest
    {
        /// <summary>
        /// Writes a minimum build of 2 for both platforms, for which this app asks to be updated.
        /// </summary>
        public OutdatedAppTests() : base(minimumBuild: 2)
        {
        }

        [Fact]
        public void AnOutdatedAppAsksForTheUpdateAndRefusesOnlinePlay()
        {
            var info = Popup<DialogInfo>();
            Text(info, AppResource.IDS_PLEASE_UPDATE_APP);
            Tap(Text(info, "OK"));
            WaitFor(() => !Shown<DialogInfo>());

            // Tapping the duel spot on the menu again shows the update request instead of the
            // users list.
            TapMenu(0.5, 0.3);
            Text(Popup<DialogInfo>(), AppResource.IDS_PLEASE_UPDATE_APP);
            Assert.False(Shown<DialogUsers>());
        }
    }
}
