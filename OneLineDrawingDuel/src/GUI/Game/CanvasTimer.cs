/*
 * Draws the callback's time string on a SkiaSharp canvas with a font sized to fit. The paint and
 * its embedded font are created on the first paint. The font size and text position are recomputed
 * only on the first paint or when the string length or canvas size changes, and are cached in
 * fields between frames.
 */
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Game
{
    internal interface ICanvasTimerCallback
    {
        string Time { get; }
    }

    class CanvasTimer : CanvasBase
    {
        ICanvasTimerCallback _callback;
        SKPaint _paint;
        /// <summary>
        /// A value of 1 marks that no fitted size has been computed yet.
        /// </summary>
        float _fontSize = 1;
        int _stringLength = 1;
        float _textX = 1;
        float _textY = 1;
        SKSizeI _lastSize = SKSizeI.Empty;

        internal CanvasTimer(SKCanvasView canvasView, ICanvasTimerCallback callback) : base(canvasView)
        {
            _callback = callback;
        }

        internal void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();

            if (_paint == null)
            {
                _paint = new SKPaint();
                using (var stream = Application.Current.GetType().Assembly.GetManifestResourceStream(Model.Const.FONT.RESOURCE))
                using (var skStream = new SKManagedStream(stream))
                using (SKTypeface tf = SKTypeface.FromStream(skStream, 0))
                {
                    _paint.Typeface = tf;
                    _paint.TextSize = _fontSize;
                    _paint.IsAntialias = true;
                    _paint.Color = Colors.BLUE_DARK.ToSKColor();
                    _paint.IsStroke = false;
                    _paint.FakeBoldText = true;
                    _paint.TextAlign = SKTextAlign.Left;
                }
            }

            string time = _callback.Time;
            SKRect txtSize = SKRect.Empty;

            if (_fontSize == 1 || _stringLength != time.Length || (e.Info.Rect.Size != _lastSize))
            {
                _paint.TextSize = 48;
                // Fitting uses a string of '4' characters of the same length, so digit changes
                // alone do not trigger a resize.
                string checkStr = new string('4', time.Length);
                while (true)
                {
                    _paint.MeasureText(checkStr, ref txtSize);
                    if ((txtSize.Height > (e.Info.Height * 0.8)))
                    {
                        break;
                    }
                    if ((txtSize.Width > (e.Info.Width * 0.8)) || txtSize.Height == 0 || txtSize.Width == 0)
                    {
                        break;
                    }
                    // The size grows by 5% per step from 48 until the text is taller or wider than
                    // 80% of the canvas; a zero-size measurement also stops the loop.
                    _paint.TextSize = _paint.TextSize * 1.05f;
                }

                _stringLength = time.Length;
                _fontSize = _paint.TextSize;
                // X leaves a gap of one tenth of the text width before the right edge. Y is the
                // baseline that centres the text vertically: a height of 100 with text 60 tall
                // gives 20 + 60 = 80.
                _textX = e.Info.Width - (txtSize.Width * 1.1f);
                _textY = (e.Info.Height - txtSize.Height) / 2 + txtSize.Height;
                _lastSize = e.Info.Rect.Size;
            }

            _paint.MeasureText(time, ref txtSize);

            canvas.DrawText(time, _textX, _textY, _paint);
        }
    }
}
