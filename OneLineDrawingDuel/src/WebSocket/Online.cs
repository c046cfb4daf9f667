/*
 * Manages one client web socket to a fixed URL. Connect opens it and starts a background receive
 * loop, which reassembles text messages and hands each complete one to WebsocketMessageHandler on
 * the main thread. SendMessage writes single-frame text, by default encoded with CryptoSimple2.
 * Disconnect closes, disposes and nulls the socket, and that null is how WebSocket, IsConnected
 * and the loop see that no session exists.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OneLineDrawingDuel.WebSocket
{
	internal class Online
	{
		private ClientWebSocket _webSocket;
		internal ClientWebSocket WebSocket
		{
			get { return _webSocket; }
		}

		private string _url = "";

		internal Online(string url)
		{
			_url = url;
		}

		/// <summary>
		/// Disconnects the web socket
		/// </summary>
		/// <returns>True if the connection was indeed open, false otherwise</returns>
		internal async Task<bool> Disconnect()
		{
			var disconnectSucceeded = false;

			if (this.WebSocket != null)
			{
				// This is captured before closing, so the result tells whether the session was
				// live.
				disconnectSucceeded = (this.WebSocket.State == WebSocketState.Open);

				var ctsDisconnect = new System.Threading.CancellationTokenSource();
				try
				{
					// if connected properly, wait for the other endpoint to confirm that the web socket is closed too
					await this.WebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client disconnected", ctsDisconnect.Token);
				}
				catch (Exception){}

				// The socket is disposed even when CloseAsync failed, so a later Connect starts
				// from a fresh socket.
				Dispose();
			}

			return disconnectSucceeded;
		}

		internal void Dispose()
		{
			if (this.WebSocket != null)
			{
				this.WebSocket.Dispose();
				_webSocket = null;
			}
		}

		internal async Task Connect()
		{
			if (this.WebSocket == null)
			{
				// Re-initialise default websocket
				_webSocket = new ClientWebSocket();
			}
			else if (IsConnected)
			{
				return;
			}

			var ctsConnect = new System.Threading.CancellationTokenSource();

			await this.WebSocket.ConnectAsync(new Uri(_url), ctsConnect.Token);

			await EnterWebsocketReadLoop();
		}

		private async Task EnterWebsocketReadLoop()
		{
			// WebSocketLoop is async void, so the started task ends at its first await; Connect
			// thus returns once the loop is running, not when it ends.
			await Task.Factory.StartNew(() => WebSocketLoop(), TaskCreationOptions.LongRunning);
		}

		private async void WebSocketLoop()
		{
			try
			{
				ArraySegment<byte> receiveBuffer = new ArraySegment<byte>(new byte[0x4000]);

				string receivedMessage = "";

				// CloseSent still allows receiving the peer's close reply; once the peer closes or
				// Disconnect nulls the field, the loop ends.
				while (_webSocket?.State == WebSocketState.Open || _webSocket?.State == WebSocketState.CloseSent)
				{
					var result = await _webSocket.ReceiveAsync(receiveBuffer, CancellationToken.None);

					if (result.MessageType == WebSocketMessageType.Text)
					{
						// The segment offset is 0 here, so this takes the first Count received
						// bytes; non-text frames such as a close are never appended.
						byte[] received = receiveBuffer.Skip(receiveBuffer.Offset).Take(result.Count).ToArray();
						receivedMessage += Encoding.UTF8.GetString(received);

						if (result.EndOfMessage)
						{
							var receivedMessageCopy = string.Copy(receivedMessage);
							Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => { WebsocketMessageHandler.OnWebSocketMessage(receivedMessageCopy); });
							receivedMessage = "";
						}
					}
				}
			}
			catch (Exception)
			{
				await Disconnect();
			}
			finally
			{
				// This runs after a normal exit and after errors alike, so the handler hears of
				// every end of the loop.
				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => { await WebsocketMessageHandler.OnWebSocketDisconnected(); });
			}
		}

		internal bool IsConnected
		{
			get { return this.WebSocket?.State == WebSocketState.Open; }
		}

		internal async Task SendMessage(string message, bool encode = true)
		{
			try
			{
				if (encode)
				{
					message = Util.CryptoSimple2.Encode(message);
				}

				byte[] messageBytes = Encoding.UTF8.GetBytes(message);
				var arrayBuffer = new ArraySegment<byte>(messageBytes);
				var ctsSend = new System.Threading.CancellationTokenSource();

				await _webSocket.SendAsync(arrayBuffer, WebSocketMessageType.Text, true, ctsSend.Token);
			}
			catch (Exception x)
			{
				throw x;
			}
		}
	}
}
