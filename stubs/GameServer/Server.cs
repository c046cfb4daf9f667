// Stand-in for the game's server, which is not part of the app and cannot be had: the WebSocket of
// Const.URL and its two documents (minver.json and the info document, read from the files in the
// content root at each request). It keeps users, connections, waiting players, invitations and duels in
// memory and answers each message the way the app's handlers expect; each message is the JSON of the
// app's message classes passed through the app's own text encoding (the protocol's framing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Util;
using static OneLineDrawingDuel.JSON.Websocket.Response.JSONGameStart;

namespace GameServer
{
    public static class Server
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var game = new Game();
            string Document(string name) => File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, name));
            app.UseWebSockets();
            app.Map("/oneline/HTTPHandler.ashx", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                else
                    await game.Serve(await context.WebSockets.AcceptWebSocketAsync(), app.Lifetime.ApplicationStopping);
            });
            app.MapGet("/oneline/minver.json", () => Results.Text(Document("minver.json"), "application/json"));
            app.MapGet("/download", () => Results.Text(Document("info.json"), "application/json"));
            return app;
        }
    }

    class Duel
    {
        public Player A, B;
        public bool Over;
        public Player Other(Player player) => player == A ? B : A;
    }

    class Player
    {
        public readonly WebSocket Socket;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        public UserData User;
        public Duel Duel;
        public Player Invited;
        public bool TimedOut;
        public bool WantsRematch;

        public Player(WebSocket socket)
        {
            Socket = socket;
        }
    }

    class Game
    {
        static readonly string[] Drawings =
        {
            Drawing(3, new[] { 0, 0, 2, 0, 2, 2, 0, 2, 1, 1 }, new[] { 0, 1, 1, 2, 2, 3, 3, 0, 0, 4, 4, 2 }),
            Drawing(3, new[] { 1, 0, 0, 1, 2, 1, 0, 2, 2, 2 }, new[] { 0, 1, 0, 2, 1, 2, 1, 3, 2, 4, 3, 4, 1, 4, 2, 3 }),
            Drawing(4, new[] { 0, 0, 3, 0, 3, 3, 0, 3, 1, 1, 2, 2 }, new[] { 0, 1, 1, 2, 2, 3, 3, 0, 0, 4, 4, 5, 5, 2 }),
        };

        readonly object _lock = new object();
        readonly List<Player> _players = new List<Player>();
        readonly Dictionary<int, UserData> _users = new Dictionary<int, UserData>();
        readonly Dictionary<int, string> _progress = new Dictionary<int, string>();
        readonly Random _random = new Random();
        Player _waiting;

        static string Drawing(int matrix, int[] points, int[] edges) => JsonConvert.SerializeObject(new
        {
            matrix,
            points = Enumerable.Range(0, points.Length / 2).Select(i => new { x = points[2 * i], y = points[2 * i + 1] }),
            edges = Enumerable.Range(0, edges.Length / 2).Select(i => new { a = edges[2 * i], b = edges[2 * i + 1] })
        });

        public async Task Serve(WebSocket socket, CancellationToken stopping)
        {
            var player = new Player(socket);
            lock (_lock)
                _players.Add(player);
            var buffer = new byte[0x4000];
            var message = new StringBuilder();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                        continue;
                    var request = JObject.Parse(CryptoSimple2.Decode(message.ToString()));
                    message.Clear();
                    await Send(Handle(player, (string)request["Request"], request["Param"] as JObject));
                }
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException)
            {
            }
            List<(Player, string)> outbox;
            lock (_lock)
            {
                _players.Remove(player);
                outbox = Left(player);
            }
            await Send(outbox);
        }

        static (Player, string) Message(Player to, string response, bool success, object param) =>
            (to, JsonConvert.SerializeObject(new { Response = response, Result = success ? "success" : "failed", Param = param }));

        static async Task Send(List<(Player To, string Json)> outbox)
        {
            foreach (var (to, json) in outbox)
            {
                await to.SendLock.WaitAsync();
                try
                {
                    var bytes = Encoding.UTF8.GetBytes(CryptoSimple2.Encode(json));
                    await to.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
                {
                }
                finally
                {
                    to.SendLock.Release();
                }
            }
        }

        List<UserData> Ranked() => _users.Values.OrderByDescending(u => u.Score).ThenBy(u => u.Id).ToList();

        /// <summary>The user with its zero-based position by score.</summary>
        UserData Ranked(UserData user)
        {
            user.Position = Ranked().IndexOf(user);
            return user;
        }

        UserDataShort Short(UserData user) => new UserDataShort
        {
            Id = user.Id,
            Name = user.Name,
            Icon = user.Icon,
            Flag = user.Flag,
            Score = user.Score,
            Position = Ranked().IndexOf(user)
        };

        UserData Find(JObject param) =>
            param["guid"] != null ? _users.Values.FirstOrDefault(u => u.Guid == (string)param["guid"])
                : _users.TryGetValue((int)param["id"], out var user) ? user : null;

        List<(Player, string)> Handle(Player player, string request, JObject param)
        {
            var outbox = new List<(Player, string)>();
            lock (_lock)
            {
                Console.WriteLine($"[server] {player.User?.Name ?? "?"}: {request} {param?.ToString(Formatting.None)}");
                var opponent = player.Duel?.Other(player);
                switch (request)
                {
                    case "login":
                        var data = param.ToObject<UserData>();
                        var user = string.IsNullOrEmpty(data.Guid) ? null : _users.Values.FirstOrDefault(u => u.Guid == data.Guid);
                        if (user == null)
                        {
                            user = new UserData
                            {
                                Id = _users.Count == 0 ? 1 : _users.Keys.Max() + 1,
                                Guid = string.IsNullOrEmpty(data.Guid) ? Guid.NewGuid().ToString("N").Substring(0, 12) : data.Guid,
                                Registration = DateTime.Now
                            };
                            _users[user.Id] = user;
                        }
                        user.Name = data.Name;
                        user.Icon = data.Icon;
                        user.Flag = data.Flag;
                        user.LastSeen = DateTime.Now;
                        player.User = user;
                        outbox.Add(Message(player, request, true, Ranked(user)));
                        break;
                    case "logout":
                        player.User = null;
                        outbox.Add(Message(player, request, true, null));
                        break;
                    case "getconnectedusers":
                        outbox.Add(Message(player, request, true, _players.Where(p => p.User != null).Select(p => p.User).Distinct().Select(Short).ToList()));
                        break;
                    case "getconnecteduserscount":
                        outbox.Add(Message(player, request, true, _players.Where(p => p.User != null).Select(p => p.User).Distinct().Count()));
                        break;
                    case "gamestart":
                        var opponentId = (int)param["opponent"];
                        if (opponentId == -1)
                        {
                            if (_waiting != null && _waiting != player && _waiting.Socket.State == WebSocketState.Open)
                                outbox.AddRange(StartDuel(_waiting, player));
                            else
                            {
                                _waiting = player;
                                outbox.Add(Message(player, request, true, new JSONGameStartData { Waiting = true }));
                            }
                        }
                        else
                        {
                            var invitee = _players.FirstOrDefault(p => p != player && p.User?.Id == opponentId && p.Duel == null);
                            if (invitee == null)
                                outbox.Add(Message(player, request, false, new JSONGameStartData()));
                            else
                            {
                                player.Invited = invitee;
                                outbox.Add(Message(invitee, "gameinvited", true, Short(player.User)));
                                outbox.Add(Message(player, request, true, new JSONGameStartData { Waiting = true }));
                            }
                        }
                        break;
                    case "gamestartcancel":
                        if (_waiting == player)
                            _waiting = null;
                        player.Invited = null;
                        if (opponent != null)
                        {
                            EndDuel(player);
                            if (opponent.WantsRematch)
                                outbox.Add(Message(opponent, "opponentleft", true, null));
                        }
                        break;
                    case "gameinvitereply":
                        var reply = (string)param["reply"];
                        var inviter = _players.FirstOrDefault(p => p.Invited == player && p.User?.Id == (int)param["opponent"]);
                        if (inviter == null)
                            outbox.Add(Message(player, request, false, new { reply }));
                        else
                        {
                            inviter.Invited = null;
                            if (reply == "accept")
                                outbox.AddRange(StartDuel(inviter, player));
                            else
                                outbox.Add(Message(inviter, request, true, new { reply }));
                        }
                        break;
                    case "gameprogress":
                        if (opponent != null)
                            outbox.Add(Message(opponent, request, true, new { percent = (int)param["percent"] }));
                        break;
                    case "gamefinished":
                        if (opponent == null || player.Duel.Over)
                            break;
                        if ((string)param["reason"] == "win")
                        {
                            player.Duel.Over = true;
                            player.User.Score += (int)param["score"];
                            player.User.Win++;
                            opponent.User.Lose++;
                            outbox.Add(Message(opponent, "opponentwin", true, new { score = (int)param["score"] }));
                        }
                        else
                        {
                            player.TimedOut = true;
                            player.Duel.Over = opponent.TimedOut;
                            if (!player.Duel.Over)
                                break;
                        }
                        player.User.TotalPlay++;
                        opponent.User.TotalPlay++;
                        outbox.Add(Message(player, "refreshuser", true, Ranked(player.User)));
                        outbox.Add(Message(opponent, "refreshuser", true, Ranked(opponent.User)));
                        break;
                    case "gameleft":
                        if (opponent != null)
                        {
                            EndDuel(player);
                            outbox.Add(Message(opponent, "opponentleft", true, null));
                        }
                        break;
                    case "gamerestart":
                        if (opponent == null)
                            outbox.Add(Message(player, "opponentleft", true, null));
                        else if (opponent.WantsRematch)
                            outbox.AddRange(StartDuel(opponent, player));
                        else
                            player.WantsRematch = true;
                        break;
                    case "gethighscore":
                        outbox.Add(Message(player, request, true, Ranked().Skip((int)param["from"]).Take((int)param["count"]).Select(Short).ToList()));
                        break;
                    case "getuserinfo":
                        var info = Find(param);
                        outbox.Add(Message(player, request, info != null, info == null ? null : Ranked(info)));
                        break;
                    case "backuplocalgame":
                        if (player.User != null)
                            _progress[player.User.Id] = (string)param["progress"];
                        break;
                    case "userswitch":
                        var other = Find(param);
                        outbox.Add(other == null ? Message(player, request, false, null) : Message(player, request, true, new
                        {
                            User = Ranked(other),
                            LocalProgressZip = _progress.TryGetValue(other.Id, out var progress) ? progress : new LevelPackProgress().Zip()
                        }));
                        break;
                }
            }
            return outbox;
        }

        List<(Player, string)> StartDuel(Player a, Player b)
        {
            var duel = new Duel { A = a, B = b };
            var drawing = Drawings[_random.Next(Drawings.Length)];
            foreach (var player in new[] { a, b })
            {
                if (_waiting == player)
                    _waiting = null;
                player.Duel = duel;
                player.Invited = null;
                player.TimedOut = player.WantsRematch = false;
            }
            return new List<(Player, string)>
            {
                Message(a, "gamestart", true, new JSONGameStartData { Opponent = Short(b.User), Drawing = drawing }),
                Message(b, "gamestart", true, new JSONGameStartData { Opponent = Short(a.User), Drawing = drawing })
            };
        }

        static void EndDuel(Player player)
        {
            var duel = player.Duel;
            duel.A.Duel = duel.B.Duel = null;
        }

        /// <summary>A disconnected player leaves the queue, its duel and the invitations it was sent.</summary>
        List<(Player, string)> Left(Player player)
        {
            var outbox = new List<(Player, string)>();
            if (_waiting == player)
                _waiting = null;
            var opponent = player.Duel?.Other(player);
            if (opponent != null)
            {
                EndDuel(player);
                outbox.Add(Message(opponent, "opponentleft", true, null));
            }
            foreach (var inviter in _players.Where(p => p.Invited == player))
            {
                inviter.Invited = null;
                outbox.Add(Message(inviter, "gameinvitereply", true, new { reply = "cannotaccept" }));
            }
            return outbox;
        }
    }
}
