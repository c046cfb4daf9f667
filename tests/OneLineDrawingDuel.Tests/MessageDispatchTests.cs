/*
 * Tests how incoming websocket messages are dispatched, with a DispatchProxy recorder set as the
 * app's current message handler. Each message is encoded as the server's are and passed to
 * WebsocketMessageHandler.OnWebSocketMessage on the main thread. The recorder logs every handler
 * method called, with its arguments. Its Busy flag holds messages back, which lets tests check
 * queue order and what a disconnect does to waiting messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.WebSocket;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    /// <summary>The page's place as the receiver of the server's messages is taken by a recorder.</summary>
    public class MessageDispatchTests : AppTest
    {
        /// <summary>
        /// Answers get_Busy from the field without recording it; every other call is recorded as
        /// Name(arg,arg) and returns Task.CompletedTask.
        /// </summary>
        public class Recorder : DispatchProxy
        {
            public readonly List<string> Calls = new List<string>();
            public bool Busy;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "get_Busy")
                    return Busy;
                // Exceptions are written by type name only, so their message text never enters the
                // record.
                Calls.Add($"{method.Name}({string.Join(",", args.Select(arg => arg is System.Exception ? arg.GetType().Name : arg?.ToString()))})");
                return Task.CompletedTask;
            }
        }

        readonly Recorder _recorder;

        public MessageDispatchTests()
        {
            // The proxy is both the IWebsocketMessageHandler and the Recorder, and the cast
            // through object reaches the Recorder's list.
            var handler = DispatchProxy.Create<IWebsocketMessageHandler, Recorder>();
            _recorder = (Recorder)(object)handler;
            OnMain(() =>
            {
                Page.ShutDown = true;
                DataBag.Instance.CurrentWebsocketMessageHandler = handler;
            });
            // Messages that earlier apps of this process left waiting are let through, then dropped as
            // a closed connection drops them.
            Phone.Wait(300);
            OnMain(() =>
            {
                // The disconnect call and the record it leaves are cleared, so each test starts
                // with an empty list.
                WebsocketMessageHandler.OnWebSocketDisconnected();
                _recorder.Calls.Clear();
            });
        }

        void Receive(string message) => OnMain(() => WebsocketMessageHandler.OnWebSocketMessage(message));

        void Receive(string response, string result, object param) =>
            Receive(CryptoSimple2.Encode(JsonConvert.SerializeObject(new { Response = response, Result = result, Param = param })));

        string[] Calls => OnMain(() => _recorder.Calls.ToArray());

        [Fact]
        public void EachMessageReachesItsHandlerWithItsResult()
        {
            // Five messages go in and four calls come out, because gamestartcancel records
            // nothing. "Success" gives True just as "success" does, and "failed" gives False.
            Receive("getconnecteduserscount", "success", 5);
            Receive("gameprogress", "failed", new { percent = 30 });
            Receive("opponentleft", "Success", null);
            Receive("gameinvitereply", "success", new { reply = "cancel" });
            Receive("gamestartcancel", "success", null);

            WaitFor(() => _recorder.Calls.Count == 4);
            Assert.Equal(new[]
            {
                "ResponseGetConnectedUsersCount(True,5)",
                "ResponseOpponentProgress(False,30)",
                "ResponseOpponentLeft(True)",
                "ResponseGameInviteReply(True,cancel)"
            }, Calls);
        }

        [Fact]
        public void MessagesWaitWhileTheHandlerIsBusyAndKeepTheirOrder()
        {
            OnMain(() => _recorder.Busy = true);
            Receive("opponentleft", "success", null);
            Receive("getconnecteduserscount", "success", 2);
            // While Busy is set nothing is dispatched; once it is cleared, both messages come out
            // in arrival order.
            Phone.Wait(300);
            Assert.Empty(Calls);

            OnMain(() => _recorder.Busy = false);
            WaitFor(() => _recorder.Calls.Count == 2);
            Assert.Equal(new[] { "ResponseOpponentLeft(True)", "ResponseGetConnectedUsersCount(True,2)" }, Calls);
        }

        [Fact]
        public void ADisconnectDropsTheWaitingMessagesWithoutAnError()
        {
            OnMain(() => _recorder.Busy = true);
            Receive("opponentleft", "success", null);
            // The disconnect is recorded as its own call and the waiting opponentleft never
            // arrives; the later message still does, and the pause confirms that nothing more
            // follows.
            OnMain(() => WebsocketMessageHandler.OnWebSocketDisconnected());
            OnMain(() => _recorder.Busy = false);
            Receive("getconnecteduserscount", "success", 2);

            WaitFor(() => _recorder.Calls.Count == 2);
            Phone.Wait(300);
            Assert.Equal(new[] { "OnWebSocketDisconnected()", "ResponseGetConnectedUsersCount(True,2)" }, Calls);
        }

        [Fact]
        public void AMessageThatCannotBeReadIsReportedWithItsErrorCode()
        {
            // An unreadable message and a param of the wrong type each give an OnError call, and
            // only their leading codes are checked.
            Receive("%%%");
            Receive("opponentwin", "success", "no score");

            WaitFor(() => _recorder.Calls.Count == 2);
            Assert.StartsWith("OnError(5000,", Calls[0]);
            Assert.StartsWith("OnError(5009,", Calls[1]);
        }
    }
}
