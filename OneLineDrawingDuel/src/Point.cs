namespace OneLineDrawingDuel
{
	/// <summary>
	/// Point with int resolution
	/// </summary>
	public class Point
	{
		/// <summary>
		/// X position
		/// </summary>
		public int X { get; set; } = int.MinValue;

		/// <summary>
		/// Y position
		/// </summary>
		public int Y { get; set; } = int.MinValue;

		/// <summary>
		/// Original X position (not mutable)
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public int XOrig { get; } = int.MinValue;

		/// <summary>
		/// Original Y position (not mutable)
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public int YOrig { get; } = int.MinValue;

		/// <summary>
		/// Static Radius in pixels of all points. Used to identify touches near a point as hit.
		/// </summary>
		public static int Radius { get; set; } = 35;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="x">X position</param>
		/// <param name="y">Y position</param>
		public Point (int x, int y)
		{
			XOrig = X = x;
			YOrig = Y = y;
		}
	}
}
