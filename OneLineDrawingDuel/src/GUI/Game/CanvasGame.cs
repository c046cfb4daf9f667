/*
 * Renders a one-line drawing puzzle on a SkiaSharp canvas and turns touch input into a path
 * through its points. Touch appends to the Drawing's PointsSolved and EdgesSolved lists and calls
 * Invalidate, and PaintSurface then redraws everything from those lists. The callback supplies
 * game state (whether play is active, the game-over message, game type and times) and receives
 * Touch, Progress and Win notifications. Only one touch id is followed at a time, in _touchId,
 * while _lastTouchPoint holds the finger position for the dashed line. Drawing must be assigned
 * before touches are routed here: Touch reads it unconditionally, whereas PaintSurface skips
 * drawing when it is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace OneLineDrawingDuel.GUI.Game
{
    /// <summary>
    /// Chooses what DrawWinTextDetails shows under the win message: time and record for PRACTICE,
    /// score for DUEL.
    /// </summary>
    internal enum GAMETYPE
    {
        PRACTICE,
        DUEL
    }

    /// <summary>
    /// Supplies game state to the canvas and receives its events; when IsPlaying is false, touches
    /// do not change the path and the board is drawn dimmed.
    /// </summary>
    internal interface ICanvasGameCallback
    {
        bool IsPlaying { get; }
        string GameOverMessage { get; }
        Task Win();
        GAMETYPE GameType { get; }
        /// <summary>
        /// In practice this is treated as milliseconds and divided by 1000 for display; in duel it
        /// is printed unchanged as the score.
        /// </summary>
        int WinTime { get; }
        /// <summary>
        /// Compared for exact equality with WinTime to decide whether the practice result is shown
        /// as a new record.
        /// </summary>
        int RecordTime { get; }
        void Touch();
        void Progress(int percent);
    }

    class CanvasGame : CanvasBase
    {
        Drawing _drawing;
        ICanvasGameCallback _callback;
        internal Drawing Drawing { get => _drawing; set => _drawing = value; }
        /// <summary>
        /// Set true by a press, an enter or a tracked move, and set false only by the tracked
        /// release while playing; Reset leaves it unchanged.
        /// </summary>
        public bool IsDrawingInProgress { get; set; }

        /// <summary>
        /// Fill for points the path has not yet visited.
        /// </summary>
        private SKPaint _pointPaint = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        private SKPaint _pointPaintSolved = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        /// <summary>
        /// Its shader is replaced on every frame that has solved points, with a radial gradient
        /// centred on the last solved point.
        /// </summary>
        private SKPaint _pointPaintSolvedLast = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        /// <summary>
        /// Receives a per-point gradient shader for each solved point except the last, but only
        /// when the puzzle is won.
        /// </summary>
        private SKPaint _pointPaintSolvedAll = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor(),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        /// <summary>
        /// Stroke for unsolved edges; the widths set here are defaults that PaintSurface rescales
        /// to the point radius.
        /// </summary>
        private SKPaint _edgePaint = new SKPaint
        {
            Color = Color.FromRgb(208, 204, 217).ToSKColor(),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 20,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            IsAntialias = true
        };

        private SKPaint _edgePaintSolved = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.DARK).ToSKColor(),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 25,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            IsAntialias = true
        };

        /// <summary>
        /// Dashed stroke for the loose line from the last solved point to the finger.
        /// </summary>
        private SKPaint _edgePaintNoMatch = new SKPaint
        {
            Color = Colors.GetColor(Colors.COLOR.LIGHT).ToSKColor(),
            Style = SKPaintStyle.Stroke,
            PathEffect = SKPathEffect.CreateDash(new float[] { 20, 20 }, 20),
            StrokeWidth = 25,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            IsAntialias = true
        };

        /// <summary>
        /// A value of -1 means no touch is tracked; move and release events are acted on only when
        /// their id matches this one.
        /// </summary>
        long _touchId = -1;
        /// <summary>
        /// SKPoint.Empty means there is no finger line to draw.
        /// </summary>
        SKPoint _lastTouchPoint = SKPoint.Empty;

        internal CanvasGame(SKCanvasView canvasView, ICanvasGameCallback callback) : base(canvasView)
        {
            _callback = callback;
        }

        internal void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(Color.FromHex("FAFAFA").ToSKColor());

            if (_drawing == null)
            {
                return;
            }

            // When CoordsToPixel returns true, stroke widths and dash lengths are scaled by
            // Point.Radius/35. At radius 35 they stay 20 and 25; at radius 70 they become 40 and
            // 50.
            if (_drawing.CoordsToPixel(e.Info.Width, e.Info.Height))
            {
                _edgePaint.StrokeWidth = (int)(20 * (Point.Radius / 35.0));
                _edgePaintSolved.StrokeWidth = (int)(25 * (Point.Radius / 35.0));
                _edgePaintNoMatch.StrokeWidth = _edgePaintSolved.StrokeWidth = (int)(25 * (Point.Radius / 35.0));
                _edgePaintNoMatch.PathEffect = SKPathEffect.CreateDash(new float[] { (int)(20 * (Point.Radius / 35.0)), (int)(20 * (Point.Radius / 35.0)) }, (int)(20 * (Point.Radius / 35.0)));
            }

            // Draw all edges
            foreach (var edge in _drawing.Edges.List)
            {
                // Solved edges are skipped here so the thicker dark pass below draws them on top
                // without the grey stroke underneath.
                if (!_drawing.EdgesSolved.Contains(edge))
                {
                    canvas.DrawLine(edge.A.X, edge.A.Y, edge.B.X, edge.B.Y, _edgePaint);
                }
            }

            // Draw all solved edges
            foreach (var edgeSolved in _drawing.EdgesSolved)
            {
                canvas.DrawLine(edgeSolved.A.X, edgeSolved.A.Y, edgeSolved.B.X, edgeSolved.B.Y, _edgePaintSolved);
            }

            // Draw all points
            foreach (var point in _drawing.Points.List)
            {
                // Solved points are skipped here because they are drawn after the edges with their
                // own paints.
                if (!_drawing.PointsSolved.Contains(point))
                {
                    canvas.DrawCircle(new SKPoint(point.X, point.Y), Point.Radius, _pointPaint);
                }
            }

            // Gradient for last point
            if (_drawing.PointsSolved.Count > 0)
            {
                // The gradient runs from white at the centre to the medium colour at twice the
                // point radius, matching the size of the enlarged last-point circle.
                using (SKShader shader = SKShader.CreateRadialGradient(new SKPoint(_drawing.PointsSolved.Last().X, _drawing.PointsSolved.Last().Y),
                    Point.Radius * 2, new SKColor[] { SKColors.White, Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor() }, null, SKShaderTileMode.Clamp))
                {
                    _pointPaintSolvedLast.Shader = shader;
                }
            }

            // Draw solved points
            foreach (var point in _drawing.PointsSolved)
            {
                // The last solved point is drawn at double radius with the gradient paint, marking
                // where the line continues; the others use the plain solved fill.
                canvas.DrawCircle(new SKPoint(point.X, point.Y),
                    _drawing.PointsSolved.Last() == point ? Point.Radius * 2 : Point.Radius,
                    _drawing.PointsSolved.Last() == point ? _pointPaintSolvedLast : _pointPaintSolved);
            }

            // Draw line from current point
            if (_lastTouchPoint != SKPoint.Empty && _drawing.PointsSolved.Count > 0 && _callback.IsPlaying)
            {
                // Drawn only while playing, after a path has started and a finger position is
                // recorded.
                canvas.DrawLine(_drawing.PointsSolved.Last().X, _drawing.PointsSolved.Last().Y,
                    _lastTouchPoint.X, _lastTouchPoint.Y, _edgePaintNoMatch);
            }

            // Dim the board when not playing
            if (!_callback.IsPlaying)
            {
                using (SKPaint p = new SKPaint())
                {
                    // Channels of BLUE_LIGHT are scaled from the 0–1 range to bytes, and an alpha
                    // of 96 out of 255 leaves the board visible under the tint.
                    p.Color = new SKColor(
                        (byte)(Colors.BLUE_LIGHT.R * 255),
                        (byte)(Colors.BLUE_LIGHT.G * 255),
                        (byte)(Colors.BLUE_LIGHT.B * 255),
                        96
                    );
                    p.Style = SKPaintStyle.Fill;
                    canvas.DrawRect(0, 0, e.Info.Width, e.Info.Height, p);
                }
            }

            // Draw "WIN" or "LOSE"
            if (!string.IsNullOrEmpty(_callback.GameOverMessage))
            {
                using (SKPaint p = new SKPaint())
                {
                    // The font is read from an embedded resource on every frame that shows a
                    // game-over message; the streams and typeface are disposed when that block
                    // ends.
                    using (var stream = Application.Current.GetType().Assembly.GetManifestResourceStream(Model.Const.FONT.RESOURCE))
                    using (var skStream = new SKManagedStream(stream))
                    using (SKTypeface tf = SKTypeface.FromStream(skStream, 0))
                    {
                        p.Typeface = tf;
                        p.TextSize = SizeCalculator(128);
                        p.IsAntialias = true;
                        p.Color = Colors.BLUE_DARK.ToSKColor();
                        p.IsStroke = false;
                        p.FakeBoldText = true;
                        p.TextAlign = SKTextAlign.Center;

                        // A won drawing gets a single auto-fitted message plus details below it;
                        // otherwise the message is split into lines.
                        if (_drawing.IsWin)
                        {
                            foreach (var point in _drawing.PointsSolved)
                            {
                                // Every solved point except the last is redrawn with a
                                // white-centred gradient, since the last one already has its
                                // enlarged gradient.
                                if (_drawing.PointsSolved.Last() != point)
                                {
                                    using (SKShader shader = SKShader.CreateRadialGradient(new SKPoint(point.X, point.Y),
                                        Point.Radius, new SKColor[] { SKColors.White, Colors.GetColor(Colors.COLOR.MEDIUM).ToSKColor() }, null, SKShaderTileMode.Clamp))
                                    {
                                        _pointPaintSolvedAll.Shader = shader;
                                    }

                                    canvas.DrawCircle(new SKPoint(point.X, point.Y), Point.Radius, _pointPaintSolvedAll);
                                }
                            }

                            SKRect txtSize = SKRect.Empty;
                            p.MeasureText(_callback.GameOverMessage, ref txtSize);

                            // Dynamically adjust text size based on line length
                            while (txtSize.Width > e.Info.Width * 0.9)
                            {
                                // Shrinks the text by 5% per step until it is no wider than 90% of
                                // the canvas. For example, a 1200 px message on a 1000 px canvas
                                // takes about six steps: 1200→1140→1083→1029→977→929→882.
                                p.TextSize *= 0.95f;
                                p.MeasureText(_callback.GameOverMessage, ref txtSize);
                            }

                            // Centred horizontally, with its baseline at one third of the height;
                            // DrawWinTextDetails places its text below this.
                            canvas.DrawText(_callback.GameOverMessage, e.Info.Width / 2, e.Info.Height / 3, p);

                            DrawWinTextDetails(e, canvas, p);
                        }
                        else
                        {
                            // Break message in separate lines
                            string[] lines = _callback.GameOverMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                            SKRect txtSize = SKRect.Empty;
                            // Line spacing comes from the height of a fixed reference string
                            // rather than from the message lines, so the layout stays the same
                            // whatever text is shown.
                            p.MeasureText("YOU LOSE", ref txtSize);

                            // First line above the center of the display bounds
                            if (lines.Length > 0)
                            {
                                // The first line's baseline sits 1.5 reference heights above the
                                // vertical centre; lines after the second are never drawn.
                                canvas.DrawText(lines[0], e.Info.Width / 2, ((e.Info.Height / 2) - (txtSize.Height * 1.5f)), p);
                            }

                            // Second line in smaller font size below the center of the display bounds
                            if (lines.Length > 1)
                            {
                                // The second line is drawn at 60% of the size, with its baseline
                                // half a reference height below the centre.
                                p.TextSize = p.TextSize * 0.6f;
                                canvas.DrawText(lines[1], e.Info.Width / 2, ((e.Info.Height / 2) + (txtSize.Height * 0.5f)), p);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the result text under the win message using the paint PaintSurface already sized,
        /// and changes that paint's size in place. Practice shows the time, then either a
        /// new-record line with three stars or the stored record. Duel shows the score and three
        /// stars.
        /// </summary>
        private void DrawWinTextDetails(SKPaintSurfaceEventArgs e, SKCanvas canvas, SKPaint paint)
        {
            if (_callback.GameType == GAMETYPE.PRACTICE)
            {
                SKRect txtSize = SKRect.Empty;
                // The reference height is measured before the size is halved, so the baseline
                // below clears the full-size win message.
                paint.MeasureText("YOU WIN", ref txtSize);
                paint.TextSize /= 2;
                // Milliseconds are shown as seconds with two decimals: 12340 becomes 12.34, and
                // because the format has no leading zero, 500 becomes .50.
                string txt = AppResource.IDS_TIME + ": " + (_callback.WinTime / 1000.0)
                    .ToString("######.00");
                SKRect txtTimeSize = SKRect.Empty;
                paint.MeasureText(txt, ref txtTimeSize);

                // The baseline sits at half the height, or lower if the win message at one third
                // plus its height reaches past that. With a height of 900 this is max(450, 300 +
                // text height).
                float y = Math.Max(e.Info.Height / 2, (e.Info.Height / 3) + txtSize.Height);

                canvas.DrawText(txt,
                        e.Info.Width / 2, y, paint);

                // Exact equality with the stored record counts as a new record.
                if (_callback.WinTime == _callback.RecordTime)
                {
                    // Half size × 1.5 leaves the record line at 75% of the win message size.
                    paint.TextSize *= 1.5f;
                    canvas.DrawText(AppResource.IDS_NEW_RECORD.ToUpperInvariant() ?? "",
                        e.Info.Width / 2, y + (txtTimeSize.Height * 2), paint);

                    // The time string is re-measured at the larger size, so the star scale and row
                    // offset follow it.
                    paint.MeasureText(txt, ref txtTimeSize);

                    SKSvg svg = new SKSvg();
                    using (Stream stream = GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.star.svg"))
                    {
                        svg.Load(stream);
                    }
                    float svgSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    // The star's larger side is scaled to 3.5 heights of the re-measured text.
                    float scale = (txtTimeSize.Height * 3.5f) / svgSize;

                    var matrix1 = SKMatrix.MakeScale(scale, scale);
                    // All three stars sit on one row 4 text heights below the baseline: the first
                    // ends at 30% of the width, the second is centred, and the third starts at
                    // 70%.
                    var matrix2 = SKMatrix.MakeTranslation((e.Info.Width * 0.3f) - (svg.Picture.CullRect.Width * scale), y + (txtTimeSize.Height * 4));
                    // PostConcat applies the scale first and then the translation, so the offsets
                    // are in canvas pixels.
                    SKMatrix.PostConcat(ref matrix1, matrix2);
                    canvas.DrawPicture(svg.Picture, ref matrix1);

                    matrix1 = SKMatrix.MakeScale(scale, scale);
                    matrix2 = SKMatrix.MakeTranslation((e.Info.Width * 0.5f) - ((svg.Picture.CullRect.Width * scale) / 2), y + (txtTimeSize.Height * 4));
                    SKMatrix.PostConcat(ref matrix1, matrix2);
                    canvas.DrawPicture(svg.Picture, ref matrix1);

                    matrix1 = SKMatrix.MakeScale(scale, scale);
                    matrix2 = SKMatrix.MakeTranslation(e.Info.Width * 0.7f, y + (txtTimeSize.Height * 4));
                    SKMatrix.PostConcat(ref matrix1, matrix2);
                    canvas.DrawPicture(svg.Picture, ref matrix1);
                }
                else
                {
                    // When the time is not a record, the stored record is shown two text heights
                    // below in the same seconds format.
                    canvas.DrawText(AppResource.IDS_RECORD + ": " + (_callback.RecordTime / 1000.0)
                    .ToString("######.00"), e.Info.Width / 2, y + (txtTimeSize.Height * 2), paint);
                }
            }
            else
            {
                SKRect txtSize = SKRect.Empty;
                paint.MeasureText("YOU WIN", ref txtSize);
                // In duel the detail text is two thirds of the win message size.
                paint.TextSize /= 1.5f;
                var text = string.Format("{0}: {1}", AppResource.IDS_SCORE, _callback.WinTime);
                SKRect txtTimeSize = SKRect.Empty;
                paint.MeasureText(text, ref txtTimeSize);

                float y = Math.Max(e.Info.Height / 2, (e.Info.Height / 3) + txtSize.Height);

                canvas.DrawText(text, e.Info.Width / 2, y, paint);

                SKSvg svg = new SKSvg();
                using (Stream stream = GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.star.svg"))
                {
                    svg.Load(stream);
                }
                float svgSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                // Duel stars are 3 text heights tall and sit on a row 2.5 text heights below the
                // score.
                float scale = (txtTimeSize.Height * 3) / svgSize;

                var matrix1 = SKMatrix.MakeScale(scale, scale);
                var matrix2 = SKMatrix.MakeTranslation((e.Info.Width * 0.3f) - (svg.Picture.CullRect.Width * scale), y + (txtTimeSize.Height * 2.5f));
                SKMatrix.PostConcat(ref matrix1, matrix2);
                canvas.DrawPicture(svg.Picture, ref matrix1);

                matrix1 = SKMatrix.MakeScale(scale, scale);
                matrix2 = SKMatrix.MakeTranslation((e.Info.Width * 0.5f) - ((svg.Picture.CullRect.Width * scale) / 2), y + (txtTimeSize.Height * 2.5f));
                SKMatrix.PostConcat(ref matrix1, matrix2);
                canvas.DrawPicture(svg.Picture, ref matrix1);

                matrix1 = SKMatrix.MakeScale(scale, scale);
                matrix2 = SKMatrix.MakeTranslation(e.Info.Width * 0.7f, y + (txtTimeSize.Height * 2.5f));
                SKMatrix.PostConcat(ref matrix1, matrix2);
                canvas.DrawPicture(svg.Picture, ref matrix1);
            }
        }

        /// <summary>
        /// Handles press/enter, move and release for a single tracked touch id. The event is marked
        /// handled and the callback's Touch is called at the end of every event, including ignored
        /// ones.
        /// </summary>
        internal void Touch(object sender, SKTouchEventArgs e)
        {
            if (e.ActionType == SKTouchAction.Pressed
                    || e.ActionType == SKTouchAction.Entered)
            {
                IsDrawingInProgress = true;

                // The first touch must land within 1.5 radii of a point to start the path; that
                // point becomes the first solved point, with no edge yet.
                if (_drawing.PointsSolved.Count == 0  && _callback.IsPlaying)
                {
                    var p = _drawing.Points.Find((int)(e.Location.X), (int)(e.Location.Y), (int)(Point.Radius * 1.5));
                    if (p != null)
                    {
                        _touchId = e.Id;
                        _lastTouchPoint = SKPoint.Empty;
                        if (_drawing.PointsSolved.Count == 0)
                        {
                            _drawing.PointsSolved.Add(p);
                            Invalidate();
                            // The sound is passed the solved edge count, which is 0 for the
                            // starting point.
                            Audio.Instance.PlayMoveSound(_drawing.EdgesSolved.Count);
                            Vibrator.Vibrate(25);
                        }
                    }
                }
                else if (_callback.IsPlaying && _touchId == -1)
                {
                    // Once a path exists, a new press only claims the touch, if none is tracked,
                    // and records the finger position for the dashed line.
                    _lastTouchPoint = e.Location;
                    _touchId = e.Id;
                    Invalidate();
                }
            }
            else if (e.ActionType == SKTouchAction.Moved && _touchId == e.Id)
            {
                IsDrawingInProgress = true;

                if (_drawing.PointsSolved.Count > 0  && _callback.IsPlaying)
                {
                    var p1 = _drawing.PointsSolved.Last();
                    var p2 = _drawing.Points.Find((int)(e.Location.X), (int)(e.Location.Y), (int)(Point.Radius * 1.5));
                    if (p2 != null)
                    {
                        // A move extends the path only when the found point is joined to the last
                        // solved point by an unused edge; revisiting a point is allowed, reusing
                        // an edge is not.
                        var edge = _drawing.Edges.Find(p1, p2);
                        if (edge != null && !_drawing.EdgesSolved.Contains(edge))
                        {
                            _drawing.EdgesSolved.Add(edge);
                            _drawing.PointsSolved.Add(p2);

                            ReportProgress();

                            Audio.Instance.PlayMoveSound(_drawing.EdgesSolved.Count);
                            Vibrator.Vibrate(25);
                        }
                        // The finger line is cleared whenever the finger is over a point, even
                        // when no edge was added.
                        _lastTouchPoint = SKPoint.Empty;
                        Invalidate();

                        // Winning is checked after every move that lands on a point, including
                        // moves that added no edge.
                        if (_drawing.IsWin)
                        {
                            _callback.Win();
                        }
                    }
                    else
                    {
                        // Between points, the dashed line follows the finger.
                        _lastTouchPoint = e.Location;
                        Invalidate();
                    }
                }
            }
            else if (e.ActionType == SKTouchAction.Released && _touchId == e.Id  && _callback.IsPlaying)
            {
                // A release resets tracking only while playing; otherwise _touchId keeps its
                // value.
                IsDrawingInProgress = false;
                _touchId = -1;
                _lastTouchPoint = SKPoint.Empty;
                Invalidate();
            }
            e.Handled = true;
            _callback.Touch();
        }

        /// <summary>
        /// Clears touch tracking and the finger line only; the Drawing's solved lists and
        /// IsDrawingInProgress are left as they are.
        /// </summary>
        internal void Reset()
        {
            _lastTouchPoint = SKPoint.Empty;
            _touchId = -1;
        }

        internal void ReportProgress()
        {
            // Reports the rounded percentage of edges solved. For example, 3 of 8 gives 37.5,
            // which becomes 38; Math.Round rounds halves to even, so 1 of 8 (12.5) becomes 12.
            _callback.Progress((int)Math.Round(100.0 * _drawing.EdgesSolved.Count / _drawing.Edges.List.Count));
        }
    }
}
