namespace OneLineDrawingDuel
{
	/// <summary>
	/// Edge between 2 points
	/// </summary>
	public class Edge
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="a">Point 1</param>
		/// <param name="b">Point 2</param>
		public Edge (Point a, Point b)
		{
			A = a;
			B = b;
		}

		/// <summary>
		/// Start point
		/// </summary>
		public Point A { get; set; }
		/// <summary>
		/// End position
		/// </summary>
		public Point B { get; set; }
	}
}
