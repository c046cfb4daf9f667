/*
 * Shows the connected players in a popup and turns a tap on a row, on a row's duel button or on
 * the new game button into one call on the callback given to the constructor. All three kinds of
 * tap share one timestamp, so within a second only the first of them acts. Assigning Users hands
 * the list to the view model bound to the page, and shows the no-users label when the view model's
 * list ends up empty. Visible follows the popup's appearing and disappearing, and disappearing
 * also reports OnClose to the callback.
 */
using System;
using System.Collections.Generic;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Util;
using Rg.Plugins.Popup.Pages;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI.Dialog
{
    /// <summary>
    /// Connected players: a tap on a row shows the player's profile, its duel button invites the
    /// player, and the new game button waits for a random opponent.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogUsers : PopupPage
    {
        private IDialogUsersCallback _callback;
        private DialogUsersViewModel _viewModel;
        /// <summary>
        /// MinValue lets the very first tap pass the one-second check.
        /// </summary>
        private DateTime _lastButtonClickedTick = DateTime.MinValue;

        public bool Visible { get; set; }

        public List<UserDataShort> Users
        {
            set
            {
                _viewModel.UsersModel = value;
                _labelNoUsers.IsVisible = _viewModel.Users.Count == 0;
            }
        }

        public DialogUsers(IDialogUsersCallback callback)
        {
            _callback = callback;
            // _viewModel has to exist before the Users setter runs, because the setter reads it.
            BindingContext = _viewModel = new DialogUsersViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Visible = true;
        }

        protected override void OnDisappearing()
        {
            try
            {
                Visible = false;
                // Any exception from the callback is dropped here, so disappearing does not throw
                // from this method.
                _callback.OnClose();
            }
            catch (Exception) { }
        }

        protected override bool OnBackButtonPressed()
        {
            Model.Audio.Instance.PlaySound(Model.Audio.SOUNDS.CLICK);
            return base.OnBackButtonPressed();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            ButtonClickAnimator.Click(sender);
            PopupHelper.HidePopup(this);
        }

        void SKCanvasViewIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e) => DialogHighscore.SKCanvasViewIcon_PaintSurface(sender, e);

        /// <summary>
        /// Taps within one second of the last accepted one are ignored, so a double tap acts once.
        /// </summary>
        void Clicked(object sender, Action action)
        {
            // A skipped tap does not move the timestamp: after a tap accepted at 0 s, a tap at 0.5
            // s is ignored and a tap at 1.2 s is accepted.
            if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
            {
                _lastButtonClickedTick = DateTime.Now;
                ButtonClickAnimator.Click(sender);
                action();
            }
        }

        void CollectionViewItem_Tapped(object sender, EventArgs e)
        {
            if ((sender as BindableObject)?.BindingContext is DialogUsersListItem item)
                Clicked(sender, () => _callback.OnUserClicked(item.Id));
        }

        void InviteButton_Tapped(object sender, EventArgs e)
        {
            if ((sender as BindableObject)?.BindingContext is DialogUsersListItem item)
                Clicked(sender, () => _callback.OnInviteClicked(item.Id));
        }

        /// <summary>
        /// -1 goes where the row buttons pass a player's Id.
        /// </summary>
        void NewGameButton_Tapped(object sender, EventArgs e) => Clicked(sender, () => _callback.OnStartNewGame(-1));
    }
}
