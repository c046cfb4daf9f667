/*
 * Holds the edges of a drawing and finds the edge joining two points in either direction,
 * comparing points by reference, so only the same Point instances match.
 */
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS1591

namespace OneLineDrawingDuel
{
	public class Edges
	{
		private List<Edge> _edges = new List<Edge>(16);
		public List<Edge> List
		{
			get { return _edges; }
		}

		public Edges(){}

		public Edges(List<Edge> edges)
		{
			_edges = edges;
		}

		public void Add(Edge e)
		{
			_edges.Add(e);
		}

		public Edge Find(Point p1, Point p2)
		{
			return _edges.FirstOrDefault((edge) => ((edge.A == p1 && edge.B == p2) || (edge.A == p2 && edge.B == p1)));
		}
	}
}
