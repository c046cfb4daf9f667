/*
 * Shows a question in a popup with two canvas-drawn buttons and reports which button was tapped to
 * the callback given at construction. The constructor stores the texts before InitializeComponent
 * builds the view, OnAppearing copies the question into the label, and each paint handler draws
 * its button's text. Both touch handlers share one timestamp, so a tap on either button blocks
 * both for one second.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using OneLineDrawingDuel.Model;
using SkiaSharp;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Color = Xamarin.Forms.Color;
using OneLineDrawingDuel.Resources;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogQuestion : PopupPage
    {
        private DialogQuestionViewModel _viewModel;
        private IDialogQuestionCallback _callback;

        private String _questionText = "";
        public String QuestionText
        {
            get { return _labelQuestion.Text; }
            // Writes the label and the stored field together; the getter reads the label, so it
            // works only after InitializeComponent has created it.
            set { _labelQuestion.Text = _questionText = value; }
        }
        private String _leftButtonText = "";
        private String _rightButtonText = "";

        /// <summary>
        /// Starting at MinValue makes the first press always pass the 1000 ms check.
        /// </summary>
        private DateTime _lastButtonClickedTick = DateTime.MinValue;

        public DialogQuestion(IDialogQuestionCallback callback, String question, String leftButtonText, String rightButtonText)
        {
            BindingContext = _viewModel = new DialogQuestionViewModel();
            _callback = callback;
            _questionText = question;
            _leftButtonText = leftButtonText;
            _rightButtonText = rightButtonText;
            // The label exists only after this call, which is why the constructor sets the field
            // directly rather than the QuestionText property.
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.QuestionText = _questionText;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // dismiss the dialog.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void SKCanvasViewButtonLeft_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;

                canvas.Clear();
                // Negative inflation shrinks the rectangle on each side: a 200 by 100 surface
                // gives insets of 20 and 10, leaving a 160 by 80 button.
                CanvasHelper.DrawButton(canvas, SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.1f), (int)(e.Info.Rect.Height * -0.1f)), _leftButtonText);
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewButtonRight_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                SKCanvas canvas = e.Surface.Canvas;

                canvas.Clear();
                CanvasHelper.DrawButton(canvas, SKRectI.Inflate(e.Info.Rect, (int)(e.Info.Rect.Width * -0.1f), (int)(e.Info.Rect.Height * -0.1f)), _rightButtonText);
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewLeftButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // Only a press passes this check, and no more than one press within 1000 ms.
                if ((e == null || e.ActionType == SKTouchAction.Pressed) && (DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
                {
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, false);
                    _callback.OnReplyLeft(this);
                    _lastButtonClickedTick = DateTime.Now;
                }
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SKCanvasViewRightButton_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                // Reads and writes the same timestamp as the left button.
                if ((e == null || e.ActionType == SKTouchAction.Pressed) && (DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
                {
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, false);
                    _callback.OnReplyRight(this);
                    _lastButtonClickedTick = DateTime.Now;
                }
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
