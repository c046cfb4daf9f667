/*
 * Draws menu buttons on a SkiaSharp canvas. Both overloads paint a blurred dark shadow at the
 * button's rectangle and fill it with one shared light paint. Then one overload draws centred text
 * in a font loaded from an embedded resource, and the other draws an SVG icon scaled to fit.
 */
using OneLineDrawingDuel.Model;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using System;
using System.IO;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI
{
    internal class CanvasHelper
    {

        private static SKPaint _menuFillLightPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = Colors.BLUE_LIGHT.ToSKColor()
        };

        /// <summary>
        /// Draw menu button
        /// </summary>
        internal static void DrawButton(SKCanvas canvas, SKRect rect, string text)
        {
            using (var shadow = new SKPaint())
            {
                shadow.Color = Color.FromRgba(22, 22, 22, 100).ToSKColor();
                // The shadow covers the same rect as the button, so only its blur shows outside
                // the fill that is drawn next.
                shadow.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, SKMaskFilter.ConvertRadiusToSigma(20));
                canvas.DrawRect(rect, shadow);
            }
            canvas.DrawRect(rect, _menuFillLightPaint);
            using (var paint = new SKPaint())
            {
                System.Reflection.Assembly assembly = Application.Current.GetType().Assembly;
                // The font is loaded from the resource on every call, and it is disposed once the
                // text is drawn.
                using (Stream resource = assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (SKManagedStream fontStream = new SKManagedStream(resource))
                using (SKTypeface typeface = SKTypeface.FromStream(fontStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(48);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BUTTON_COLOR.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Center;
                    // Adding half the text size to MidY lowers the baseline so that the glyphs sit
                    // roughly centred vertically.
                    canvas.DrawText(text, rect.MidX, rect.MidY + paint.TextSize / 2, paint);
                }
            }
        }

        internal static void DrawButton(SKCanvas canvas, SKRect rect, Stream iconStream)
        {
            using (var shadow = new SKPaint())
            {
                shadow.Color = Color.FromRgba(22, 22, 22, 100).ToSKColor();
                shadow.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, SKMaskFilter.ConvertRadiusToSigma(10));
                canvas.DrawRect(rect, shadow);
            }
            canvas.DrawRect(rect, _menuFillLightPaint);
            var svg = new SKSvg();

            svg.Load(iconStream);

            // The icon's larger side is scaled to 60% of the button's smaller side. For example, a
            // 200x100 button and a 50x25 picture give size 60 and scale 1.2, so the icon is drawn
            // at 60x30.
            float size = Math.Min(rect.Width, rect.Height) * 0.6f;
            float picSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
            float scale = size / picSize;
            SKMatrix matrix = SKMatrix.MakeScale(scale, scale);
            SKMatrix translation = SKMatrix.MakeTranslation(rect.MidX - svg.Picture.CullRect.Width * scale / 2, rect.MidY - svg.Picture.CullRect.Height * scale / 2);
            // The scale is applied first and the translation after it, so offsets computed in
            // scaled units centre the picture on the rect.
            SKMatrix.PostConcat(ref matrix, translation);
            canvas.DrawPicture(svg.Picture, ref matrix);
        }
    }
}
