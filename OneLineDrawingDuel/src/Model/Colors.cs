/*
 * Supplies the app's fixed palette plus a three-shade theme (light, dark, medium) that can be
 * cycled. The static constructor fills the shade dictionary for theme 0. NextTheme advances
 * CurrentTheme and refills the dictionary, and GetColor reads from it, so GetColor's results
 * change after each NextTheme. Each fixed property builds a new Color from its hex string on every
 * access.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace OneLineDrawingDuel.Model {
	public static class Colors {
		public enum COLOR {
			DARK,
			LIGHT,
			MEDIUM
		}

		private static Dictionary<COLOR, Color> _colors;

		public static Color BACKGROUND { get { return Color.FromHex("A68B80"); } }
		public static Color BACKGROUND_POPUP { get { return Color.FromHex("B4BCBE"); } }
		public static Color BLUE_DARK { get { return Color.FromHex("2B3849"); } }
		public static Color BLUE_LIGHT { get { return Color.FromHex("3C4C63"); } }
		public static Color BUTTON_COLOR { get { return Color.FromHex("E3EBF2"); } }
		public static Color RED_DARK { get { return Color.FromHex("C76769"); } }
		public static Color YELLOW { get { return Color.FromHex("E8AF10"); } }
		public static Color GAME_MENU_BACKGROUND { get { return Color.FromHex("E1E8EA"); } }
		public static Color GREEN_DARK { get { return Color.DarkGreen; } }
		public static Color TEXT_RED_LIGHT { get { return Color.FromHex("F2A3A5"); } }
		public static Color TEXT_GREY { get { return Color.FromHex("9E9E9E"); } }
		private static int THEME_COUNT => 7;

		public static bool LightTheme => true;

		static Colors() {
			_colors = new Dictionary<COLOR, Color>(2);
			LoadColors();
		}
				
		public static int CurrentTheme { get; private set; } = 0;

		/// <summary>
		/// Wraps at THEME_COUNT: from theme 6, the increment gives 7, which is at least 7, so the
		/// theme returns to 0.
		/// </summary>
		public static void NextTheme() {
			if(++CurrentTheme >= THEME_COUNT) {
				CurrentTheme = 0;
			}
			LoadColors();
		}

		/// <summary>
		/// Every branch writes all three COLOR keys, so GetColor finds any COLOR value after the
		/// static constructor has run.
		/// </summary>
		private static void LoadColors() {
			switch (CurrentTheme) {
				case 0:
					// orange 
					_colors[COLOR.LIGHT] = Color.FromHex("FF7F66");
					_colors[COLOR.DARK] = Color.FromHex("C12F16");
					_colors[COLOR.MEDIUM] = Color.FromHex("E9573E");
					break;
				case 1:
					// red
					_colors[COLOR.LIGHT] = Color.FromHex("E7D0D0");
					_colors[COLOR.DARK] = Color.FromHex("935657");
					_colors[COLOR.MEDIUM] = Color.FromHex("BD9393");
					break;
				case 2:
					// cyan
					_colors[COLOR.LIGHT] = Color.FromHex("D0E7E7");
					_colors[COLOR.DARK] = Color.FromHex("569392");
					_colors[COLOR.MEDIUM] = Color.FromHex("93BDBD");
					break;
				case 3:
					// green
					_colors[COLOR.LIGHT] = Color.FromHex("D0E7D3");
					_colors[COLOR.DARK] = Color.FromHex("56935D");
					_colors[COLOR.MEDIUM] = Color.FromHex("93BD99");
					break;
				case 4:
					// yellow
					_colors[COLOR.LIGHT] = Color.FromHex("E7E3D0");
					_colors[COLOR.DARK] = Color.FromHex("938956");
					_colors[COLOR.MEDIUM] = Color.FromHex("BDB793");
					break;
				case 5:
					// violet
					_colors[COLOR.LIGHT] = Color.FromHex("D6D0E7");
					_colors[COLOR.DARK] = Color.FromHex("665693");
					_colors[COLOR.MEDIUM] = Color.FromHex("9F93BD");
					break;
				case 6:
					// gray
					_colors[COLOR.LIGHT] = Color.FromHex("D4D4D4");
					_colors[COLOR.DARK] = Color.FromHex("616161");
					_colors[COLOR.MEDIUM] = Color.FromHex("9B9B9B");
					break;
				default:
					// black on white
					_colors[COLOR.LIGHT] = Color.White;
					_colors[COLOR.DARK] = Color.Black;
					_colors[COLOR.MEDIUM] = Color.Gray;
					break;
			}

			if (!LightTheme) {
				var l = _colors[COLOR.LIGHT];
				_colors[COLOR.LIGHT] = _colors[COLOR.DARK];
				_colors[COLOR.DARK] = l;
			}
		}

		/// <summary>
		/// Returns the shade for the current theme; the same argument can give a different Color
		/// after NextTheme.
		/// </summary>
		public static Color GetColor(COLOR color) {
			return _colors[color];
		}
	}
}
