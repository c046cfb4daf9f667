/*
 * Shows a popup while waiting for an opponent to answer an invitation, with a cancel button drawn
 * on a Skia canvas. Both the canvas touch and the hardware back button go through one handler.
 * That handler passes cancels to the callback's OnCancel at most once per second.
 */
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.JSON;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogInvitationWaiting : PopupPage
    {
        private DialogInvitationWaitingViewModel _viewModel;
        private IDialogInvitationWaitingCallback _callback;
        /// <summary>
        /// MinValue lets the first cancel always pass the one-second check.
        /// </summary>
        private DateTime _lastButtonCancelClickedTick = DateTime.MinValue;

        private UserDataShort _opponent;
        public UserDataShort Opponent
        {
            get => _opponent;

            set
            {
                _opponent = value;
                // Requires InitializeComponent to have run. A null opponent or name is formatted
                // as empty text.
                _labelWaiting.Text = string.Format(OneLineDrawingDuel.Resources.AppResource.IDS_WAITING_NAME, _opponent?.Name);
            }
        }

        public DialogInvitationWaiting(IDialogInvitationWaitingCallback callback)
        {
            this.BindingContext = _viewModel = new DialogInvitationWaitingViewModel();
            _callback = callback;
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // The null arguments route the back press through the touch handler's one-second
            // throttle. That handler checks e for null.
            SKCanvasViewCancelButton_Touch(null, null);
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void SKCanvasViewCancelButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas c = e.Surface.Canvas;
                c.Clear();

                SKRectI rect = e.Info.Rect;
                // Negative inflation shrinks each side. For example, a 200x80 area loses 50 and 8
                // per side, leaving a centred 100x64 button.
                SKRectI offsetRect = SKRectI.Inflate(rect, (int)(rect.Width * -0.25f), (int)(rect.Height * -0.1f)); // ボタン用オフセット
                CanvasHelper.DrawButton(c, offsetRect, OneLineDrawingDuel.Resources.AppResource.IDS_CANCEL);
            }
            catch (Exception) { }
        }

        private void SKCanvasViewCancelButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // A second tap 400 ms after an accepted one is ignored. The time is recorded only
                // after OnCancel returns.
                if ((DateTime.Now - _lastButtonCancelClickedTick).TotalMilliseconds > 1000.0f)
                {
                    ButtonClickAnimator.Click(sender, "");  // ボタンアニメーション
                    _callback.OnCancel(); // クリックイベントハンドラ呼び出し
                    _lastButtonCancelClickedTick = DateTime.Now; // 最後にクリックとして受け付けた瞬間を記録
                }

                if (e != null) { e.Handled = true; }
            }
            catch (Exception) { }
        }
    }
}
