/*
 * Paints the player's profile header on a canvas and routes presses on it to a callback. The
 * header consists of a dot background under a darkening overlay, the avatar and flag chosen from
 * the stored user data, and the name shrunk to fit beside the avatar. Position and score lines sit
 * above the name, and an edit icon is placed at the right. The paint pass records the edit icon's
 * bounds in _rectEditButton, and Touch reads them. Before the first paint that rectangle is empty,
 * so a press there opens ShowProfile.
 */
using System.Collections.Generic;
using System.IO;
using OneLineDrawingDuel.Model;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.MainMenu
{
    class CanvasMenuProfile : CanvasBase
    {
        private ICanvasMenuProfileCallback UpdateCallback;

        /// <summary>
        /// Holds 27 dots laid out in 3 rows of 9 columns. Each cell is a ninth of the width, for
        /// example 100 pixels on a 900-pixel-wide surface. The dots are generated once, using the
        /// size of the first paint.
        /// </summary>
        private List<SKPoint3> _circles;

        private SKRect _rectEditButton = SKRect.Empty;

        internal CanvasMenuProfile(ICanvasMenuProfileCallback callback, SKCanvasView canvasView) : base(canvasView)
        {
            UpdateCallback = callback;
        }

        internal void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(Colors.BACKGROUND.ToSKColor());

            if (_circles == null)
            {
                _circles = new List<SKPoint3>(100);
                int rows = 3;
                int cellWidth = e.Info.Width / rows / 3;
                int cellHeight = e.Info.Height / rows;
                System.Random random = new System.Random();
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < rows * 3; column++)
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

                // Wheat with 0x66 alpha, given as an AARRGGBB hex string.
                paint.Color = Xamarin.Forms.Color.FromHex("66F5DEB3").ToSKColor();
                foreach (SKPoint3 circle in _circles)
                {
                    using (SKMaskFilter maskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, SKMaskFilter.ConvertRadiusToSigma(circle.Z / 2)))
                    {
                        paint.MaskFilter = maskFilter;
                    }
                    canvas.DrawCircle(circle.X, circle.Y, circle.Z, paint);
                }
            }

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
				// Black at 0x44 alpha over the whole surface dims the dots behind the profile.
				paint.Color = Xamarin.Forms.Color.FromHex("44000000").ToSKColor();
				canvas.DrawRect(e.Info.Rect, paint);
			}

            // The avatar index stays 1 unless the stored icon lies between 1 and ICON_COUNT. The
            // index selects which embedded avatar SVG is loaded.
            int icon = 1;
			if ((DataBag.Instance.User != null) && (DataBag.Instance.User.Data?.Icon >= 1) && (DataBag.Instance.User?.Data?.Icon <= Const.ICON_COUNT))
            {
                icon = DataBag.Instance.User?.Data?.Icon ?? icon;
            }
            SKSvg svgIcon = new SKSvg();
            using (Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.avatar.{icon}.svg"))
            {
                svgIcon.Load(stream);
            }

            // The avatar's longer side becomes 80% of the surface's shorter side, and the avatar
            // is offset by an eighth of that on both axes. For example, a 400 × 300 surface gives
            // a width of 240 and an offset of 30.
            float width = System.Math.Min(e.Info.Width, e.Info.Height) * 0.8f;
            float maxSize = System.Math.Max(svgIcon.Picture.CullRect.Width, svgIcon.Picture.CullRect.Height);
            float scale = width / maxSize;
            SKMatrix matrixSvg = SKMatrix.MakeScale(scale, scale);
            SKMatrix translate = SKMatrix.MakeTranslation(width / 8, width/8);
            SKMatrix.PostConcat(ref matrixSvg, translate);
            canvas.DrawPicture(svgIcon.Picture, ref matrixSvg, null);

            // Recovers the avatar's bounds on the canvas from the matrix, which is valid because
            // the scale is applied before the translation. The name and score lines use the bottom
            // of these bounds as their baseline, and the edit icon is placed using the left edge
            // and top.
            SKRect svgIconRect = new SKRect(matrixSvg.TransX, matrixSvg.TransY, 
                matrixSvg.TransX + (matrixSvg.ScaleX * svgIcon.Picture.CullRect.Width),
                matrixSvg.TransY + (matrixSvg.ScaleY * svgIcon.Picture.CullRect.Height));
            
            // The flag index falls back to 1 unless the stored flag lies between 1 and FLAG_COUNT.
            int flag = 1;
			if ((DataBag.Instance.User != null) && (DataBag.Instance.User.Data?.Flag >= 1) && (DataBag.Instance.User?.Data?.Flag <= Const.FLAG_COUNT))
			{
				flag = DataBag.Instance.User?.Data?.Flag ?? flag;
			}
            svgIcon = new SKSvg();
            using (Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.flag.{flag}.svg"))
            {
                svgIcon.Load(stream);
            }

			maxSize = System.Math.Max(svgIcon.Picture.CullRect.Width, svgIcon.Picture.CullRect.Height);
			scale = width / maxSize;
            // The flag is sized at a fifth of the avatar width on phones and a quarter elsewhere.
            // It is offset by width/16, so it sits over the avatar's top-left corner.
            scale /= Device.Idiom == TargetIdiom.Phone ? 5 : 4;
			matrixSvg = SKMatrix.MakeScale(scale, scale);
			translate = SKMatrix.MakeTranslation(width / 16, width / 16);
			SKMatrix.PostConcat(ref matrixSvg, translate);
			canvas.DrawPicture(svgIcon.Picture, ref matrixSvg, null);

			using (SKPaint paint = new SKPaint())
            {
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                {
                    using (var skstream = new SKManagedStream(stream))
                    {
                        using (SKTypeface typeface = SKTypeface.FromStream(skstream))
                        {
                            paint.Typeface = typeface;
                            paint.TextSize = CanvasBase.SizeCalculator(96);
                            paint.FakeBoldText = true;
                            paint.IsAntialias = true;
                            paint.Color = Colors.BLUE_DARK.ToSKColor();
                            paint.IsStroke = false;
                            paint.TextAlign = SKTextAlign.Left;

                            SKRect rectText = SKRect.Empty;
                            // Shrinks the name by 5% per pass until the text, which starts at
                            // width × 1.25, ends within 95% of the surface width. The loop stops
                            // at once when the measurement is empty, for example when there is no
                            // name. With width 240 on an 800-pixel surface, the text must fit in
                            // 460 pixels.
                            do
                            {
                                paint.MeasureText(DataBag.Instance?.User?.Data?.Name ?? "", ref rectText);
                                if ((rectText.Height == 0) || (rectText.Width == 0))
                                {
                                    break;
                                }
                                if ((rectText.Width + (width * 1.25f)) > (e.Info.Width * 0.95f))
                                {
                                    paint.TextSize *= 0.95f;
                                    continue;
                                }
                                break;
                            } while (true);
                            // The name's baseline is the avatar's bottom edge.
                            canvas.DrawText(DataBag.Instance?.User?.Data?.Name ?? "", width * 1.25f, svgIconRect.Bottom, paint);

							paint.TextSize = CanvasBase.SizeCalculator(45);
                            SKRect rectText2 = SKRect.Empty;
							// Only the position label is measured, and its height serves as the
							// line spacing for both lines. For example, with a name height of 60,
							// a line height of 30 and an avatar bottom of 270, the score line sits
							// at y = 180 and the position line at y = 150.
							paint.MeasureText(Resources.AppResource.IDS_POSITION, ref rectText2);
                            string line1 = $"{Resources.AppResource.IDS_POSITION}: {DataBag.Instance?.User?.Data?.Position}";
							string line2 = $"{Resources.AppResource.IDS_SCORE}: {DataBag.Instance?.User?.Data?.Score}";
							canvas.DrawText(line1, width * 1.25f, svgIconRect.Bottom - rectText.Height - (rectText2.Height*2), paint);
							canvas.DrawText(line2, width * 1.25f, svgIconRect.Bottom - rectText.Height - rectText2.Height, paint);
							}
                    }
                }
            }

			svgIcon = new SKSvg();
			using (Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.icon.edit.svg"))
			{
				svgIcon.Load(stream);
			}

			// The edit icon's longer side is a quarter of the avatar width.
			width /= 4;
			maxSize = System.Math.Max(svgIcon.Picture.CullRect.Width, svgIcon.Picture.CullRect.Height);
			scale = width / maxSize;
            matrixSvg = SKMatrix.MakeScale(scale, scale);
			// The icon's right edge is placed as far from the surface's right edge as the avatar's
			// left edge is from the left edge, and its top is aligned with the avatar's top.
			translate = SKMatrix.MakeTranslation(e.Info.Width - svgIconRect.Left - (svgIcon.Picture.CullRect.Width * scale), svgIconRect.Top);
			SKMatrix.PostConcat(ref matrixSvg, translate);
			using (SKPaint paint = new SKPaint())
			{
				// Casts a shadow offset 10 pixels right and down, blurred by 5 on each axis.
				paint.ImageFilter = SKImageFilter.CreateDropShadow(10, 10, 5, 5, Xamarin.Forms.Color.FromHex("233744").ToSKColor());
				canvas.DrawPicture(svgIcon.Picture, ref matrixSvg, paint);
			}
            // Saves the icon's bounds on the canvas for the hit test in Touch.
            _rectEditButton = new SKRect(matrixSvg.TransX, matrixSvg.TransY,
				matrixSvg.TransX + (matrixSvg.ScaleX * svgIcon.Picture.CullRect.Width),
				matrixSvg.TransY + (matrixSvg.ScaleY * svgIcon.Picture.CullRect.Height));
		}

        internal void Touch(object sender, SKTouchEventArgs e)
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                // The hit area is enlarged by half the icon's size on every side, making it twice
                // as wide and twice as tall around the same centre. A press anywhere outside it
                // goes to ShowProfile.
                if (SKRect.Inflate(_rectEditButton, _rectEditButton.Width/2, _rectEditButton.Height/2).Contains(e.Location))
                {
                    UpdateCallback.EditProfile();
                }
                else
                {
                    UpdateCallback.ShowProfile();
                }
            }
        }
    }
}
