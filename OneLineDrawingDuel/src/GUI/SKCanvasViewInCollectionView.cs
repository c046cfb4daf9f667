/*
 * Redraws the canvas whenever its binding context changes, and silently ignores any exception from
 * the base handler or the redraw.
 */
using SkiaSharp.Views.Forms;
using System;

namespace OneLineDrawingDuel.GUI
{
    internal class SKCanvasViewInCollectionView : SKCanvasView
    {
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                InvalidateSurface();
            }
            catch (Exception)
            {
            }
        }
    }
}
