/*
 * Shows the level-pack list as a popup bound to its own view model, and passes close events and
 * taps on unlocked packs to the callback given at construction. Taps on packs are throttled by
 * time, and errors in the event handlers are swallowed.
 */
using OneLineDrawingDuel.Util;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogLevelPacks : PopupPage
    {
        /// <summary>
        /// Receives OnClose when the popup disappears and OnPackClicked for each accepted tap on an
        /// unlocked pack.
        /// </summary>
        private IDialogLevelPacksCallback _callback;
        private DialogLevelPacksViewModel _viewModel;
        /// <summary>
        /// Time of the last accepted pack tap; starting at MinValue lets the first tap pass the 750
        /// ms check.
        /// </summary>
        private DateTime _lastButtonClickedTick;

        public DialogLevelPacks(IDialogLevelPacksCallback callback)
        {
            _lastButtonClickedTick = DateTime.MinValue;
            _callback = callback;
            // The view model is assigned before InitializeComponent, so bindings created there
            // already have a context.
            BindingContext = _viewModel = new DialogLevelPacksViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// True between OnAppearing and OnDisappearing.
        /// </summary>
        public bool Visible { get; set; }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                Visible = true;
            }
            catch (Exception)
            { }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The inner try lets the disappearing animation start even if the callback throws.
                try
                {
                    Visible = false;
                    _callback.OnClose();
                }
                catch (Exception)
                { }
                OnDisappearingAnimationBegin();
            }
            catch (Exception)
            { }
        }

        protected override bool OnBackButtonPressed()
        {
            Model.Audio.Instance.PlaySound(Model.Audio.SOUNDS.CLICK);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender);
                PopupHelper.HidePopup(this);
            }
            catch (Exception)
            { }
        }

        private void CollectionViewItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                object bindingContext = (sender as Grid)?.BindingContext;
                if (bindingContext is DialogLevelPacksListItem dialogLevelPacksListItem)
                {
                    var now = DateTime.Now;
                    // Example: an accepted tap at 0 ms makes a tap at 500 ms do nothing, while a
                    // tap at 800 ms is accepted; taps on locked packs animate but never reset the
                    // timer.
                    if ((now - _lastButtonClickedTick).TotalMilliseconds > 750) // Avoid spamming
                    {
                        ButtonClickAnimator.Click((sender as Xamarin.Forms.View)?.Parent);
                        if (dialogLevelPacksListItem.Locked == false)
                        {
                            _callback.OnPackClicked(dialogLevelPacksListItem.Pack);
                            _lastButtonClickedTick = now;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        internal void ScrollTo(int index)
        {
            // Group index -1 means the list is not grouped; the item is centred without animation.
            _collectionView.ScrollTo(index, -1, Xamarin.Forms.ScrollToPosition.Center, false);
        }
    }
}
