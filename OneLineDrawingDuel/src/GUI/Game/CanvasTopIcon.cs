/*
 * Draws a player badge on a SkiaSharp canvas: an avatar picture picked by Icon, a smaller flag
 * picture overlapping the avatar's left edge, the player name and a progress bar below them. When
 * Empty is set, it draws a centred level text instead, with an optional clock icon and record
 * text. PaintSurface does all the drawing. InvalidateProgress sets a one-shot flag so the next
 * paint skips clearing and redraws only the bar, and a finally block resets that flag after every
 * paint. TopPosition switches the vertical placement of avatar, name and bar between two layouts.
 */
using System;
using System.IO;
using OneLineDrawingDuel.Resources;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using static OneLineDrawingDuel.Model.Const;
using static OneLineDrawingDuel.Model.Colors;

namespace OneLineDrawingDuel.GUI.Game
{
    internal class CanvasTopIcon : CanvasBase
    {
        /// <summary>
        /// Selects the embedded avatar resource; values outside 1..ICON_COUNT are ignored and the
        /// previous value stays, so the resource name built in PaintSurface always uses a number in
        /// that range.
        /// </summary>
        private int _icon = 1;
        public int Icon
        {
            get
            {
                return _icon;
            }

            set
            {
                if (value >= 1 && value <= ICON_COUNT)
                {
                    _icon = value;
                }
            }
        }

        /// <summary>
        /// Selects the embedded flag resource; out-of-range values are dropped the same way as for
        /// Icon, keeping the last valid number.
        /// </summary>
        private int _flag = 1;
        public int Flag
        {
            get
            {
                return _flag;
            }

            set
            {
                if (value >= 1 && value <= FLAG_COUNT)
                {
                    _flag = value;
                }
            }
        }

        private string _name = AppResource.IDS_ANONYM;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // An empty string falls back to the anonymous label; anything longer is cut to its
                // first 10 characters, e.g. a 13-character name keeps only characters 0 to 9.
                if (value.Length > 0)
                {
                    if (value.Length > 10)
                    {
                        _name = value.Substring(0, 10);
                    }
                    else
                    {
                        _name = value;
                    }
                }
                else
                {
                    _name = AppResource.IDS_ANONYM;
                }
            }
        }

        public string LevelText { get; set; } = "";

        public string RecordText { get; set; } = "";

        /// <summary>
        /// When true, PaintSurface draws the level/record view and returns before the avatar and
        /// progress bar.
        /// </summary>
        public bool Empty { get; set; }

        /// <summary>
        /// Chooses the green clock and green text when true, the red ones otherwise.
        /// </summary>
        public bool Record { get; set; }

        public bool TopPosition { get; set; } = true;

        /// <summary>
        /// One-shot flag set by InvalidateProgress and cleared at the end of every paint, so only
        /// the paint that directly follows it skips the full redraw.
        /// </summary>
        private bool _paintProgressOnly;

        /// <summary>
        /// Fill percentage for the bar, kept within 0..100 by PercentProgress.
        /// </summary>
        private int _percent;

        internal CanvasTopIcon(SKCanvasView canvasView, bool topPosition) : base(canvasView)
        {
            TopPosition = topPosition;
        }
        internal void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                if (Empty)
                {
                    canvas.Clear();
                    if (LevelText.Length > 0)
                    {
                        using (SKPaint paint = new SKPaint())
                        {
                            // The typeface is read from the application's embedded font resource
                            // on every paint and disposed with the streams once the text is drawn.
                            using (Stream stream = Application.Current.GetType().Assembly.GetManifestResourceStream(FONT.RESOURCE))
                                using (SKManagedStream smStream = new SKManagedStream(stream))
                                    using (SKTypeface typeface = SKTypeface.FromStream(smStream))
                                    {
                                        paint.Typeface = typeface;
                                        paint.TextSize = SizeCalculator(100);
                                        paint.IsAntialias = true;
                                        paint.Color = BLUE_DARK.ToSKColor();
                                        paint.IsStroke = false;
                                        paint.FakeBoldText = true;
                                        paint.TextAlign = SKTextAlign.Center;
                                        SKRect bounds = SKRect.Empty;
                                        paint.MeasureText(LevelText, ref bounds);
                                        // Without record text, the baseline moves down by half the
                                        // text height so the level text sits vertically centred;
                                        // with record text, the baseline stays on the centre line
                                        // to leave room below.
                                        canvas.DrawText(LevelText, e.Info.Rect.MidX, e.Info.Rect.MidY + (RecordText.Length == 0 ? bounds.Height / 2 : 0), paint);
                                        if (RecordText.Length != 0)
                                        {
                                            paint.TextAlign = SKTextAlign.Left;
                                            paint.Color = (Record ? GREEN_DARK : RED_DARK).ToSKColor();
                                            SKSvg svg = new SKSvg();
                                            using (Stream svgStream = GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.clock_" + (Record ? "green" : "red") + ".svg"))
                                            {
                                                svg.Load(svgStream);
                                            }
                                            // The clock is scaled so its larger side is 15% of the
                                            // canvas height, e.g. a 400 px tall canvas and a 24x24
                                            // picture give h = 60 and scale = 2.5.
                                            float h = e.Info.Height * 0.15f;
                                            float max = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                                            float scale = h / max;
                                            SKMatrix svgMatrix = SKMatrix.MakeScale(scale, scale);
                                            // Places the clock left of centre by twice its scaled
                                            // width and below centre by 1.5 times its scaled
                                            // height.
                                            SKMatrix svgMatrixTrans = SKMatrix.MakeTranslation(e.Info.Rect.MidX - (svg.Picture.CullRect.Width * scale) * 2, e.Info.Rect.MidY + (svg.Picture.CullRect.Height * scale) * 1.5f);
                                            SKMatrix.PostConcat(ref svgMatrix, svgMatrixTrans);
                                            canvas.DrawPicture(svg.Picture, ref svgMatrix);
                                            // The record text is drawn at half the level size,
                                            // left-aligned from MidX, with its baseline one text
                                            // height below the clock's top edge.
                                            paint.TextSize /= 2;
                                            paint.MeasureText(RecordText, ref bounds);
                                            canvas.DrawText(RecordText, e.Info.Rect.MidX, e.Info.Rect.MidY + (svg.Picture.CullRect.Height * scale) * 1.5f + bounds.Height, paint);
                                        }
                                    }
                        }
                    }
                    return;
                }
                // In progress-only mode the avatar, flag and name from the previous paint are not
                // cleared or redrawn.
                if (!_paintProgressOnly)
                {
                    canvas.Clear();
                    SKSvg svg = new SKSvg();
                    using (Stream svgStream = GetType().Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.avatar.{0}.svg", Icon)))
                    {
                        svg.Load(svgStream);
                    }
                    // The avatar's larger side becomes 60% of the canvas's shorter side, e.g.
                    // 300x500 gives h = 180. The top layout shifts it down by h / 10 (18 px here),
                    // and offset centres it horizontally.
                    float h = Math.Min(e.Info.Width, e.Info.Height) * 0.6f;
                    float max = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    float scale = h / max;
                    SKMatrix svgMatrix = SKMatrix.MakeScale(scale, scale);
                    float offset = (e.Info.Width - (svg.Picture.CullRect.Width * scale)) / 2f;
                    SKMatrix svgMatrixTrans = SKMatrix.MakeTranslation(offset, TopPosition ? h / 10f : 0);
                    SKMatrix.PostConcat(ref svgMatrix, svgMatrixTrans);
                    canvas.DrawPicture(svg.Picture, ref svgMatrix);

                    svg = new SKSvg();
                    using (Stream svgStream = GetType().Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.flag.{0}.svg", Flag)))
                    {
                        svg.Load(svgStream);
                    }
                    max = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    scale = h / max;
                    // The flag is a quarter of the avatar's size. The translation puts the flag's
                    // horizontal centre on the avatar's left edge, at the same vertical offset.
                    scale /= 4;
                    svgMatrix = SKMatrix.MakeScale(scale, scale);
                    svgMatrixTrans = SKMatrix.MakeTranslation(offset - (svg.Picture.CullRect.Width * scale) / 2, TopPosition ? h / 10f : 0);
                    SKMatrix.PostConcat(ref svgMatrix, svgMatrixTrans);
                    canvas.DrawPicture(svg.Picture, ref svgMatrix);

                    using (SKPaint paint = new SKPaint())
                    {
                        using (Stream stream = Application.Current.GetType().Assembly.GetManifestResourceStream(FONT.RESOURCE))
                            using (SKManagedStream smStream = new SKManagedStream(stream))
                                using (SKTypeface typeface = SKTypeface.FromStream(smStream))
                                {
                                    paint.Typeface = typeface;
                                    paint.TextSize = SizeCalculator(36);
                                    paint.IsAntialias = true;
                                    paint.Color = BLUE_DARK.ToSKColor();
                                    paint.IsStroke = false;
                                    paint.FakeBoldText = true;
                                    paint.TextAlign = SKTextAlign.Center;
                                    // The name baseline sits at 85% of the height in the top
                                    // layout and at 75% otherwise.
                                    canvas.DrawText(Name, e.Info.Rect.MidX, e.Info.Rect.Height * (TopPosition ? 0.85f : 0.75f), paint);
                                }
                    }
                }
                using (SKPaint paint = new SKPaint())
                {
                    paint.Color = BACKGROUND_POPUP.ToSKColor();
                    SKRect rc = e.Info.Rect;
                    // The bar spans 90% to 100% of the height in the top layout and 80% to 90%
                    // otherwise, covering the middle three fifths of the width. For a width of
                    // 500, it runs from 100 to 400.
                    rc.Top = e.Info.Rect.Height * (TopPosition ? 0.9f : 0.8f);
                    rc.Bottom = e.Info.Rect.Height - (TopPosition ? 0 : e.Info.Rect.Height * 0.1f);
                    rc.Left += e.Info.Rect.Width / 5f;
                    rc.Right -= e.Info.Rect.Width / 5f;
                    canvas.DrawRect(rc, paint);
                    paint.Color = Color.DarkGreen.ToSKColor();
                    // The green fill covers the same rect cut to the percentage, e.g. 40% of a 300
                    // px bar gives 120 px starting at the left edge.
                    rc.Right = rc.Left + _percent / 100f * rc.Width;
                    canvas.DrawRect(rc, paint);
                }
            }
            finally
            {
                // Reset in finally so a paint that throws still returns the next paint to a full
                // redraw.
                _paintProgressOnly = false;
            }
        }

        public int PercentProgress
        {
            set
            {
                // Clamps the input, e.g. 150 becomes 100 and -5 becomes 0.
                _percent = Math.Min(Math.Max(value, 0), 100);
            }
        }

        internal void InvalidateProgress(int percent)
        {
            // The flag and percentage must be set before Invalidate so the paint it triggers draws
            // only the updated bar.
            _paintProgressOnly = true;
            PercentProgress = percent;
            Invalidate();
        }
    }
}
