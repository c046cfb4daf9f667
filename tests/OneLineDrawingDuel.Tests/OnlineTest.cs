/*
 * Runs an in-process game server on a free loopback port, with its documents in a new temporary
 * folder, and passes its URL to AppTest's constructor. Base arguments are computed before the
 * constructor body runs, so StartServer leaves the folder and server in static fields that the
 * constructor copies to instance properties. Opponent connects further players over a websocket,
 * and a background thread collects their decoded messages for Expect. Dispose closes the
 * opponents, the app and the server, then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;

namespace OneLineDrawingDuel.Tests
{
    /// <summary>
    /// Starts the game server stand-in on a free loopback port, with its documents in a folder of the
    /// test's own, and the app pointed at it.
    /// </summary>
    public abstract class OnlineTest : AppTest
    {
        /// <summary>
        /// Hands the static StartServer's results to the constructor, since base(...) runs before
        /// any instance field exists.
        /// </summary>
        static string _documents;
        static WebApplication _starting;
        readonly List<Opponent> _opponents = new List<Opponent>();

        /// <summary>
        /// minimumBuild goes into minver.json for both android and ios, and info into info.json;
        /// the constructor returns only after the app has logged in.
        /// </summary>
        protected OnlineTest(int minimumBuild = 1, string info = "") : base(StartServer(minimumBuild, info))
        {
            Documents = _documents;
            Server = _starting;
            WaitFor(() => DataBag.Instance.User.LoggedIn);
        }

        protected string Documents { get; }

        protected WebApplication Server { get; private set; }

        /// <summary>
        /// Opponents and RestartServer take the address from the ONELINEDUEL_SERVER environment
        /// variable, not from the URL StartServer built.
        /// </summary>
        protected string Url => Environment.GetEnvironmentVariable("ONELINEDUEL_SERVER");

        /// <summary>
        /// Read on the main thread on each access, so it reflects the app's current user.
        /// </summary>
        protected UserData Me => OnMain(() => DataBag.Instance.User.Data);

        static string StartServer(int minimumBuild, string info)
        {
            // The new Guid in the folder name gives each instance documents of its own.
            _documents = Path.Combine(Path.GetTempPath(), "onelineduel-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_documents);
            File.WriteAllText(Path.Combine(_documents, "minver.json"), JsonConvert.SerializeObject(new { android = minimumBuild, ios = minimumBuild }));
            File.WriteAllText(Path.Combine(_documents, "info.json"), JsonConvert.SerializeObject(new { info = new { @default = info } }));
            var url = $"http://127.0.0.1:{FreePort()}";
            _starting = StartServer(url);
            return url;
        }

        static WebApplication StartServer(string url)
        {
            // The URL and documents folder are passed as command-line style arguments, and the
            // test waits on StartAsync so the server accepts connections before the app starts.
            var server = GameServer.Server.Build(new[] { "--urls", url, "--contentRoot", _documents });
            server.StartAsync().Wait();
            return server;
        }

        /// <summary>The server goes down, and comes back up empty at the same address.</summary>
        protected void RestartServer(Action whileDown)
        {
            // whileDown runs while the server is stopped, which lets a test wait for the app to
            // notice; the new server reuses the same address and folder.
            Server.StopAsync().Wait();
            whileDown();
            Server = StartServer(Url);
        }

        /// <summary>Duel on the menu: the players online.</summary>
        protected GUI.Dialog.DialogUsers OpenUsers()
        {
            TapMenu(0.5, 0.3);
            return Popup<GUI.Dialog.DialogUsers>();
        }

        /// <summary>Another player, played by the test through the protocol.</summary>
        protected Opponent Connect(string name)
        {
            var opponent = new Opponent(Url, name);
            // Kept so that Dispose can close every opponent's socket.
            _opponents.Add(opponent);
            return opponent;
        }

        public override void Dispose()
        {
            // Opponents close first, then the app and the server, and last the folder and its
            // files are deleted.
            foreach (var opponent in _opponents)
                opponent.Dispose();
            base.Dispose();
            Server.StopAsync().Wait();
            Directory.Delete(Documents, true);
        }
    }

    /// <summary>
    /// One websocket client, logged in under a name, whose received messages wait in _inbox until
    /// Expect takes them.
    /// </summary>
    public class Opponent : IDisposable
    {
        readonly ClientWebSocket _socket = new ClientWebSocket();
        readonly List<JObject> _inbox = new List<JObject>();

        public Opponent(string url, string name)
        {
            _socket.ConnectAsync(new Uri(url.Replace("http", "ws") + "/oneline/HTTPHandler.ashx"), CancellationToken.None).Wait();
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Receive) { IsBackground = true }.Start();
            Send(new JSONLogin(new User { Data = new UserData { Name = name } }));
            // Blocks until the login answer arrives; the UserData in it becomes User.
            User = Expect("login")["Param"].ToObject<UserData>();
        }

        public UserData User { get; }

        void Receive()
        {
            // A buffer of 16384 bytes; a longer message arrives in several frames, which are
            // appended until EndOfMessage.
            var buffer = new byte[0x4000];
            var message = new StringBuilder();
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    var result = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                        continue;
                    lock (_inbox)
                    {
                        // Each complete message is decoded with CryptoSimple2, parsed and queued,
                        // and every waiting Expect call is woken.
                        _inbox.Add(JObject.Parse(CryptoSimple2.Decode(message.ToString())));
                        Monitor.PulseAll(_inbox);
                    }
                    message.Clear();
                }
            }
            catch (AggregateException)
            {
            }
        }

        public void Send(JSONRequest request) =>
            _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(CryptoSimple2.Encode(JsonConvert.SerializeObject(request)))),
                WebSocketMessageType.Text, true, CancellationToken.None).Wait();

        /// <summary>The next message of that name the server sent this player.</summary>
        public JObject Expect(string response, int timeoutMillis = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMillis);
            lock (_inbox)
            {
                while (true)
                {
                    // Takes the oldest queued message with that Response; messages of other names
                    // stay queued for later Expect calls.
                    var message = _inbox.FirstOrDefault(m => (string)m["Response"] == response);
                    if (message != null)
                    {
                        _inbox.Remove(message);
                        return message;
                    }
                    var left = deadline - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"No {response} came.");
                    // Releases the lock until Receive pulses or the remaining time runs out, then
                    // searches the inbox again.
                    Monitor.Wait(_inbox, left);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Waits up to two seconds for the close; a failed close is ignored and the socket
                // is disposed anyway.
                _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
            }
            catch (AggregateException)
            {
            }
            _socket.Dispose();
        }
    }
}
