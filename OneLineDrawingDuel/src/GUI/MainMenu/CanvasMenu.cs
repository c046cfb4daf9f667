/*
 * Draws the main menu on a SkiaSharp canvas and turns presses on it into menu actions through a
 * callback. Each paint clears the background and draws a field of blurred dots whose random
 * positions are generated on the first paint and then reused. It then draws four labels, each on a
 * ribbon, at fixed percentages of the canvas height. Finally it shows either the online user count
 * or a no-connection icon. Touch splits the canvas into horizontal bands that roughly surround
 * those labels, so the layout and the hit zones have to be changed together.
 */
using OneLineDrawingDuel.Model;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using System.IO;

namespace OneLineDrawingDuel.GUI.MainMenu
{
    class CanvasMenu : CanvasBase
    {
        internal Drawing Drawing { set => _drawing = value; }

        private Drawing _drawing = null;

        private ICanvasMenuCallback MenuCallback;

        /// <summary>
        /// Each entry stores a dot centre in X and Y and its radius in Z. The list is built from
        /// the size of the first painted surface, so a later resize keeps the old positions.
        /// </summary>
        private List<SKPoint3> _circles;

        /// <summary>
        /// The dark fill is used for the ribbon tails, and the light fill below it for the ribbon
        /// body.
        /// </summary>
        private SKPaint _menuFillDarkPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Colors.BLUE_DARK.ToSKColor()
        };
        private SKPaint _menuFillLightPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Colors.BLUE_LIGHT.ToSKColor()
        };

        internal CanvasMenu(ICanvasMenuCallback callback, SKCanvasView canvasView) : base(canvasView) 
        {
            MenuCallback = callback;
        }

        /// <summary>
        /// Draws a blurred, translucent shadow of the rectangle and then the light body over it.
        /// When sides is true, it also draws a notched tail polygon at each end. All tail
        /// coordinates are multiples of the rectangle height, so the tails scale with the ribbon's
        /// thickness. For example, a height of 100 gives a left tail spanning x from -60 to +30
        /// relative to rect.Left.
        /// </summary>
        private void DrawMenuRibbon(SKRect rect, SKCanvas canvas, bool sides)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Xamarin.Forms.Color.FromRgba(22, 22, 22, 100).ToSKColor();
                paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, SKMaskFilter.ConvertRadiusToSigma(20));
                if (sides)
                {
                    using (SKPath skPath = new SKPath())
                    {
                        skPath.FillType = SKPathFillType.Winding;
                        // The outline is built in rectangle-local units. Negative x values reach
                        // out past the ribbon's left edge, and the notch point at -0.3 gives the
                        // tail its cut end.
                        skPath.MoveTo(-0.6f * rect.Height, 0.4f * rect.Height);
                        skPath.LineTo(-0.1f * rect.Height, 0.4f * rect.Height);
                        skPath.LineTo(-0.1f * rect.Height, 1.1f * rect.Height);
                        skPath.LineTo(0.3f * rect.Height, 1.1f * rect.Height);
                        skPath.LineTo(0.3f * rect.Height, 1.43f * rect.Height);
                        skPath.LineTo(-0.6f * rect.Height, 1.43f * rect.Height);
                        skPath.LineTo(-0.3f * rect.Height, 0.915f * rect.Height);
                        skPath.Close();

                        // Moves the outline to the ribbon's top-left corner and fills it as the
                        // left tail.
                        skPath.Transform(SKMatrix.MakeTranslation(rect.Left, rect.Top));
                        canvas.DrawPath(skPath, _menuFillDarkPaint);

                        // Mirrors the left tail onto the right end. The three transforms undo the
                        // horizontal shift, flip across x = 0 and then move to rect.Right. A local
                        // x of -0.6 × height therefore lands 0.6 × height to the right of
                        // rect.Right.
                        skPath.Transform(SKMatrix.MakeTranslation(rect.Left * -1, 0));
                        skPath.Transform(SKMatrix.MakeScale(-1, 1));
                        skPath.Transform(SKMatrix.MakeTranslation(rect.Right, 0));
                        canvas.DrawPath(skPath, paint);
                        canvas.DrawPath(skPath, _menuFillDarkPaint);
                    }
                }
                // The shadow rectangle is drawn before the light body, which covers its centre, so
                // only the blurred fringe remains visible.
                canvas.DrawRect(rect, paint);
            }
            canvas.DrawRect(rect, _menuFillLightPaint);
        }

        internal void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(Colors.BACKGROUND.ToSKColor());
            if (_circles == null)
            {
                // A 10 × 10 grid gives 100 dots, one at a random point inside each cell, with
                // radius 3 to 9 because Next excludes its upper bound. For example, a width of
                // 1000 gives 100-pixel cells, and a dot in column 2 gets an x value in [200, 300).
                _circles = new List<SKPoint3>(100);
                int cells = 10;
                int cellWidth = e.Info.Width / cells;
                int cellHeight = e.Info.Height / cells;
                System.Random random = new System.Random();
                for (int row = 0; row < cells; row++)
                {
                    for (int column = 0; column < cells; column++)
                    {
                        int radius = random.Next(3, 10);
                        SKPoint point = new SKPoint(random.Next(column * cellWidth, column * cellWidth + cellWidth), random.Next(row * cellHeight, row * cellHeight + cellHeight));
                        _circles.Add(new SKPoint3(point.X, point.Y, radius));
                    }
                }
            }

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.Color = Xamarin.Forms.Color.Wheat.ToSKColor();
                foreach (SKPoint3 circle in _circles)
                {
                    // Larger dots get a softer edge, because the blur sigma is derived from half
                    // of each dot's radius.
                    paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, SKMaskFilter.ConvertRadiusToSigma(circle.Z / 2));
                    canvas.DrawCircle(circle.X, circle.Y, circle.Z, paint);
                }
            }

            using (var paint = new SKPaint())
            {
                // The font is read from an embedded resource on every paint and released when the
                // using blocks end.
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                {
                    using (var skstream = new SKManagedStream(stream))
                    {
                        using (SKTypeface typeface = SKTypeface.FromStream(skstream))
                        {
                            paint.Typeface = typeface;
                            paint.TextSize = CanvasBase.SizeCalculator(128);
                            paint.IsAntialias = true;
                            paint.Color = Colors.BUTTON_COLOR.ToSKColor();
                            paint.IsStroke = false;
                            paint.TextAlign = SKTextAlign.Center;

                            // Before each label is drawn, the paint is passed to SizeCalculatorFit
                            // with a base size and a width limit. The limit is half the canvas
                            // width for the two main labels and 35% for the bottom pair.
                            CanvasBase.SizeCalculatorFit(128, Resources.AppResource.IDS_DUEL, e.Info.Width * 0.5f, paint);
                            // The ribbon runs from SizeCalculator(128) above the text baseline to
                            // a third of that below it, so it encloses the glyphs and their
                            // descenders. The baseline is at 30% of the height, for example y =
                            // 600 on a 2000-pixel-tall surface.
                            DrawMenuRibbon(new SKRect(e.Info.Width * 0.2f, (int)(e.Info.Height / 100.0 * 30) - CanvasBase.SizeCalculator(128), e.Info.Width * 0.8f, (int)(e.Info.Height / 100.0 * 30) + (CanvasBase.SizeCalculator(128) / 3)), canvas, true);
                            canvas.DrawText(Resources.AppResource.IDS_DUEL ?? "", e.Info.Width / 2, (int)(e.Info.Height / 100.0 * 30), paint);

                            CanvasBase.SizeCalculatorFit(128, Resources.AppResource.IDS_PRACTICE, e.Info.Width * 0.5f, paint);
                            DrawMenuRibbon(new SKRect(e.Info.Width * 0.2f, (int)(e.Info.Height / 100.0 * 60) - CanvasBase.SizeCalculator(128), e.Info.Width * 0.8f, (int)(e.Info.Height / 100.0 * 60) + (CanvasBase.SizeCalculator(128) / 3)), canvas, true);
                            canvas.DrawText(Resources.AppResource.IDS_PRACTICE, e.Info.Width / 2, (int)(e.Info.Height / 100.0 * 60), paint);

                            CanvasBase.SizeCalculatorFit(80, Resources.AppResource.IDS_HIGHSCORE, e.Info.Width * 0.35f, paint);
                            // The two bottom ribbons have no tails. They span 5–45% and 55–95% of
                            // the width, and their labels are centred at one quarter and three
                            // quarters of the width.
                            DrawMenuRibbon(new SKRect(e.Info.Width * 0.05f, (int)(e.Info.Height / 100.0 * 85) - CanvasBase.SizeCalculator(80), e.Info.Width * 0.45f, (int)(e.Info.Height / 100.0 * 85) + (CanvasBase.SizeCalculator(80) / 3)), canvas, false);
                            canvas.DrawText(Resources.AppResource.IDS_HIGHSCORE, e.Info.Width / 4, (int)(e.Info.Height / 100.0 * 85), paint);

                            CanvasBase.SizeCalculatorFit(80, Resources.AppResource.IDS_SETTINGS, e.Info.Width * 0.35f, paint);
                            DrawMenuRibbon(new SKRect(e.Info.Width * 0.55f, (int)(e.Info.Height / 100.0 * 85) - CanvasBase.SizeCalculator(80), e.Info.Width * 0.95f, (int)(e.Info.Height / 100.0 * 85) + (CanvasBase.SizeCalculator(80) / 3)), canvas, false);
                            canvas.DrawText(Resources.AppResource.IDS_SETTINGS, e.Info.Width / 4 * 3, (int)(e.Info.Height / 100.0 * 85), paint);

                            // The area at the right end of the duel ribbon shows the online user
                            // count only when the app is both connected and logged in. Otherwise
                            // the same area shows the no-connection icon.
                            if (DataBag.Instance.Online.IsConnected && DataBag.Instance.User.LoggedIn)
                            {
                                paint.TextAlign = SKTextAlign.Right;
                                paint.TextSize = CanvasBase.SizeCalculator(40);
                                // A missing count is shown as "0".
                                string userCount = MenuCallback.OnlineUserCount.HasValue ? string.Format("{0}", MenuCallback.OnlineUserCount) : "0";
                                canvas.DrawText(userCount ?? "", e.Info.Width * 0.8f, (int)(e.Info.Height / 100.0 * 30 - CanvasBase.SizeCalculator(88)), paint);
                            }
                            else
                            {
                                SKSvg svgIcon = new SKSvg();
                                using (Stream stream2 = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.icon.nowifi.svg"))
                                {
                                    svgIcon.Load(stream2);
                                }

                                // The icon is scaled so that its longer side equals half of
                                // SizeCalculator(128). PostConcat applies the scale first and the
                                // translation second, so the translation is given in canvas
                                // pixels. For example, a 24 × 24 icon with a width of 32 gets a
                                // scale of about 1.33.
                                float width = CanvasBase.SizeCalculator(128) * 0.5f;
                                float maxSize = System.Math.Max(svgIcon.Picture.CullRect.Width, svgIcon.Picture.CullRect.Height);
                                float scale = width / maxSize;
                                SKMatrix matrixSvg = SKMatrix.MakeScale(scale, scale);
                                SKMatrix translate = SKMatrix.MakeTranslation(e.Info.Width * 0.8f - (width * 1.1f), (int)(e.Info.Height / 100.0 * 30 - CanvasBase.SizeCalculator(128)*0.95f));
                                SKMatrix.PostConcat(ref matrixSvg, translate);
                                canvas.DrawPicture(svgIcon.Picture, ref matrixSvg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to presses. Presses in the top 10% of the height are ignored. Presses from
        /// 10% to 45% go to ClickedOnline, from 45% to 72.5% to ClickedPractice, and below 72.5%
        /// the left half goes to ClickedHighscore and the right half to ClickedSettings. On a
        /// canvas 1000 pixels tall, a press at y = 500 opens practice, and one at y = 800 with x
        /// left of the middle opens the high scores.
        /// </summary>
        internal void Touch(object sender, SKTouchEventArgs e)
        {
            SKCanvasView canvasView = sender as SKCanvasView;
            if (e.ActionType == SKTouchAction.Pressed)
            {
                if (e.Location.Y >= canvasView.CanvasSize.Height / 100.0 * 10)
                {
                    if (e.Location.Y < canvasView.CanvasSize.Height / 100.0 * 45)
                    {
                        MenuCallback?.ClickedOnline();
                    }
                    else if (e.Location.Y < canvasView.CanvasSize.Height / 100.0 * 72.5)
                    {
                        MenuCallback?.ClickedPractice(true);
                    }
                    else
                    {
                        if (e.Location.X < canvasView.CanvasSize.Width / 2)
                        {
                            MenuCallback?.ClickedHighscore();
                        }
                        else
                        {
                            MenuCallback?.ClickedSettings();
                        }
                    }
                }
            }
        }
    }
}
