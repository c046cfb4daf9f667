/*
 * Shows a popup with a message and reports its closing to an optional callback. The text is kept
 * in _text because the label only exists after InitializeComponent, and OnAppearing then copies it
 * into the label. The view model sizes the dialog from the main page width.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.ViewModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogInfo : PopupPage
    {
        private IDialogInfoCallback _callback { get; set; }
        private DialogInfoViewModel _viewModel;
        private string _text = "";

        public string Text
        {
            // Writes the label directly, so it must not be set before InitializeComponent has run.
            set { _labelInfo.Text = _text = value; }
        }

        public DialogInfo(string text, IDialogInfoCallback callback = null)
        {
            BindingContext = _viewModel = new DialogInfoViewModel();
            _text = text;
            _callback = callback;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Text = _text;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every disappearance, whether the popup was closed by the button, the back
            // button or a background tap.
            if(_callback != null)
                _callback.OnClosed();
        }

        protected override bool OnBackButtonPressed()
        {
            Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        private async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender);
                await PopupHelper.HidePopup(this);
            }
            catch (Exception)
            {
            }
        }
    }

    public class DialogInfoViewModel : ViewModelBase
    {
        public DialogInfoViewModel() : base() { }

        public int DialogWidth
        {
            // Truncates to an int, so a main page width of 401 gives 320.
            get { return (int)(Application.Current.MainPage.Width * 0.8); }
        }
    }
}
