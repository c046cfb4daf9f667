/*
 * Holds the points of a drawing and maps a touch position to the first listed point inside a
 * square of half-width radius.
 */
using System;
using System.Collections.Generic;

#pragma warning disable CS1591

namespace OneLineDrawingDuel
{
	public class Points
	{
		private List<Point> _points = new List<Point>(16);
		public List<Point> List
		{
			get { return _points; }
		}

		public Points(){}

		public Points(List<Point> points)
		{
			_points = points;
		}

		public void Add(Point p)
		{
			_points.Add(p);
		}

		public Point this[int pos]
		{
			get { return _points[pos]; }
		}

		public Point Find(int x, int y, int radius)
		{
			foreach (var p in _points)
			{
				// The bounds are strict: with radius 35, a point at (100,100) matches (134,70) but
				// not (135,100).
				if (Math.Abs(p.X - x) < radius && Math.Abs(p.Y - y) < radius)
				{
					return p;
				}
			}
			return null;
		}
	}
}
