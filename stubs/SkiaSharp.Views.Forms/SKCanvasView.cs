// Stand-in for SkiaSharp.Views.Forms (SkiaSharp's Xamarin.Forms views and their Android renderer): the
// canvas view paints on the main thread into a real SKSurface of its laid-out size in pixels (density 1)
// and keeps the picture for the screen; the device hands it the finger's touches.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        bool _paintPosted;

        public SKCanvasView()
        {
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        public SKSize CanvasSize { get; private set; }

        /// <summary>The last painted picture, for the screen.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            if (_paintPosted)
                return;
            _paintPosted = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        void Paint()
        {
            _paintPosted = false;
            var info = new SKImageInfo((int)Math.Round(Width), (int)Math.Round(Height));
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using (var surface = SKSurface.Create(info))
            {
                // The view keeps its pixels between paints, as the Android view's bitmap does.
                if (Snapshot != null && Snapshot.Width == info.Width && Snapshot.Height == info.Height)
                    surface.Canvas.DrawImage(Snapshot, 0, 0);
                CanvasSize = new SKSize(info.Width, info.Height);
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                var old = Snapshot;
                Snapshot = surface.Snapshot();
                old?.Dispose();
            }
        }

        /// <summary>Delivers a touch of the device's screen, at the canvas's own pixel coordinates.</summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, e);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location)
        {
            Id = id;
            ActionType = type;
            Location = location;
        }

        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool Handled { get; set; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
