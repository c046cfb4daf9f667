/*
 * Ties the app lifecycle to the online session, audio and the main page. Startup resets the shared
 * data and builds the page. Sleep frees HTTP resources, stops audio and schedules a delayed socket
 * disconnect, and resume restarts music and cancels that disconnect. Android destroy shuts
 * everything down at once. Every handler swallows its exceptions.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using static OneLineDrawingDuel.Model.Const;
using static OneLineDrawingDuel.Model.DataBag;
using static OneLineDrawingDuel.Util.Log;

namespace OneLineDrawingDuel
{
	public partial class App : Application
	{
		private System.Threading.CancellationTokenSource _taskOnlineDisconnectCancel;

		public App()
		{
			try
			{
				InitializeComponent();

				Instance.InstanceReset();
				MainPage = new GUI.PageMain();
			}
			catch (Exception)
			{
			}
		}

		protected override void OnStart()
		{
			try
			{
			}
			catch (Exception)
			{
			}
		}

		protected override void OnSleep()
		{
			try
			{
				Model.HttpClient.HttpClientDispose(true);

				if (Instance.Online.WebSocket != null)
				{
					_taskOnlineDisconnectCancel = new System.Threading.CancellationTokenSource();
					// Disconnect only if the app stays asleep for 30 s; cancelling the token ends
					// the delay as Canceled, and OnlyOnRanToCompletion then skips the
					// continuation.
					Task.Delay(30000, _taskOnlineDisconnectCancel.Token).ContinueWith(async (ct) =>
					{
						await Instance.Online.Disconnect();
					},
					TaskContinuationOptions.OnlyOnRanToCompletion);
				}

				var current = MainPage as OneLineDrawingDuel.GUI.PageMain;
				if (current != null)
				{
					current.IsInBackground = true;
				}

				Model.Audio.Instance.StopAll();
			}
			catch (Exception)
			{
			}
		}

		protected override void OnResume()
		{
			try
			{
				Model.Audio.Instance.PlayMusic(Model.Audio.CurrentMusic);

				var current = MainPage as OneLineDrawingDuel.GUI.PageMain;
				if (current != null)
				{
					current.IsInBackground = false;
				}

				// Resuming within the 30 s window keeps the socket open by cancelling the pending
				// disconnect.
				if (_taskOnlineDisconnectCancel != null)
				{
					_taskOnlineDisconnectCancel.Cancel();
					_taskOnlineDisconnectCancel = null;
				}
			}
			catch (Exception)
			{
			}
		}

		public async void AndroidOnDestroy()
		{
			try
			{
				var current = MainPage as OneLineDrawingDuel.GUI.PageMain;
				if (current != null)
				{
					current.ShutDown = true;
				}

				// Cancel the delayed disconnect so it cannot run again after the immediate one
				// below.
				if (_taskOnlineDisconnectCancel != null)
				{
					_taskOnlineDisconnectCancel.Cancel();
					_taskOnlineDisconnectCancel = null;
				}
				await Instance.Online.Disconnect();

				Model.HttpClient.HttpClientDispose(true);
			}
			catch (Exception)
			{
			}
		}
	}
}
