/*
 * A popup page that lists a level pack's levels and reports level taps and its own closing to a
 * callback given at construction. The view model is created before InitializeComponent so the XAML
 * bindings resolve against it, and Pack reads and writes through it. Visible is set when the page
 * appears and cleared when it disappears, which is also when the callback's OnClose runs. Item
 * taps are throttled to one per 750 ms before being forwarded with the pack and the item's index.
 */
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using Rg.Plugins.Popup.Pages;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogLevels : PopupPage
    {
        public bool Visible { get; set; }

        private IDialogLevelsCallback _callback;
        private DialogLevelsViewModel _viewModel;
        /// <summary>
        /// Starting at MinValue lets the first tap always pass the 750 ms throttle.
        /// </summary>
        private DateTime _lastButtonClickedTick = DateTime.MinValue;

        public LevelPack Pack { get => _viewModel.Pack; set => _viewModel.Pack = value; }

        public DialogLevels(IDialogLevelsCallback callback)
        {
            _callback = callback;
            BindingContext = _viewModel = new DialogLevelsViewModel();

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                Visible = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + " " + ex.StackTrace);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The inner try lets the disappearing animation still begin if the callback's
                // OnClose throws.
                try
                {
                    Visible = false;
                    _callback.OnClose();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message + " " + ex.StackTrace);
                }
                base.OnDisappearingAnimationBegin();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + " " + ex.StackTrace);
            }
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

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try
            {
                ButtonClickAnimator.Click(sender);
                PopupHelper.HidePopup(this);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + " " + ex.StackTrace);
            }
        }

        void CollectionViewItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Only a Grid whose BindingContext is a list item yields an item; any other sender
                // gives null and the tap is ignored.
                DialogLevelsListItem item = (sender as Grid)?.BindingContext as DialogLevelsListItem;

                if (item != null)
                {
                    // Say a tap is forwarded at 0 ms: a tap at 500 ms is dropped, and one at 800
                    // ms is forwarded. The timestamp moves only when a tap is forwarded.
                    if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 750)
                    {
                        // The click animation runs on the Grid's parent, not on the Grid itself.
                        ButtonClickAnimator.Click((sender as View)?.Parent);
                        _callback.OnLevelClicked(_viewModel.Pack, item.Index);
                        _lastButtonClickedTick = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + " " + ex.StackTrace);
            }
        }

        internal void ScrollTo(int currentLevel)
        {
            // The level number is used directly as the collection view's item index and centred
            // without animation.
            _collectionView.ScrollTo(currentLevel, position: ScrollToPosition.Center, animate: false);
        }
    }
}
