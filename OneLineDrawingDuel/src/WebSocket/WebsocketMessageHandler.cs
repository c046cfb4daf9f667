/*
 * Queues incoming socket messages and feeds them one at a time, in arrival order, to the handler
 * currently set in DataBag. While that handler reports Busy, messages wait and a retry polls every
 * 100 ms. Once the handler is free, the oldest message is decoded and its envelope read for the
 * response name and result. It is then parsed again into the matching JSON type for the handler
 * method. A disconnect clears the queue before the handler is told.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using OneLineDrawingDuel.JSON.Websocket.Response;

using OneLineDrawingDuel.Model;

#pragma warning disable CS4014

namespace OneLineDrawingDuel.WebSocket
{
	/// <summary>Called on received msg, and dispatches it to the current WsMsgHandler</summary>
	public static class WebsocketMessageHandler
	{
		private static readonly object _lock = new object();
		private static List<string> _messageQueue = new List<string>(4);

		public static async Task OnWebSocketDisconnected()
		{
			try
			{
				_messageQueue.Clear();
				// With no handler set, the awaited value is null, which throws; the catch absorbs
				// that, so nothing happens.
				await DataBag.Instance.CurrentWebsocketMessageHandler?.OnWebSocketDisconnected();
			}catch(Exception){}
		}

		/// <summary>Called by the websocket object on new message received</summary>
		public static async Task OnWebSocketMessage(string message)
		{
			if (message != null)
			{
				lock (_lock)
				{
					_messageQueue.Add(message);
				}
			}

			// A missing handler counts as not busy.
			if (DataBag.Instance.CurrentWebsocketMessageHandler?.Busy ?? false)
			{
				await Task.Delay(100);
				// Retry with null so the message is not queued twice; the call is not awaited, so
				// this caller returns while polling continues.
				OnWebSocketMessage(null);
			}
			else
			{
				string firstMsg = "";
				lock (_lock)
				{
					if (_messageQueue.Count > 0)
					{
						firstMsg = _messageQueue[0];
						_messageQueue.RemoveAt(0);
					}
				}

				// A retry finds the queue empty when a disconnect has dropped its message.
				if (firstMsg.Length > 0)
					await OnWebSocketMessageImpl(firstMsg);
			}
		}

		private static async Task OnWebSocketMessageImpl(string message)
		{
			// The code 5000 covers failures before a response is recognised, such as decoding or
			// the envelope parse. Each branch below sets its own code before parsing, so OnError
			// gets the code of the failing branch. For example, a gameprogress message without
			// Param fails on .percent and reports 5016.
			int errorCode = 5000;
			try
			{
				// Every message passes through CryptoSimple2 decoding; text that is not valid
				// Base64, such as raw JSON braces, throws here and reports 5000.
				message = Util.CryptoSimple2.Decode(message);

				JSONResponse jsonResponse = JsonConvert.DeserializeObject<JSONResponse>(message);

				// Response names are lowercased and compared with the enum member names, so the
				// case of the wire name does not matter. Result counts as success only when it
				// reads "success" in any case. Unknown names fall through with no call.
				if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.login.ToString())
				{
					errorCode = 5002;
					// The message is parsed again into its specific type to get a typed Param.
					JSONLogin jsonLogin = JsonConvert.DeserializeObject<JSONLogin>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseLogin(jsonResponse.Result.ToLower() == "success", jsonLogin);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.logout.ToString())
				{
					errorCode = 5003;
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseLogout(jsonResponse.Result.ToLower() == "success");
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.getconnecteduserscount.ToString())
				{
					errorCode = 5004;
					// Json.NET stores a whole number in an object field as a long, so the unboxing
					// cast works for integers; a fractional value throws and reports 5004, and a
					// missing Param gives -1.
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGetConnectedUsersCount(jsonResponse.Result.ToLower() == "success", jsonResponse.Param == null ? -1 : (long)jsonResponse.Param);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.getconnectedusers.ToString())
				{
					errorCode = 5005;
					JSONGetConnectedUsers jsonGetConnectedUsers = JsonConvert.DeserializeObject<JSONGetConnectedUsers>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGetConnectedUsers(jsonResponse.Result.ToLower() == "success", jsonGetConnectedUsers.Param);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gamestart.ToString())
				{
					errorCode = 5006;
					JSONGameStart jsonGameStart = JsonConvert.DeserializeObject<JSONGameStart>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGameStart(jsonResponse.Result.ToLower() == "success", jsonGameStart.Param);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gamestartcancel.ToString())
				{
					errorCode = 5007;
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.opponentleft.ToString())
				{
					errorCode = 5008;
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseOpponentLeft(jsonResponse.Result.ToLower() == "success");
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.opponentwin.ToString())
				{
					errorCode = 5009;
					JSONOpponentWin jsonOpponentWin = JsonConvert.DeserializeObject<JSONOpponentWin>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseOpponentWin(jsonResponse.Result.ToLower() == "success", jsonOpponentWin.Param.score);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.refreshuser.ToString())
				{
					errorCode = 5010;
					JSONRefreshUser jsonRefreshUser = JsonConvert.DeserializeObject<JSONRefreshUser>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseRefreshUser(jsonRefreshUser);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gethighscore.ToString())
				{
					errorCode = 5011;
					JSONGetHighscore jsonGetHighscore = JsonConvert.DeserializeObject<JSONGetHighscore>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGetHighscore(jsonResponse.Result.ToLower() == "success", jsonGetHighscore.Param);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.getuserinfo.ToString())
				{
					errorCode = 5012;
					JSONGetUserInfo jsonGetUserInfo = null;
					try
					{
						// A parse failure is tolerated here: the handler then gets null instead of
						// an error report.
						jsonGetUserInfo = JsonConvert.DeserializeObject<JSONGetUserInfo>(message);
					}
					catch (Exception){}

					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGetUserInfo(jsonGetUserInfo);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gameinvited.ToString())
				{
					errorCode = 5013;
					JSONGameInvited jsonGameInvited = JsonConvert.DeserializeObject<JSONGameInvited>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGameInvited(jsonGameInvited.Param);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gameinvitereply.ToString())
				{
					errorCode = 5014;
					JSONGameInviteReply jsonGameInviteReply = JsonConvert.DeserializeObject<JSONGameInviteReply>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseGameInviteReply(jsonResponse.Result.ToLower() == "success", jsonGameInviteReply.Param.reply);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.userswitch.ToString())
				{
					errorCode = 5015;
					JSONSwitchUser jsonSwitchUser = JsonConvert.DeserializeObject<JSONSwitchUser>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseUserSwitch(jsonResponse.Result.ToLower() == "success", jsonSwitchUser);
				}
				else if (jsonResponse.Response.ToLower() == Const.WEBSOCKET_MESSAGE.gameprogress.ToString())
				{
					errorCode = 5016;
					JSONGameProgress jsonGameProgress = JsonConvert.DeserializeObject<JSONGameProgress>(message);
					await DataBag.Instance.CurrentWebsocketMessageHandler?.ResponseOpponentProgress(jsonResponse.Result.ToLower() == "success", jsonGameProgress.Param.percent);
				}
			}
			catch (Exception x)
			{
				// When no handler is set, the null-coalesce awaits a completed task, so the error
				// is dropped.
				await (DataBag.Instance.CurrentWebsocketMessageHandler?.OnError(errorCode, x) ?? Task.CompletedTask);
			}
		}
	}
}
