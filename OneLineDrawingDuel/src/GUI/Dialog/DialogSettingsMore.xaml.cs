/*
 * Code-behind for a popup of secondary actions, each drawn on its own SkiaSharp canvas: rate the
 * app, e-mail support, open the privacy page and share an invitation. Every paint handler uses the
 * same steps. It measures the label with the app font and scales an embedded SVG icon to 1.2 times
 * the text height. It then places the text and the icon as one group centred across the canvas,
 * with the icon on the right. Every touch handler is checked against one shared timestamp, so a
 * tap on one button blocks all four for 750 ms. Tapping the background leaves the popup open.
 */
using System;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using Plugin.StoreReview;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogSettingsMore : Rg.Plugins.Popup.Pages.PopupPage
	{
		DialogSettingsMoreViewModel _viewModel;
		/// <summary>
		/// Shared by all four touch handlers. It starts at MinValue so the first tap is always
		/// accepted.
		/// </summary>
		DateTime _lastButtonClickedTick;
		public bool Visible { get; set; }

		public DialogSettingsMore()
		{
			this._lastButtonClickedTick = DateTime.MinValue;

			this.BindingContext = this._viewModel = new DialogSettingsMoreViewModel();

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

		/// <summary>
		/// Unlike the settings popup, no callback is told about closing. Only Visible is cleared
		/// before the animation starts.
		/// </summary>
		protected override void OnDisappearing()
		{
            try
            {
                try
                {
                    this.Visible = false;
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
			Model.Audio.Instance.PlaySound (Model.Audio.SOUNDS.CLICK);
			return base.OnBackButtonPressed();
		}
		protected override bool OnBackgroundClicked()
		{
			// Returning false keeps the popup open when the area outside it is tapped.
			return false;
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

        /// <summary>
        /// Draws the rate label with its icon to the right. The same layout code is repeated in the
        /// other three paint handlers.
        /// </summary>
        void SKCanvasViewRate_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                // The typeface is rebuilt from the embedded font resource on every paint and
                // disposed when the block exits.
                using (SKPaint paint = new SKPaint())
                using (var fontStream = Xamarin.Forms.Application.Current.GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (var managedStream = new SKManagedStream(fontStream))
                using (var typeface = SKTypeface.FromStream(managedStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(72);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BLUE_DARK.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Left;

                    var bounds = SKRect.Empty;
                    // The bounds are the tight glyph box measured from the baseline. Top is
                    // negative for glyphs above it, and Bottom is how far glyphs reach below it.
                    // The layout below uses both.
                    paint.MeasureText(AppResource.IDS_RATE, ref bounds);

                    var svg = new SKSvg();
                    using (var stream = this.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.rate.svg"))
                    {
                        svg.Load(stream);
                    }
                    // The icon is scaled to 1.2 times the text height. With 50 px text and a
                    // 100-unit-high SVG, the scale is 0.6 and the icon is drawn 60 px high.
                    var scale = bounds.Height * 1.2f / svg.Picture.CullRect.Height;
                    var matrix = SKMatrix.MakeScale(scale, scale);
                    // The text plus the icon are centred as one group, and the icon is placed
                    // after the text. With a 600 px canvas, 300 px of text and a 60 px icon, x =
                    // (600-300-60)/2+300 = 420. The icon's vertical centre sits on the canvas's
                    // vertical middle.
                    var translationMatrix = SKMatrix.MakeTranslation((e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale)) / 2 + bounds.Width, e.Info.Rect.MidY - svg.Picture.CullRect.Height * scale / 2);
                    // The translation is applied after the scale, so the offsets above are in
                    // canvas pixels, not in unscaled SVG units.
                    SKMatrix.PostConcat(ref matrix, translationMatrix);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    // Top plus Height equals Bottom, which is the depth of the glyphs below the
                    // baseline.
                    float descent = bounds.Top + bounds.Height;
                    // The text's x position subtracts two icon widths: with the numbers above, x =
                    // (600-300-120)/2 = 90, so the text runs 90 to 390 with a 30 px gap before the
                    // icon. For a 200 px high canvas with glyphs from -40 to 10, the baseline is
                    // 200-75-5 = 120.
                    canvas.DrawText(AppResource.IDS_RATE, (e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale * 2)) / 2, e.Info.Rect.Bottom - (e.Info.Rect.Height - bounds.Height) / 2 - descent / 2, paint);
                }
            }
            catch (Exception ex)
            {
            }
		}

        void SKCanvasViewRate_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // No touch-action filter is applied here. Whichever touch event arrives first
                // after the window triggers the action, and the shared timestamp makes the
                // following events ignored for 750 ms.
                if ((DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");
                    // Picks the store identifier string by platform: the iOS one on iOS and the
                    // other string on every other platform.
                    CrossStoreReview.Current.OpenStoreReviewPage(Device.RuntimePlatform == "iOS" ? "YOUR_APP_STORE_ID" : "YOUR_ANDROID_PACKAGE_NAME");
                }
                // The event is marked handled on every call so SkiaSharp keeps sending the rest of
                // the gesture to this view.
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
		}

        /// <summary>
        /// Same layout as the rate button, with the contact label and the e-mail icon.
        /// </summary>
        void SKCanvasViewMail_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                using (SKPaint paint = new SKPaint())
                using (var fontStream = Xamarin.Forms.Application.Current.GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (var managedStream = new SKManagedStream(fontStream))
                using (var typeface = SKTypeface.FromStream(managedStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(72);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BLUE_DARK.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Left;

                    var bounds = SKRect.Empty;
                    paint.MeasureText(AppResource.IDS_CONTACT, ref bounds);

                    var svg = new SKSvg();
                    using (var stream = this.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.email.svg"))
                    {
                        svg.Load(stream);
                    }
                    var scale = bounds.Height * 1.2f / svg.Picture.CullRect.Height;
                    var matrix = SKMatrix.MakeScale(scale, scale);
                    var translationMatrix = SKMatrix.MakeTranslation((e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale)) / 2 + bounds.Width, e.Info.Rect.MidY - svg.Picture.CullRect.Height * scale / 2);
                    SKMatrix.PostConcat(ref matrix, translationMatrix);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    float descent = bounds.Top + bounds.Height;
                    canvas.DrawText(AppResource.IDS_CONTACT, (e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale * 2)) / 2, e.Info.Rect.Bottom - (e.Info.Rect.Height - bounds.Height) / 2 - descent / 2, paint);
                }
            }
            catch (Exception ex)
            {
            }
		}

        void SKCanvasViewMail_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if ((DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");
                    // Opens a mail composer addressed to the support constant. The subject
                    // template gets one argument such as "1.2 / 34 / Android", made from the
                    // version, the build number and the runtime platform.
                    Email.ComposeAsync(new EmailMessage
                    {
                        To = new System.Collections.Generic.List<string> { Const.EMAIL_SUPPORT },
                        Subject = string.Format(AppResource.IDS_EMAIL_SUBJECT, string.Format("{0} / {1} / {2}", DependencyService.Get<DependencyServices.IVersionInfo>().GetVersion(), DependencyService.Get<DependencyServices.IVersionInfo>().GetBuildNumber(), Device.RuntimePlatform)),
                        BodyFormat = EmailBodyFormat.PlainText
                    });
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
		}

        /// <summary>
        /// Same layout as the rate button, with the privacy label and icon.
        /// </summary>
        void SKCanvasViewPrivacy_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                using (SKPaint paint = new SKPaint())
                using (var fontStream = Xamarin.Forms.Application.Current.GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (var managedStream = new SKManagedStream(fontStream))
                using (var typeface = SKTypeface.FromStream(managedStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(72);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BLUE_DARK.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Left;

                    var bounds = SKRect.Empty;
                    paint.MeasureText(AppResource.IDS_PRIVACY, ref bounds);

                    var svg = new SKSvg();
                    using (var stream = this.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.privacy.svg"))
                    {
                        svg.Load(stream);
                    }
                    var scale = bounds.Height * 1.2f / svg.Picture.CullRect.Height;
                    var matrix = SKMatrix.MakeScale(scale, scale);
                    var translationMatrix = SKMatrix.MakeTranslation((e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale)) / 2 + bounds.Width, e.Info.Rect.MidY - svg.Picture.CullRect.Height * scale / 2);
                    SKMatrix.PostConcat(ref matrix, translationMatrix);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    float descent = bounds.Top + bounds.Height;
                    canvas.DrawText(AppResource.IDS_PRIVACY, (e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale * 2)) / 2, e.Info.Rect.Bottom - (e.Info.Rect.Height - bounds.Height) / 2 - descent / 2, paint);
                }
            }
            catch (Exception ex)
            {
            }
		}

        /// <summary>
        /// Declared async void so it can await the browser call and still match the touch event
        /// handler signature.
        /// </summary>
        async void SKCanvasViewPrivacy_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if ((DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");
                    await Browser.OpenAsync(Const.URL.PRIVACY_SITE);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
		}

        /// <summary>
        /// Same layout as the rate button, with the share label and the dark share icon.
        /// </summary>
        void SKCanvasViewShare_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();
                using (SKPaint paint = new SKPaint())
                using (var fontStream = Xamarin.Forms.Application.Current.GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                using (var managedStream = new SKManagedStream(fontStream))
                using (var typeface = SKTypeface.FromStream(managedStream))
                {
                    paint.Typeface = typeface;
                    paint.TextSize = CanvasBase.SizeCalculator(72);
                    paint.IsAntialias = true;
                    paint.Color = Colors.BLUE_DARK.ToSKColor();
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Left;

                    var bounds = SKRect.Empty;
                    paint.MeasureText(AppResource.IDS_SHARE, ref bounds);

                    var svg = new SKSvg();
                    using (var stream = this.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.share_dark.svg"))
                    {
                        svg.Load(stream);
                    }
                    var scale = bounds.Height * 1.2f / svg.Picture.CullRect.Height;
                    var matrix = SKMatrix.MakeScale(scale, scale);
                    var translationMatrix = SKMatrix.MakeTranslation((e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale)) / 2 + bounds.Width, e.Info.Rect.MidY - svg.Picture.CullRect.Height * scale / 2);
                    SKMatrix.PostConcat(ref matrix, translationMatrix);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    float descent = bounds.Top + bounds.Height;
                    canvas.DrawText(AppResource.IDS_SHARE, (e.Info.Rect.Width - bounds.Width - (svg.Picture.CullRect.Width * scale * 2)) / 2, e.Info.Rect.Bottom - (e.Info.Rect.Height - bounds.Height) / 2 - descent / 2, paint);
                }
            }
            catch (Exception ex)
            {
            }
		}

        async void SKCanvasViewShare_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if ((DateTime.Now - this._lastButtonClickedTick).TotalMilliseconds > 750)
                {
                    this._lastButtonClickedTick = DateTime.Now;

                    ButtonClickAnimator.Click(sender, "");
                    // The invite template gets a line break as its first argument and the share
                    // address as its second. The app name is the title of the share sheet.
                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Text = string.Format(AppResource.IDS_SHARE_INVITE, System.Environment.NewLine, Const.URL.SHARE_SITE),
                        Title = AppResource.IDS_APPNAME
                    });
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
		}
	}
}
