/*
 * A popup for editing a profile's name, avatar icon and flag, whose result goes to an
 * IDialogProfileEditCallback. On appearing it shows the stored user name, and it paints the
 * selected icon and flag from embedded SVG resources. Tapping either picture opens a
 * DialogImageList popup, which reports back through IDialogImageListCallback.OnOk; that stores the
 * chosen id in the view model and repaints the matching canvas. The OK canvas passes the entered
 * name and both ids to the callback, and closing the page calls the callback's OnClose. One shared
 * timestamp throttles the icon, flag and OK touches together.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogProfileEdit : PopupPage, IDialogImageListCallback
    {
        // ------------------------------------------------------------
        // member variables

        private IDialogProfileEditCallback _callback = null;
        /// <summary>
        /// Binding context holding SelectedIcon and SelectedFlag, which the paint handlers read and
        /// the image-list OnOk writes.
        /// </summary>
        private DialogProfileEditViewModel _viewModel = null;

        /// <summary>
        /// Time of the last accepted tap on the icon, flag or OK canvas; MinValue lets the very
        /// first tap through.
        /// </summary>
        private DateTime _lastButtonClickedTick = DateTime.MinValue;


        // ------------------------------------------------------------
        // access methods

        public bool Visible { get; set; }


        // ------------------------------------------------------------
        // constructors

        public DialogProfileEdit(IDialogProfileEditCallback callback)
        {
            _callback = callback;

            // The view model is assigned before InitializeComponent, so controls built there
            // already have it as their binding context.
            BindingContext = _viewModel = new DialogProfileEditViewModel();

            InitializeComponent();
        }


        // ------------------------------------------------------------
        // override methods

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                _stackLayout.BackgroundColor = Colors.BACKGROUND_POPUP;
                // A missing user or user data leaves the entry empty instead of throwing.
                _entryName.Text = DataBag.Instance.User?.Data?.Name;
                _entryName.TextColor = Colors.BLUE_DARK;

                // Set last, so an exception during setup leaves Visible false.
                Visible = true;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The inner try keeps a failing OnClose callback from skipping
                // OnDisappearingAnimationBegin.
                try
                {
                    Visible = false;
                    _callback.OnClose();
                }
                catch (Exception)
                {
                }

                OnDisappearingAnimationBegin();
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // don't use await as it must return immediately
            Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, false);

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Returning false stops the popup from closing when the area outside it is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }


        // ------------------------------------------------------------
        // event processing

        private void SKCanvasViewIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                SKSvg svg = new SKSvg();
                // The resource name comes from the selected id: icon 5 loads
                // "OneLineDrawingDuel.Resources.avatar.5.svg". Any failure while loading or
                // drawing is swallowed, leaving the canvas cleared.
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.avatar.{0}.svg", _viewModel.SelectedIcon)))
                {
                    svg.Load(stream);
                }

                // The picture's longer side is fitted to the canvas's shorter side and then
                // centred. For a 200x100 canvas and a 50x25 SVG: min 100, max 50, scale 2, so the
                // picture is drawn at 100x50 with offset (50, 25).
                float min = Math.Min(e.Info.Width, e.Info.Height);
                float max = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                float scale = min/max;
                SKMatrix m1 = SKMatrix.MakeScale(scale, scale);
                SKMatrix m2 = SKMatrix.MakeTranslation((e.Info.Width - svg.Picture.CullRect.Width * scale) / 2, (e.Info.Height - svg.Picture.CullRect.Height * scale) / 2);
                // PostConcat applies the translation after the scale, so the offsets are in canvas
                // pixels.
                SKMatrix.PostConcat(ref m1, m2);
                canvas.DrawPicture(svg.Picture, ref m1);
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewFlag_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                SKSvg svg = new SKSvg();
                using (Stream stream = GetType().Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.flag.{0}.svg", _viewModel.SelectedFlag)))
                {
                    svg.Load(stream);
                }

                float min = Math.Min(e.Info.Width, e.Info.Height);
                float max = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                // Same fit as the icon but shrunk to 70% to leave a margin; the 200x100 canvas and
                // 50x25 SVG give scale 1.4.
                float scale = min/max * 0.7f;
                SKMatrix m1 = SKMatrix.MakeScale(scale, scale);
                SKMatrix m2 = SKMatrix.MakeTranslation((e.Info.Width - svg.Picture.CullRect.Width * scale) / 2, (e.Info.Height - svg.Picture.CullRect.Height * scale) / 2);
                SKMatrix.PostConcat(ref m1, m2);
                canvas.DrawPicture(svg.Picture, ref m1);
            }
            catch (Exception)
            {
            }
        }

        private async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender, "");

                await PopupHelper.HidePopup(this);
            }
            catch (Exception)
            {
            }
        }

        private async void SKCanvasViewIcon_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // A tap within 1000 ms of any accepted tap on these canvases is ignored, but it is
                // still marked handled below.
                if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000.0)
                {
                    _lastButtonClickedTick = DateTime.Now;
                    ButtonClickAnimator.Click(sender, "");

                    // The "icon" id must match the branch in IDialogImageListCallback.OnOk. The
                    // last two arguments depend on the idiom: 3 and 65 on phones, 4 and 100
                    // otherwise.
                    await PopupHelper.ShowPopup(new DialogImageList(this, "icon", "avatar", _viewModel.SelectedIcon, Const.ICON_COUNT, Device.Idiom == TargetIdiom.Phone ? 3 : 4, Device.Idiom == TargetIdiom.Phone ? 65 : 100), false);
                }
                
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private async void SKCanvasViewFlag_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000.0)
                {
                    _lastButtonClickedTick = DateTime.Now;
                    ButtonClickAnimator.Click(sender, "");

                    // Uses "flag" as the dialog id; phones get 4 and 45, other idioms 5 and 80.
                    await PopupHelper.ShowPopup(new DialogImageList(this, "flag", "flag", _viewModel.SelectedFlag, Const.FLAG_COUNT, Device.Idiom == TargetIdiom.Phone ? 4 : 5, Device.Idiom == TargetIdiom.Phone ? 45 : 80), false);
                }

                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewOkButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
	    {
	        try
	        {
	            SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                // Negative inflation shrinks the rectangle: a 200x100 surface loses 50 px on each
                // side horizontally and 10 px vertically, giving a 100x80 button.
                CanvasHelper.DrawButton(canvas, SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.25f), (int)(e.Info.Rect.Height * -0.1f)), AppResource.IDS_OK);
            }
	        catch (Exception)
	        {
	        }
	    }

        private void SKCanvasViewOkButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000.0)
                {
                    _lastButtonClickedTick = DateTime.Now;
                    ButtonClickAnimator.Click(sender, "");

                    // The entry text is passed as typed and may be null. This page does not hide
                    // itself here, so closing is left to the callback.
                    _callback.OnOk(_entryName.Text, _viewModel.SelectedIcon, _viewModel.SelectedFlag);
                }

                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        async void IDialogImageListCallback.OnOk(PopupPage popup, string dialogId, int id)
        {
            try
            {
                // An unknown dialog id changes nothing, but the list popup is still hidden below.
                if (dialogId == "icon")
                {
                    _viewModel.SelectedIcon = id;
                    _SKCanvasViewIcon.InvalidateSurface();
                }
                else if (dialogId == "flag")
                {
                    _viewModel.SelectedFlag = id;
                    _SKCanvasViewFlag.InvalidateSurface();
                }

                // Hides the image-list popup that reported the choice, not this dialog.
                await PopupHelper.HidePopup(popup);
            }
            catch (Exception)
            {
            }
        }
    }
}
