namespace OneLineDrawingDuel.Model {
	public class Const {
		public static string EMAIL_SUPPORT { get { return "support@app.example"; } }
		/// <summary>
		/// Round length, used as the duel time limit.
		/// </summary>
		public static int ROUND_TIME { get { return 99; } }
		public static int ICON_COUNT { get { return 156; } }
		public static int FLAG_COUNT { get { return 264; } }

		public static class URL {
			public static string VELREVIO_WS_SERVER => "wss://app.example/oneline/HTTPHandler.ashx";
			public static string INFO_SERVER => "https://onedrive.live.com/download?cid=YOUR_CID&resid=YOUR_RESID&authkey=YOUR_AUTHKEY";
			public static string MINVER_SERVER => "https://app.example/oneline/minver.json";
			public static string SHARE_SITE => "https://app.example/oneline/share";
			public static string PRIVACY_SITE => "https://app.example/oneline/privacypolicy.html";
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


		/// <summary>
		/// Names of the keys for persisted user, progress and settings data; renaming a member
		/// changes its key.
		/// </summary>
		internal enum PROPERTY_KEYS {
			KEY_USER,
			KEY_LOCAL_GAME_PROGRESS,
			KEY_SETTING
		}


		/// <summary>
		/// Member names are lower-case because they match the websocket message names; renaming one
		/// changes what is sent or matched.
		/// </summary>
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
