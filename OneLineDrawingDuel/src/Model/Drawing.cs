/*
 * Holds a playable drawing: its points and edges, the grid size, and the points and edges the
 * player has traced so far. InitFromJSON refills an existing instance while FromJSON and
 * FromJSONDrawing build a new one; both add points before edges because edges are built from point
 * indexes. CoordsToPixel maps grid coordinates to pixels and caches the size it last used.
 */
using Newtonsoft.Json;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace OneLineDrawingDuel.Model
{
    public class Drawing
    {
        /// <summary>
        /// Last width and height used by CoordsToPixel; null forces the next call to recompute.
        /// </summary>
        private Tuple<int, int> _coordsToPixelDone = null;

        public Points Points { get; set; } = new Points();
        public Edges Edges { get; set; } = new Edges();

        public int MatrixSize { get; set; }

        public List<Point> PointsSolved { get; } = new List<Point>(8);

        public List<Edge> EdgesSolved { get; } = new List<Edge>(8);

        /// <summary>
        /// True once every edge is traced; with no edges it is already true after Reset.
        /// </summary>
        public bool IsWin { get { return EdgesSolved.Count == Edges.List.Count; } }

        public void Reset()
        {
            PointsSolved.Clear();
            EdgesSolved.Clear();
        }

        public bool CoordsToPixel(int width, int height)
        {
            bool ret = false;

            if (_coordsToPixelDone == null
                || _coordsToPixelDone.Item1 != width
                || _coordsToPixelDone.Item2 != height)
            {
                // Integer division runs first: width 1000 and MatrixSize 4 gives 250, then 200 per
                // cell. Points fill 80% with a 10% margin, so XOrig 0 maps to 0+100+100 = 200 and
                // XOrig 3 to 800, and Radius becomes 80. A MatrixSize of 0 throws here.
                int pointWidth = (int) (width / MatrixSize * 0.8);
                int pointHeight = (int) (height / MatrixSize * 0.8);

                foreach (var point in Points.List)
                {
                    point.X = point.XOrig * pointWidth + pointWidth / 2 + (int) (width * 0.1);
                    point.Y = point.YOrig * pointHeight + pointHeight / 2 + (int) (height * 0.1);
                }

                Point.Radius = System.Convert.ToInt32(width * 0.8 / MatrixSize * 0.8 / 2);
                _coordsToPixelDone = new Tuple<int, int>(width, height);
                ret = true;
            }

            // True only when coordinates were recalculated; a repeat call with the same size
            // changes nothing.
            return ret;
        }

        public void InitFromJSON(string jsonDrawing)
        {
            Reset();
            Edges.List.Clear();
            Points.List.Clear();
            // Clearing the cache makes the next CoordsToPixel place the new points even at an
            // unchanged size.
            _coordsToPixelDone = null;

            JSON.Drawing item = JsonConvert.DeserializeObject<JSON.Drawing>(jsonDrawing);

            MatrixSize = item.matrix;

            foreach (var coord in item.points)
            {
                Points.Add(new Point(coord.x, coord.y));
            }

            foreach (var coordIndex in item.edges)
            {
                // Edges hold the point objects looked up by index, so both indexes must fall
                // inside the points just added.
                Edges.Add(new Edge(Points[coordIndex.a], Points[coordIndex.b]));
            }
        }

        public static Drawing FromJSON(string jsonDrawing)
        {
            return FromJSONDrawing(JsonConvert.DeserializeObject<JSON.Drawing>(jsonDrawing));
        }

        public static Drawing FromJSONDrawing(JSON.Drawing jsonDrawing)
        {
            Drawing drawing = new Drawing();
            drawing.MatrixSize = jsonDrawing.matrix;

            foreach (var coord in jsonDrawing.points)
            {
                drawing.Points.Add(new Point(coord.x, coord.y));
            }

            foreach (var coordIndex in jsonDrawing.edges)
            {
                drawing.Edges.Add(new Edge(drawing.Points[coordIndex.a], drawing.Points[coordIndex.b]));
            }

            return drawing;
        }

        /// <summary>
        /// Drops the last solved point and the last solved edge independently; an empty list is
        /// left as it is.
        /// </summary>
        internal void Undo()
        {
            if (PointsSolved.Count > 0)
                PointsSolved.RemoveAt(PointsSolved.Count - 1);

            if (EdgesSolved.Count > 0)
                EdgesSolved.RemoveAt(EdgesSolved.Count - 1);
        }
    }
}
