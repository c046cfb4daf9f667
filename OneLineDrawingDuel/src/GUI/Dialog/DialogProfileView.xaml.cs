/*
 * Shows a player's profile in a popup: name, play count, position, score, how long ago they
 * registered and were last seen, an avatar, a flag with its name, and a win/loss bar. The caller
 * assigns UserData, which is stored in a small view model that also serves as BindingContext and
 * raises change notifications for DataAvailable and NoDataAvailable. When the popup appears, the
 * labels are filled at once. After the opening animation, the page polls every 50 ms until
 * UserData is set or the popup closes, then refills the labels and invalidates the three canvases.
 * The appearing, disappearing, paint and close handlers catch and discard exceptions, so a failure
 * leaves parts blank.
 */
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.ViewModel;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogProfileView : PopupPage
    {
        /// <summary>
        /// Set once in the constructor before InitializeComponent and also used as BindingContext.
        /// The UserData property reads and writes through it.
        /// </summary>
        DialogProfileViewViewModel _viewModel = null;

        /// <summary>
        /// Assigning this is what ends the wait loop in OnAppearingAnimationEnd. The setter itself
        /// does not refresh the labels or the canvases.
        /// </summary>
        public UserData UserData
        {
            get
            {
                return _viewModel.UserData;
            }
            set
            {
                _viewModel.UserData = value;
            }
        }

        /// <summary>
        /// True from OnAppearing until OnDisappearing. The wait loop in OnAppearingAnimationEnd
        /// checks it so that polling stops once the popup closes.
        /// </summary>
        public bool Visible { get; set; } = false;

        public DialogProfileView()
        {
            BindingContext = _viewModel = new DialogProfileViewViewModel();

            InitializeComponent();
        }

        /// <summary>
        /// Label text is read from the UserData property. While UserData is null, the ?. operators
        /// yield empty values, so the labels show only their captions.
        /// </summary>
        void SetUserData(UserData userData)
        {
            this._labelName.Text = UserData?.Name;
            this._labelPlayed.Text = $"{AppResource.IDS_TOTAL_PLAYED}: {UserData?.TotalPlay}";
            this._labelPosition.Text = $"{AppResource.IDS_POSITION}: {UserData?.Position}";
            this._labelScore.Text = $"{AppResource.IDS_SCORE}: {UserData?.Score}";

            TimeSpan? span = null;
            string days = "";

            // Subtracting a nullable DateTime gives a nullable TimeSpan, so a null UserData leaves
            // span null and the text empty. Example: a registration 3.7 days ago gives TotalDays
            // 3.7, which is cut to 3 days. Anything up to one day, or a time in the future, shows
            // the today text.
            span = DateTime.Now - UserData?.Registration;
            days = span.HasValue ? (span.Value.TotalDays > 1.0f ? string.Format(AppResource.IDS_DAYS_AGO, (int)span.Value.TotalDays) : AppResource.IDS_TODAY ) : "";
            this._labelRegistrationDate.Text = AppResource.IDS_REGISTRATION_DATE + ": " + days;

            // The last-seen time uses the same rule as the registration time.
            span = DateTime.Now - UserData?.LastSeen;
            days = span.HasValue ? (span.Value.TotalDays > 1.0f ? string.Format(AppResource.IDS_DAYS_AGO, (int)span.Value.TotalDays) : AppResource.IDS_TODAY) : "";
            this._labelLastSeenDate.Text = AppResource.IDS_LAST_SEEN_DATE + ": " + days;

            // Repainting makes each paint handler read UserData again and redraw the avatar, flag
            // and bar.
            this._SKCanvasViewFlag.InvalidateSurface();
            this._SKCanvasViewIcon.InvalidateSurface();
            this._SKCanvasViewWinLose.InvalidateSurface();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Fills the labels immediately with whatever UserData holds, which may still be
                // null, before the opening animation runs.
                this.SetUserData(null);

                // Marks the popup as open so the polling in OnAppearingAnimationEnd may continue.
                this.Visible = true;
            }
            catch (Exception) { }
        }

        protected override async void OnAppearingAnimationEnd()
        {
            try
            {
                base.OnAppearingAnimationEnd();

                // UserData may be assigned after the popup is shown, so this checks every 50 ms.
                // The loop ends when data arrives or OnDisappearing clears Visible.
                while (this.UserData == null  && this.Visible == true)
                {
                    await Task.Delay(50);
                }

                if (this.Visible == false)  // eventuell zwischenzeitlich abgebrochen
                {
                    return;
                }

                // Refills the labels and repaints the canvases now that UserData is set.
                this.SetUserData(this.UserData);
            }
            catch (Exception) { }
        }

        protected override void OnDisappearing()
        {
            try
            {
                try
                {
                    // Clearing Visible first ends any wait loop still running from
                    // OnAppearingAnimationEnd. The inner try keeps a failure here from skipping
                    // base.OnDisappearing.
                    this.Visible = false;
                }
                catch (Exception) { }

                base.OnDisappearing();
            }
            catch (Exception) { }
        }

        protected override bool OnBackButtonPressed()
        {
            // Plays the click sound, then leaves the back handling and its result to the base
            // popup page.
            Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, false);

            return base.OnBackButtonPressed();
        }
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        #region SKCanvasView
        /// <summary>
        /// Draws the avatar SVG selected by UserData.Icon, falling back to avatar 1 when the number
        /// is outside 1..ICON_COUNT.
        /// </summary>
        void SKCanvasViewIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                if (this.UserData != null)
                {
                    int iconIndex = this.UserData.Icon;
                    if (this.UserData.Icon < 1 || this.UserData.Icon > Const.ICON_COUNT)
                    {
                        iconIndex = 1;
                    }

                    SKSvg svg = new SKSvg();
                    // The embedded resource name is built from the index, so every number from 1
                    // to ICON_COUNT needs a matching avatar SVG.
                    using (Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.avatar.{iconIndex}.svg"))
                    {
                        svg.Load(stream);
                    }

                    // Scales the picture uniformly so its longer side fits the canvas's shorter
                    // side, then centres it. Example: a 400x300 canvas and a 100x50 picture give
                    // scale 3, a 300x150 drawing and offset (50, 75).
                    float shortest = Math.Min(e.Info.Width, e.Info.Height);
                    float longest = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    float scale = shortest / longest;

                    SKMatrix scaling = SKMatrix.MakeScale(scale, scale);
                    SKMatrix translation = SKMatrix.MakeTranslation((e.Info.Width - svg.Picture.CullRect.Width * scale) / 2.0f, (e.Info.Height - svg.Picture.CullRect.Height * scale) / 2.0f);
                    // PostConcat applies the translation after the scale, so the offsets are in
                    // canvas pixels.
                    SKMatrix.PostConcat(ref scaling, translation);

                    canvas.DrawPicture(svg.Picture, ref scaling);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Draws the flag SVG and its localized name side by side, with the pair roughly centred.
        /// Out-of-range flag numbers fall back to flag 1.
        /// </summary>
        void SKCanvasViewFlag_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                if (this.UserData != null)
                {
                    int flagIndex = this.UserData.Flag;
                    if (this.UserData.Flag < 1 || this.UserData.Flag > Const.FLAG_COUNT)
                    {
                        flagIndex = 1;
                    }

                    using (SKPaint paint = new SKPaint())
                    {
                        // FONT
                        using (System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                        using (SKManagedStream skManagedStream = new SKManagedStream(stream))
                        using (SKTypeface typeface = SKTypeface.FromStream(skManagedStream))
                        {
                            paint.Typeface = typeface;
                            // Starts from a 64-unit size passed through CanvasBase.SizeCalculator.
                            // The loop below only ever shrinks it.
                            paint.TextSize = CanvasBase.SizeCalculator(64.0f);

                            paint.FakeBoldText = true;
                            paint.IsAntialias = true;
                            paint.Color = Colors.BLUE_DARK.ToSKColor();
                            paint.IsStroke = false;
                            paint.TextAlign = SKTextAlign.Left;

                            // TITEL
                            string title = AppResource.IDS_FLAGS.Split(';')[flagIndex - 1];
                            // IDS_FLAGS holds semicolon-separated names in flag order, so flag n
                            // uses entry n-1. The name is then title-cased for the current
                            // culture.
                            title = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(title);

                            SKRect titleRect = new SKRect();
                            paint.MeasureText(title, ref titleRect);

                            // Shrinks the text by 5% per step until it is no wider than three
                            // quarters of the canvas.
                            while (titleRect.Width > e.Info.Width * 0.75f)
                            {
                                paint.TextSize *= 0.95f;
                                paint.MeasureText(title, ref titleRect);
                            }

                            SKSvg svg = new SKSvg();
                            using (Stream svgStream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.flag.{flagIndex}.svg"))
                            {
                                svg.Load(svgStream);
                            }

                            float shortest = Math.Min(e.Info.Width, e.Info.Height);
                            float longest = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                            // The flag is fitted to 80% of the canvas's shorter side.
                            float scale = (shortest / longest) * 0.8f;

                            SKMatrix scaling = SKMatrix.MakeScale(scale, scale);
                            // Centres the flag and title as one block, then shifts it left by 30%
                            // of the flag width. The text starts 1.3 flag widths from the flag's
                            // left edge, leaving a 0.3-width gap. Example: a 1000 px canvas, a 200
                            // px flag and a 300 px title give flag x 190 and text x 450.
                            float deltaX = ((e.Info.Width - (svg.Picture.CullRect.Width * scale + titleRect.Width)) / 2.0f) - svg.Picture.CullRect.Width * scale * 0.3f;
                            SKMatrix translation = SKMatrix.MakeTranslation(deltaX, (e.Info.Height - svg.Picture.CullRect.Height * scale) / 2.0f);
                            SKMatrix.PostConcat(ref scaling, translation);

                            canvas.DrawPicture(svg.Picture, ref scaling);

                            // titleRect.Top is negative, because it lies above the baseline.
                            // Subtracting half of it puts the baseline below the centre line,
                            // which centres the text vertically.
                            canvas.DrawText(title, deltaX + svg.Picture.CullRect.Width * scale * 1.3f, e.Info.Height / 2 - titleRect.Top / 2.0f, paint);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Draws a horizontal bar at mid height, with a green win share from the left and a red
        /// loss share at the right, plus labelled counts. With no games played, it draws only the
        /// background bar and the counts.
        /// </summary>
        void SKCanvasViewWinLost_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;
                canvas.Clear();

                if (this.UserData != null)
                {
                    using (SKPaint paint = new SKPaint())
                    {
                        // FONT
                        using (System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream(Const.FONT.RESOURCE))
                        using (SKManagedStream skManagedStream = new SKManagedStream(stream))
                        using (SKTypeface typeface = SKTypeface.FromStream(skManagedStream))
                        {
                            // LOST
                            if (this.UserData.TotalPlay > 0)
                            {
                                paint.Typeface = typeface;
                                paint.TextSize = CanvasBase.SizeCalculator(44.0f);
                                paint.IsAntialias = true;
                                paint.FakeBoldText = true;

                                paint.Color = Xamarin.Forms.Color.FromHex("C4484C").ToSKColor();
                                SKRect loseRc = e.Info.Rect;
                                // Height/18 on each side of MidY makes the bar one ninth of the
                                // canvas height. For example, a 180 px canvas gives a band from 80
                                // to 100.
                                loseRc.Top = e.Info.Rect.MidY - (e.Info.Rect.Height / 18);
                                loseRc.Bottom = e.Info.Rect.MidY + (e.Info.Rect.Height / 18);
                                canvas.DrawRect(loseRc, paint);

                                paint.TextAlign = SKTextAlign.Right;
                                // Percentages use integer division and round down. For example, 7
                                // losses in 9 games show 77%.
                                canvas.DrawText($"{this.UserData.Lose} {AppResource.IDS_LOSE} ({(this.UserData.Lose * 100 / this.UserData.TotalPlay)}%)", new SKPoint(e.Info.Rect.Right, loseRc.Bottom + paint.TextSize), paint);

                                paint.Color = Model.Colors.BACKGROUND.ToSKColor();
                                SKRect winRc = e.Info.Rect;
                                winRc.Top = e.Info.Rect.MidY - (e.Info.Rect.Height / 18);
                                winRc.Bottom = e.Info.Rect.MidY + (e.Info.Rect.Height / 18);
                                // Covers the red band from the left with the background colour
                                // over the non-lost share, so red remains only at the right.
                                // Example: 9 games with 7 lost on a 900 px canvas leaves red from
                                // 200 to 900.
                                winRc.Right *= (float)(this.UserData.TotalPlay - this.UserData.Lose) / this.UserData.TotalPlay;
                                canvas.DrawRect(winRc, paint);

                                paint.Color = Model.Colors.GREEN_DARK.ToSKColor();
                                winRc = e.Info.Rect;
                                winRc.Top = e.Info.Rect.MidY - (e.Info.Rect.Height / 18);
                                winRc.Bottom = e.Info.Rect.MidY + (e.Info.Rect.Height / 18);
                                // Green then covers the won share from the left. If Win plus Lose
                                // is below TotalPlay, a background gap shows between green and
                                // red.
                                winRc.Right *= (float)this.UserData.Win / this.UserData.TotalPlay;
                                canvas.DrawRect(winRc, paint);

                                paint.TextAlign = SKTextAlign.Left;
                                // The win text sits 4 px above the bar, and the loss text one text
                                // size below it.
                                canvas.DrawText($"{this.UserData.Win} {AppResource.IDS_WON} ({(this.UserData.Win * 100 / this.UserData.TotalPlay)}%)", new SKPoint(e.Info.Rect.Left, winRc.Top - 4.0f), paint);
                            }
                            else
                            {
                                // With TotalPlay at zero or below, the percentages and bar shares
                                // would divide by zero. This branch therefore draws a plain
                                // background bar and the raw counts.
                                paint.Typeface = typeface;
                                paint.TextSize = CanvasBase.SizeCalculator(44.0f);
                                paint.IsAntialias = true;
                                paint.FakeBoldText = true;

                                paint.Color = Model.Colors.BACKGROUND.ToSKColor();

                                SKRect winRc = e.Info.Rect;
                                winRc.Top = e.Info.Rect.MidY - (e.Info.Rect.Height / 18);
                                winRc.Bottom = e.Info.Rect.MidY + (e.Info.Rect.Height / 18);
                                canvas.DrawRect(winRc, paint);

                                paint.TextAlign = SKTextAlign.Right;

                                // Loss and win counts keep the same colours and positions as in
                                // the branch with games.
                                paint.Color = Xamarin.Forms.Color.FromHex("C4484C").ToSKColor();
                                canvas.DrawText($"{this.UserData.Lose} {AppResource.IDS_LOSE}", new SKPoint(e.Info.Rect.Right, winRc.Bottom + paint.TextSize), paint);

                                paint.Color = Model.Colors.GREEN_DARK.ToSKColor();
                                paint.TextAlign = SKTextAlign.Left;
                                canvas.DrawText($"{this.UserData.Win} {AppResource.IDS_WON}", new SKPoint(e.Info.Rect.Left, winRc.Top - 4.0f), paint);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion // SKCanvasView

        /// <summary>
        /// Runs the button press animation, then closes this popup through PopupHelper.
        /// </summary>
        async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender, "");

                await PopupHelper.HidePopup(this);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Holds the profile shown by the popup. Setting UserData raises change notifications for both
    /// availability flags, but not for UserData itself.
    /// </summary>
    public class DialogProfileViewViewModel : ViewModelBase
    {
        UserData _userData = null;
        public UserData UserData
        {
            get
            {
                return _userData;
            }
            set
            {
                _userData = value;
                OnPropertyChanged(nameof(NoDataAvailable));
                OnPropertyChanged(nameof(DataAvailable));
            }
        }

        /// <summary>
        /// Always the opposite of DataAvailable, so bindings can show a placeholder while no
        /// profile is set.
        /// </summary>
        public bool NoDataAvailable
        {
            get
            {
                return this.UserData == null;
            }
        }

        public bool DataAvailable
        {
            get
            {
                return this.UserData != null;
            }
        }

    }
}
