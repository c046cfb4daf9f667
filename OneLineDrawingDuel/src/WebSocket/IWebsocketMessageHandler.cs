using System;
using OneLineDrawingDuel.JSON.Websocket.Response;
using OneLineDrawingDuel.JSON;
using System.Collections.Generic;
using System.Threading.Tasks;
using static OneLineDrawingDuel.JSON.Websocket.Response.JSONGameStart;

namespace OneLineDrawingDuel.WebSocket
{
    /// <summary>
    /// Interface für die Websocket-Antwortenverarbeitung, z.B. durch ein Page-Object.
    /// </summary>
    interface IWebsocketMessageHandler
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:OneLineDrawingDuel.WebSocket.IWebsocketMessageHandler"/> busy. Should return true, falls der Empfang von weiteren Nachrichten blockiert werden soll.
        /// </summary>
        /// <value><c>true</c> if busy; otherwise, <c>false</c>.</value>
        bool Busy { get; }

        /// <summary>
        /// Called, wenn der Socket geschlossen wird.
        /// </summary>
        /// <returns>The websocket disconnected.</returns>
        Task OnWebSocketDisconnected();


        /// <summary>
        /// Wird aufgerufen, wenn eine Login-Antwort vom Server eingeht
        /// </summary>
        /// <returns>The login.</returns>
        /// <param name="success">If set to <c>true</c> success.</param>
        /// <param name="login">Login.</param>
        Task ResponseLogin(bool success, JSONLogin login);

        /// <summary>
        /// Wird aufgerufen, wenn etwas an den User-Daten geändert wird (Siege, Niederlagen, Highscore, Gold, etc)
        /// </summary>
        /// <returns>The refresh user.</returns>
        /// <param name="user">User.</param>
        Task ResponseRefreshUser(JSONRefreshUser user);
        /// <summary>
        /// Returns a Task so an implementation can await UI work before the next message is
        /// handled; the same holds for every member here.
        /// </summary>
        Task ResponseGetUserInfo(JSONGetUserInfo user);
        Task ResponseUserSwitch(bool success, JSONSwitchUser switchUser);
        Task ResponseLogout(bool success);
        /// <summary>
        /// The success flag tells whether the users list carries a valid result.
        /// </summary>
        Task ResponseGetConnectedUsers(bool success, List<UserDataShort> users);
        Task ResponseGetConnectedUsersCount(bool success, long count);
        Task ResponseGameStart(bool success, JSONGameStartData param);
        /// <summary>
        /// Unlike most replies, this carries no success flag: it is raised by another player's
        /// invitation, not by a request of this client.
        /// </summary>
        Task ResponseGameInvited(UserDataShort opponent);
        Task ResponseGameInviteReply(bool success, string reply);
        Task ResponseOpponentLeft(bool success);
        Task ResponseGetHighscore(bool success, List<UserDataShort> highScoreList);
        /// <summary>
        /// The code identifies the error; ex holds the exception that came with it.
        /// </summary>
        Task OnError(int code, Exception ex);
        Task ResponseOpponentWin(bool success, int score);
        /// <summary>
        /// Percent reports how far the opponent has drawn.
        /// </summary>
        Task ResponseOpponentProgress(bool success, int percent);
    }
}
