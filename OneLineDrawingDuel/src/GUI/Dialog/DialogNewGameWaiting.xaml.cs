/*
 * Popup page that shows a waiting message and a cancel button drawn with SkiaSharp, and reports a
 * cancel through the callback given to its constructor. The hardware back button goes through the
 * same handler as touching the button, and tapping the background does not close the popup.
 */
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogNewGameWaiting
    {
        readonly DialogNewGameWaitingViewModel _viewModel;
        IDialogNewGameWaitingCallback _callback;

        public string WaitingText {
            set { _labelWaiting.Text = value; }
        }

        public DialogNewGameWaiting(IDialogNewGameWaitingCallback callback)
        {
            BindingContext = _viewModel = new DialogNewGameWaitingViewModel();
            _callback = callback;
            InitializeComponent();
        }

        /// <summary>
        /// Passing null arguments means the handler skips setting Handled; returning true stops the
        /// back press from closing the page itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            SKCanvasViewCancelButton_Touch(null, null);
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void SKCanvasViewCancelButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try {
                // The button is inset on each side by a quarter of the width and a tenth of the
                // height, so a 400 by 100 surface gives a 200 by 80 button.
                SKImageInfo info = e.Info;
                SKSurface surface = e.Surface;
                SKCanvas canvas = surface.Canvas;

                canvas.Clear();

                // Position: width and height
                CanvasHelper.DrawButton(canvas, SKRectI.Inflate(info.Rect, -(int)(info.Rect.Width * 0.25), -(int)(info.Rect.Height * 0.1f)), AppResource.IDS_CANCEL);
            }
            catch (Exception) { }
        }

        DateTime _lastButtonCancelClickedTick = DateTime.MinValue;

        void SKCanvasViewCancelButton_Touch(object sender, SKTouchEventArgs e)
        {
            try {
                // Presses within 1000 ms of the last accepted one are ignored, so OnCancel runs at
                // most once a second; the time is only recorded after the callback returns.
                if ((DateTime.Now - _lastButtonCancelClickedTick).TotalMilliseconds > 1000) {
                    ButtonClickAnimator.Click(sender, "");
                    _callback.OnCancel();

                    _lastButtonCancelClickedTick = DateTime.Now;
                }
                if (e != null) e.Handled = true;
            }
            catch (Exception) { }
        }
    }

    public class DialogNewGameWaitingViewModel : OneLineDrawingDuel.ViewModel.ViewModelBase
    {
        public DialogNewGameWaitingViewModel()
        {
        }
    }
}
