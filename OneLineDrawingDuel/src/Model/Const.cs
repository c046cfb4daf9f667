/*
 * Holds app-wide constants: fixed counts and timings, server and site URLs, icon glyph strings,
 * the embedded font resource name, storage key names and websocket message kinds. The server URLs
 * pass through Server, which can redirect them to another host through an environment variable.
 */
namespace OneLineDrawingDuel.Model {
	public class Const {
		public static string EMAIL_SUPPORT { get { return "support@app.example"; } }
		public static int ROUND_TIME { get { return 99; } }
		public static int ICON_COUNT { get { return 156; } }
		public static int FLAG_COUNT { get { return 264; } }

		public static class URL {
			/// <summary>
			/// These properties are expression-bodied, so Server runs and reads the environment
			/// variable on every access. SHARE_SITE and PRIVACY_SITE are never redirected.
			/// </summary>
			public static string VELREVIO_WS_SERVER => Server("wss://app.example/oneline/HTTPHandler.ashx");
			public static string INFO_SERVER => Server("https://onedrive.live.com/download?cid=YOUR_CID&resid=YOUR_RESID&authkey=YOUR_AUTHKEY");
			public static string MINVER_SERVER => Server("https://app.example/oneline/minver.json");
			public static string SHARE_SITE => "https://app.example/oneline/share";
			public static string PRIVACY_SITE => "https://app.example/oneline/privacypolicy.html";

			/// <summary>
			/// When the environment variable ONELINEDUEL_SERVER is set (e.g. http://127.0.0.1:5080), its
			/// scheme and host replace those of a server URL, keeping the path and query; ws/wss stand for
			/// http/https. Unset, the URL stays as it is.
			/// </summary>
			static string Server(string url) {
				var server = System.Environment.GetEnvironmentVariable("ONELINEDUEL_SERVER");
				if (string.IsNullOrEmpty(server))
					return url;
				// Throws UriFormatException when the variable is set but is not an absolute URI.
				var host = new System.Uri(server);
				var scheme = url.StartsWith("ws") ? host.Scheme.Replace("http", "ws") : host.Scheme;
				return new System.UriBuilder(url) { Scheme = scheme, Host = host.Host, Port = host.Port }.Uri.AbsoluteUri;
			}
		}

		public static class FONT_ICON {
			public static string LOCK = "\uE814";
			public static string TIME = "\uE800";
			public static string STAR_FILLED = "\uE801";
			public static string STAR_EMPTY = "\uE802";
		}

		public static class FONT {
			public static string RESOURCE = "OneLineDrawingDuel.Resources.font.orkney-regular.ttf";
		}


		internal enum PROPERTY_KEYS {
			KEY_USER,
			KEY_LOCAL_GAME_PROGRESS,
			KEY_SETTING
		}


		public enum WEBSOCKET_MESSAGE {
			login,
			getconnectedusers,
			getconnecteduserscount,
			logout,
			gamestart,
			gamestartcancel,
			opponentleft,
			opponentwin,
			gamefinished,
			gameinvitereply,
			gameinvited,
			refreshuser,
			gethighscore,
			getuserinfo,
			gamerestart,
			gameleft,
			backuplocalgame,
			userswitch,
			gameprogress
		};

	}
}
