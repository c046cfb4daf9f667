/*
 * Code-behind for a popup page whose view model reads and writes the shared settings and passes
 * each change to the callback given at construction. The page itself only handles UI events:
 * closing, back navigation, painting and tapping a canvas-drawn switch-user button, and opening a
 * second popup from a label. Both tap handlers share one timestamp, so a tap on either blocks both
 * for 750 ms. When the page disappears it clears Visible and calls the callback's OnClose before
 * starting the disappear animation.
 */
using System;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSettings : Rg.Plugins.Popup.Pages.PopupPage
    {
        IDialogSettingsCallback _callback;
        DialogSettingsViewModel _viewModel;
        DateTime _lastButtonClickedTick;
        public bool Visible { get; set; }

        public DialogSettings(IDialogSettingsCallback callback)
        {
            // MinValue lets the first tap through the 750 ms check, because the time elapsed since
            // it is far above the limit.
            this._lastButtonClickedTick = DateTime.MinValue;

            this._callback = callback;
            // The view model gets the same callback, and its setters report each toggled setting
            // through it. The binding context is set before InitializeComponent, so the XAML
            // bindings find the view model as soon as they are created.
            this.BindingContext = this._viewModel = new DialogSettingsViewModel(callback);

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                this.Visible = true;

            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The inner try lets the disappear animation below start even if clearing Visible
                // or the OnClose callback throws.
                try
                {
                    this.Visible = false;

                    this._callback.OnClose();
                }
                catch (Exception ex)
                {
                }
                this.OnDisappearingAnimationBegin();
            }
            catch (Exception ex)
            {
            }
        }

		protected override bool OnBackButtonPressed()
		{
			// Plays the click sound before the base back-button behaviour, the same way the other
			// buttons give feedback through ButtonClickAnimator.
			Model.Audio.Instance.PlaySound (Model.Audio.SOUNDS.CLICK);
			return base.OnBackButtonPressed();
		}
		protected override bool OnBackgroundClicked()
		{
			return base.OnBackgroundClicked();
		}

		void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender, "");
                PopupHelper.HidePopup(this);

            }
            catch (Exception ex)
            {
            }
		}

        void SKCanvasViewSwitchButton_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                // Negative inflation shrinks the rectangle: a 200x100 canvas loses 50 px on each
                // side and 10 px at top and bottom, giving (50,10,150,90).
                var rect = (SKRect)SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.25), (int)(e.Info.Rect.Height * -0.1f));
                // Moves the box up to the top edge and keeps its height. (50,10,150,90) becomes
                // (50,0,150,80), which leaves a 20 px strip at the bottom for the label.
                rect.Bottom -= rect.Top;
                rect.Top = 0;
                using (var svgStream = this.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.switchuser.svg"))
                {
                    CanvasHelper.DrawButton(canvas, rect, svgStream);
                }

                using (SKPaint paint = new SKPaint())
                using (var fontStream = Xamarin.Forms.Application.Current.GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (var managedStream = new SKManagedStream(fontStream))
                using (var typeface = SKTypeface.FromStream(managedStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(26);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BLUE_DARK.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Center;

                    var bounds = SKRect.Empty;
                    paint.MeasureText(AppResource.IDS_SWITCH_USER, ref bounds);
                    // The label is centred on the icon's horizontal middle, and its baseline sits
                    // on the canvas's bottom edge inside the strip freed above.
                    canvas.DrawText(AppResource.IDS_SWITCH_USER, rect.MidX, e.Info.Rect.Bottom, paint);
                }
            }
            catch (Exception ex)
            {
            }
		}

        void SKCanvasViewSwitchButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // Only Pressed events count, so the moves and release of the same gesture cannot
                // fire OnCloud again. The 750 ms window drops fast repeated taps.
                if (e.ActionType == SKTouchAction.Pressed && (DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");
                    this._callback.OnCloud();
                }
                // The event is marked handled on every touch event, not just on accepted taps,
                // because SkiaSharp keeps sending the rest of a gesture to a view only while it
                // reports them handled.
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
		}

		void LabelMoreClicked(object sender, EventArgs e)
        {
            try
            {
                // Uses the same timestamp as the switch button, so a tap on either one makes the
                // other ignore taps for 750 ms.
                if ((DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");

                    // Opens the secondary popup on top of this one. This popup stays open
                    // underneath.
                    PopupHelper.ShowPopup(new DialogSettingsMore(), false);
                }
            }
            catch (Exception ex)
            {
            }
		}
	}
}
