/*
 * Deserialization shape for one level: grid size, point coordinates, and edges given as pairs of
 * point indexes.
 */
using System.Collections.Generic;

namespace OneLineDrawingDuel.JSON
{
    public class Drawing
    {
        public int matrix { get; set; }

        public List<Point> points { get; set; } = new List<Point>(8);

        public List<Edge> edges { get; set; } = new List<Edge>(8);
    }
}
