/*
 * A popup that shows the current user's GUID and lets them either enter another GUID to switch to
 * or share their own. The page only collects and checks input: the switch itself goes to the
 * callback's OnSwitchUser, and OnClose is raised when the popup disappears. Two SkiaSharp canvases
 * act as buttons. They share one 750 ms tap debounce, and the Busy setter turns them off while
 * work runs. The activity indicator's visibility doubles as the busy flag that blocks every way of
 * closing.
 */
using Newtonsoft.Json;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OneLineDrawingDuel.Resources;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSwitchUser : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set true in OnAppearing and false in OnDisappearing, so it tracks whether the popup is
        /// currently shown.
        /// </summary>
        public bool Visible { set; get; }

        private IDialogSwitchUserCallback _callback;

        private DialogSwitchUserViewModel _viewModel;

        /// <summary>
        /// Shared by both canvas buttons, so a tap on either is ignored within 750 ms of the last
        /// accepted tap on either. Starting at MinValue lets the first tap always pass.
        /// </summary>
        private DateTime _lastButtonClickedTick;
        /// <summary>
        /// The canvas views are not real buttons, so these flags stand in for IsEnabled and are
        /// checked at the top of each touch handler.
        /// </summary>
        private bool _buttonSwitchUserIsEnabled;
        private bool _buttonGUIDShareIsEnabled;

        public DialogSwitchUser(IDialogSwitchUserCallback callback)
        {
            _lastButtonClickedTick = DateTime.MinValue;
            _buttonSwitchUserIsEnabled = true;
            _buttonGUIDShareIsEnabled = true;

            _callback = callback;

            BindingContext = _viewModel = new DialogSwitchUserViewModel();

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Refilled on every appearance, so the label shows whichever user DataBag holds at
                // that moment.
                _labelYourGUID.Text = AppResource.IDS_YOUR_GUID + ": ";
                _labelGUID.Text = DataBag.Instance.User.Data.Guid;
                Visible = true;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The inner try makes sure a failing callback still lets base.OnDisappearing run.
                try
                {
                    Visible = false;
                    _callback.OnClose();
                }
                catch (Exception)
                {
                }
                base.OnDisappearing();
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the popup cannot be dismissed while an
            // operation is in progress.
            if (_activityIndicator.IsVisible)
            {
                return true;
            }
            Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, false);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            if (_activityIndicator.IsVisible)
            {
                // Returning false keeps the popup open when the background is tapped during an
                // operation.
                return false;
            }
            return base.OnBackgroundClicked();
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                if (_activityIndicator.IsVisible)
                {
                    return;
                }

                ButtonClickAnimator.Click(sender, "");
                PopupHelper.HidePopup(this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write-only. Setting true shows and spins the indicator and disables both canvas buttons
        /// and the entry, and false reverses all of it. The back, background and close handlers
        /// read the indicator's IsVisible as the busy state.
        /// </summary>
        public bool Busy
        {
            set
            {
                _activityIndicator.IsVisible = value;
                _activityIndicator.IsRunning = value;
                _buttonGUIDShareIsEnabled = !value;
                _buttonSwitchUserIsEnabled = !value;
                _entryNewGUID.IsEnabled = !value;
            }
        }

        private void SKCanvasViewSwitchButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                using (var svgStream = GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.switchuser.svg"))
                {
                    // Negative inflation shrinks each side. On a 200x100 canvas that is 50 px off
                    // the left and right and 10 px off the top and bottom, so the icon fills a
                    // centred 100x80 rectangle.
                    CanvasHelper.DrawButton(canvas,
                        SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.25), (int)(e.Info.Rect.Height * -0.1f)), svgStream);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewSwitchButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if (!_buttonSwitchUserIsEnabled)
                {
                    return;
                }

                // Example: a tap 500 ms after an accepted tap on either button is dropped, and one
                // at 800 ms goes through.
                if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds <= 750d)
                {
                    return;
                }

                _lastButtonClickedTick = DateTime.Now;

                ButtonClickAnimator.Click(sender, "");
                // Blank input and a GUID equal to the current one, compared case-sensitively and
                // untrimmed, each only show an info popup and never reach the callback.
                if (string.IsNullOrWhiteSpace(_entryNewGUID.Text))
                {
                    PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_SWITCH_USER_GUID_INVALID, null), false);
                    return;
                }
                else if(_entryNewGUID.Text.Equals(DataBag.Instance.User.Data.Guid))
                {
                    PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_SWITCH_USER_GUID_HIMSELF, null), false);
                    return;
                }
                _callback.OnSwitchUser(_entryNewGUID.Text);
            }
            catch (Exception)
            {

            }
        }

        private void SKCanvasViewShareButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                using (var svgStream = GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.share.svg"))
                {
                    // Only 15% is trimmed from each horizontal side here, so on a 200x100 canvas
                    // the share icon gets a 140x80 rectangle, wider than the switch icon's.
                    CanvasHelper.DrawButton(canvas,
                        SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.15), (int)(e.Info.Rect.Height * -0.1f)), svgStream);
                }
            }
            catch (Exception)
            {
            }
        }
        private async void SKCanvasViewShareButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if (!_buttonGUIDShareIsEnabled)
                {
                    return;
                }

                if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds <= 750d)
                {
                    return;
                }

                _lastButtonClickedTick = DateTime.Now;

                ButtonClickAnimator.Click(sender, "");
                // The share text is the IDS_SHARE_CODE_BODY resource with the current GUID
                // formatted in. Because the handler is async void, the surrounding try is what
                // catches any failure from the share sheet.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = string.Format(AppResource.IDS_SHARE_CODE_BODY, DataBag.Instance.User.Data.Guid),
                    Title = AppResource.IDS_YOUR_GUID
                });
            }
            catch (Exception)
            {
            }

        }
        
    }
}
