/*
 * Shows a popup that asks the player to accept or decline an opponent's invitation. One SkiaSharp
 * canvas draws the opponent's avatar, flag, name, position and score, and two more canvases draw
 * the Cancel and Accept buttons, whose touches are reported to the callback given to the
 * constructor. Both buttons share the Busy flag and one click timestamp, so while Busy is set or
 * within one second of any button click, neither fires. The back button goes through the Cancel
 * path. Opponent updates the question label, so it should be set after construction, once the XAML
 * controls exist.
 */
using OneLineDrawingDuel.Resources;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogInvitationAsk : PopupPage
    {
        private DialogInvitationAskViewModel _viewModel;
        private IDialogInvitationAskCallback _callback;
        private JSON.UserDataShort _opponent;
        private bool _buttonsEnabled;
        private Model.GAMESTATE _lastState;
        /// <summary>
        /// Shared by both buttons and the back key as a one-second debounce; starting at MinValue
        /// lets the first click always pass.
        /// </summary>
        private DateTime _lastButtonClickedTick;

        public JSON.UserDataShort Opponent
        {
            set
            {
                _opponent = value;
                // The null-conditional lets a null opponent be set without throwing; the label
                // then shows the format with an empty name.
                _labelQuestion.Text = string.Format(AppResource.IDS_OPPONENT_INVITATION, _opponent?.Name);
            }
            get
            {
                return _opponent;
            }
        }

        /// <summary>
        /// Write-only. While true it shows the spinner and blocks both button callbacks, but the
        /// opponent canvas still reacts to touches.
        /// </summary>
        public bool Busy
        {
            set
            {
                _activityIndicator.IsVisible = value;
                _activityIndicator.IsRunning = value;
                _buttonsEnabled = !value;
            }
        }

        public Model.GAMESTATE LastState
        {
            get { return _lastState; }
            set
            {
                _lastState = value;
                // IsPractice is true only when the last state is GAME_PRACTICE.
                _viewModel.IsPractice = (_lastState == Model.GAMESTATE.GAME_PRACTICE);
            }
        }

        public DialogInvitationAsk(IDialogInvitationAskCallback callback)
        {
            _buttonsEnabled = true;
            _lastButtonClickedTick = DateTime.MinValue;

            // The view model is created before InitializeComponent, so the XAML bindings find
            // their context and LastState can be set right after construction.
            BindingContext = _viewModel = new DialogInvitationAskViewModel();
            _callback = callback;

            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Passing a null event makes the Cancel handler treat this as a press, so the back key
            // obeys the same Busy and debounce checks. Returning true stops the popup from closing
            // on its own.
            SKCanvasViewButtonCancel_Touch(null, null);
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        private void SKCanvasViewOpponent_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

                canvas.Clear();

                if (Opponent != null)
                {
                    int icon = Opponent.Icon;
                    // Out-of-range icon numbers fall back to avatar 1, so the resource name always
                    // points to an existing file.
                    if (Opponent.Icon < 1 || Opponent.Icon > Model.Const.ICON_COUNT)
                    {
                        icon = 1;
                    }
                    SKSvg svg = new SKSvg();
                    using (System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.avatar.{icon}.svg"))
                    {
                        svg.Load(stream);
                    }
                    // Sized at 80% of the smaller side; on a 600x400 canvas the avatar's longer
                    // side becomes 320 px.
                    float avatarSize = Math.Min(e.Info.Width, e.Info.Height) * 0.8f;
                    float mainSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    float scale = avatarSize / mainSize;
                    SkiaSharp.SKMatrix matrix = SKMatrix.MakeScale(scale, scale);
                    // Centres the scaled avatar inside the left half of the canvas (integer
                    // half-width). Example: width 600 and scaled width 320 give (300-320)/2 = -10.
                    float xTrans = (e.Info.Width / 2 - svg.Picture.CullRect.Width * scale) / 2;
                    // The avatar starts a tenth of the canvas height from the top.
                    SKMatrix trans = SkiaSharp.SKMatrix.MakeTranslation(xTrans, e.Info.Height / 10f);
                    SKMatrix.PostConcat(ref matrix, trans);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    int flag = Opponent.Flag;
                    if (Opponent.Flag < 1 || Opponent.Flag > Model.Const.FLAG_COUNT)
                    {
                        flag = 1;
                    }
                    svg = new SKSvg();
                    using (System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.flag.{flag}.svg"))
                    {
                        svg.Load(stream);
                    }
                    mainSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                    scale = avatarSize / mainSize;
                    // The flag's longer side is a quarter of the avatar size, e.g. 80 px for a 320
                    // px avatar.
                    scale /= 4f;
                    matrix = SKMatrix.MakeScale(scale, scale);
                    // Shifting left by half the flag's scaled width centres the flag on the
                    // avatar's left edge.
                    trans = SkiaSharp.SKMatrix.MakeTranslation(xTrans - svg.Picture.CullRect.Width * scale / 2, (avatarSize / 10f));
                    SKMatrix.PostConcat(ref matrix, trans);
                    canvas.DrawPicture(svg.Picture, ref matrix);

                    using (SKPaint paint = new SKPaint())
                    {
                        using (System.IO.Stream fontStream = Application.Current.GetType().Assembly.GetManifestResourceStream(Model.Const.FONT.RESOURCE))
                        using (SKManagedStream stream = new SKManagedStream(fontStream))
                        using (SKTypeface fontFile = SKTypeface.FromStream(stream))
                        {
                            paint.Typeface = fontFile;
                            paint.TextSize = CanvasBase.SizeCalculator(72); // dp
                            paint.IsAntialias = true;
                            paint.Color = Model.Colors.BLUE_DARK.ToSKColor();
                            paint.IsStroke = false;
                            paint.FakeBoldText = true;
                            paint.TextAlign = SKTextAlign.Left;

                            SKRect textBounds = SKRect.Empty;
                            paint.MeasureText(Opponent.Name, ref textBounds);

                            // Shrinks the text by 5% per step until the name's height is at most a
                            // quarter of the canvas height.
                            while (textBounds.Height > e.Info.Rect.Height / 4)
                            {
                                paint.TextSize *= 0.95f;
                                paint.MeasureText(Opponent.Name, ref textBounds);
                            }

                            // Captured after fitting the height but before fitting the width, so
                            // the position and score lines use the height-fitted size even when a
                            // long name shrinks further.
                            float posSize = paint.TextSize;
                            while (textBounds.Width > e.Info.Rect.Width / 2)
                            {
                                paint.TextSize *= 0.95f;
                                paint.MeasureText(Opponent.Name, ref textBounds);
                            }

                            // The text is left-aligned and starts at MidX, so the name fills the
                            // right half, the width its loop fitted it to.
                            canvas.DrawText(Opponent.Name, e.Info.Rect.MidX, e.Info.Rect.Height * 0.85f, paint);

                            paint.TextSize = posSize / 2;
                            // The position line sits 1.5 times the height-fitted size above the
                            // name's baseline, at half that size.
                            float yPos = e.Info.Rect.Height * 0.85f - posSize * 1.5f;
                            canvas.DrawText(string.Format("{0}: {1}", AppResource.IDS_POSITION, Opponent.Position), e.Info.Rect.MidX, yPos, paint);
                            paint.MeasureText(Opponent.Name, ref textBounds);
                            canvas.DrawText(string.Format("{0}: {1}", AppResource.IDS_SCORE, Opponent.Score), e.Info.Rect.MidX, yPos - textBounds.Height * 1.5f, paint);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewOpponent_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // Only the press fires the callback, so a single tap reports the opponent once.
                if (e.ActionType == SKTouchAction.Pressed)
                {
                    Model.Audio.Instance.PlaySound(Model.Audio.SOUNDS.CLICK);
                    // Neither Busy nor the debounce applies here, and the opponent passed may be
                    // null.
                    _callback.OnOpponentClicked(_opponent);
                }
                // Marking the event handled keeps the SkiaSharp view sending the rest of the touch
                // sequence to this handler.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewButtonCancel_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

                canvas.Clear();

                // The button is inset by a tenth of the canvas width on each side.
                CanvasHelper.DrawButton(canvas, new SKRect(e.Info.Rect.Left + e.Info.Width / 10f, e.Info.Rect.Top, e.Info.Rect.Right - e.Info.Width / 10f, e.Info.Rect.Bottom), AppResource.IDS_CANCEL);
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewButtonCancel_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if (_buttonsEnabled)
                {
                    // A null event comes from the back key. Both Pressed and Released qualify, and
                    // the debounce below stops one quick tap from firing twice.
                    if (e == null || e.ActionType == SKTouchAction.Pressed || e.ActionType == SKTouchAction.Released)
                    {
                        // Example: a press at t and its release at t+200 ms fire OnCancel once;
                        // the release is dropped.
                        if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
                        {
                            Util.ButtonClickAnimator.Click(sender);
                            _callback.OnCancel();
                            _lastButtonClickedTick = DateTime.Now;
                        }
                    }
                }

                // The back key passes no event, so there is nothing to mark as handled.
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewButtonOk_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

                canvas.Clear();

                // Drawn the same way as the Cancel button, with the accept label.
                CanvasHelper.DrawButton(canvas, new SKRect(e.Info.Rect.Left + e.Info.Width / 10f, e.Info.Rect.Top, e.Info.Rect.Right - e.Info.Width / 10f, e.Info.Rect.Bottom), AppResource.IDS_ACCEPT);
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewButtonOk_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if (_buttonsEnabled)
                {
                    if (e.ActionType == SKTouchAction.Pressed || e.ActionType == SKTouchAction.Released)
                    {
                        // The timestamp is shared, so a Cancel within the last second also blocks
                        // Accept.
                        if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
                        {
                            Util.ButtonClickAnimator.Click(sender);
                            _callback.OnAccept();
                            _lastButtonClickedTick = DateTime.Now;
                        }
                    }
                }

                // Set even when Busy, so touches on the disabled button are still consumed.
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
