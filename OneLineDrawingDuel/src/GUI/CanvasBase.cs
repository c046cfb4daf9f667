/*
 * Holds a SkiaSharp canvas view so that callers can request a redraw. It also scales sizes
 * designed for a 1920-pixel-tall display to the current screen, and can shrink text until it fits
 * a width.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;

namespace OneLineDrawingDuel.GUI
{
    internal class CanvasBase
    {
        protected SKCanvasView _canvasView;

        internal CanvasBase(SKCanvasView canvasView)
        {
            this._canvasView = canvasView;
        }

        internal void Invalidate()
        {
            this._canvasView.InvalidateSurface();
        }

        /// <summary>
        /// CalculateSize from FullHD Size
        /// </summary>
        public static float SizeCalculator(float fullHDSize)
        {
            // For example, on a 1080-pixel-high display 48 becomes 1080 / 1920 * 48 = 27.
            return (float)DeviceDisplay.MainDisplayInfo.Height / 1920 * fullHDSize;
        }

        /// <summary>
        /// CalculateSize from FullHD Size and choose one that fits
        /// </summary>
        public static void SizeCalculatorFit(float fullHDSize, string text, float width, SKPaint paint)
        {
            paint.TextSize = SizeCalculator(fullHDSize);
            SKRect canvasBounds = SKRect.Empty;
            while (true)
            {
                paint.MeasureText(text, ref canvasBounds);
                // The width-under-2 test ends the loop for empty or blank text, which would never
                // measure wide enough to fit.
                if (canvasBounds.Width < 2 || canvasBounds.Width < width)
                {
                    break;
                }
                // Each pass shrinks the text by 5% and measures it again.
                paint.TextSize *= 0.95f;
            }
        }
    }
}
