/*
 * Shows a popup listing high-score players, filling its view model only after the appearing
 * animation ends and the caller has supplied the list through Users. OnAppearing sets the shared
 * _visible flag. OnAppearingAnimationEnd then checks every 50 ms until the list arrives or the
 * popup disappears, centers the view model's User and fades the list in. OnDisappearing clears the
 * flag, which ends that wait, and tells the callback the popup closed. Row taps pass the player's
 * Id to the callback at most about once per second, and each row's icon canvas draws an avatar
 * with a small flag at its top-left.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.JSON;
using System.Threading.Tasks;

namespace OneLineDrawingDuel.GUI.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogHighscore : PopupPage
    {
        private IDialogHighscoreCallback _callback = null;
        private bool _visible = false;
        private DialogHighscoreViewModel _viewModel = null;
        private List<UserDataShort> _usersList = null;
        /// <summary>
        /// MinValue lets the very first row tap pass the one-second throttle.
        /// </summary>
        private DateTime _lastButtonClickedTick = DateTime.MinValue;

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// Write-only; it may be set before or after the popup appears, since
        /// OnAppearingAnimationEnd waits for it.
        /// </summary>
        public List<UserDataShort> Users
        {
            set { _usersList = value; }
        }

        public DialogHighscore(IDialogHighscoreCallback callback)
        {
            _callback = callback;
            // The view model is assigned before InitializeComponent, so the XAML bindings already
            // have it as their context when built.
            BindingContext = _viewModel = new DialogHighscoreViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                _visible = true;
            }
            catch (Exception) { }
        }

        protected override async void OnAppearingAnimationEnd()
        {
            try
            {
                base.OnAppearingAnimationEnd();

                // Ends when Users is set or when OnDisappearing clears _visible; without the
                // _visible check, closing before any list arrived would leave this loop running
                // forever.
                while(_usersList == null && _visible)
                {
                    await Task.Delay(50);
                }

                if (!_visible)
                {
                    return;
                }

                _viewModel.UsersModel = _usersList;

                await Task.Delay(50);
                
                // Centers the view model's User entry without animation before the list becomes
                // visible.
                _collectionView.ScrollTo(_viewModel.User, position: ScrollToPosition.Center, animate: false);
                // The list starts transparent (XAML) and fades in once it holds the players.
                await _collectionView.FadeTo(1);
            }
            catch (Exception) { }
        }

        protected override void OnDisappearing()
        {
            try
            {
                try
                {
                    _visible = false;
                    // The inner try lets OnDisappearingAnimationBegin still run if the callback
                    // throws.
                    _callback.OnClose();
                }
                catch (Exception) { }

                this.OnDisappearingAnimationBegin();
            }
            catch (Exception) { }
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            Audio.Instance.PlaySound(Audio.SOUNDS.CLICK,false);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return base.OnBackgroundClicked();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            try 
            {
                ButtonClickAnimator.Click(sender);
                PopupHelper.HidePopup(this);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the row's UserDataShort; an Icon or Flag outside 1 to the matching Const count
        /// falls back to resource 1.
        /// </summary>
        internal static void SKCanvasViewIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var data = (sender as SKCanvasView)?.BindingContext as UserDataShort;
                if (data == null)
                {
                    return;
                }

                var canvas = e.Surface.Canvas;
                canvas.Clear();

                int iconNr = 1;
                if (data.Icon >= 1 && data.Icon <= Const.ICON_COUNT)
                {
                    iconNr = data.Icon;
                }

                SKSvg svg = new SKSvg();
                using (var stream = typeof(DialogHighscore).Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.avatar.{0}.svg", iconNr)))
                {
                    svg.Load(stream);
                }

                // Example: a 100x80 canvas gives size 64; an avatar whose cull rect is 200 wide
                // gets scale 0.32, then moves by 8 px, so it spans 8 to 72 px.
                var size = Math.Min(e.Info.Width, e.Info.Height) * 0.8f;
                var scale = size / Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);
                var matrix = SKMatrix.MakeScale(scale, scale);
                var matrix2 = SKMatrix.MakeTranslation(size / 8f, size / 8f);
                SKMatrix.PostConcat(ref matrix, matrix2);
                canvas.DrawPicture(svg.Picture, ref matrix);

                int flagNr = 1;
                if (data.Flag >= 1 && data.Flag <= Const.FLAG_COUNT)
                {
                    flagNr = data.Flag;
                }

                svg = new SKSvg();
                using (var stream = typeof(DialogHighscore).Assembly.GetManifestResourceStream(string.Format("OneLineDrawingDuel.Resources.flag.{0}.svg", flagNr)))
                {
                    svg.Load(stream);
                }

                // The flag is scaled to a third of the avatar's size and offset by size/16; with
                // size 64 it is about 21 px across starting at 4 px, and it is drawn after the
                // avatar so it sits on top.
                scale = size / Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height) / 3f;
                matrix = SKMatrix.MakeScale(scale, scale);
                matrix2 = SKMatrix.MakeTranslation(size / 16f, size / 16f);
                SKMatrix.PostConcat(ref matrix, matrix2);
                canvas.DrawPicture(svg.Picture, ref matrix);
            }
            catch(Exception) { }
        }

        void SKCanvasViewSeparator_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var data = (sender as SKCanvasView)?.BindingContext as DialogHighscoreListItem;
                if(data == null)
                {
                    return;
                }

                // The player's own row returns before the clear, so its separator gets no
                // dark-blue fill.
                if(data.IsMe)
                {
                    return;
                }

                e.Surface.Canvas.Clear(Colors.BLUE_DARK.ToSKColor());
            }
            catch (Exception) { }
        }

        void CollectionViewItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                var data = (sender as Grid)?.BindingContext as DialogHighscoreListItem;
                if (data != null)
                {
                    // Example: a tap accepted at 0 ms blocks one at 600 ms, and one at 1200 ms
                    // goes through.
                    if((DateTime.Now-_lastButtonClickedTick).TotalMilliseconds > 1000)
                    {
                        ButtonClickAnimator.Click(sender as Grid);
                        _callback.OnUserClicked(data.Id);
                        // The time is stored only after OnUserClicked returns, so if the callback
                        // throws, the next tap is not held back.
                        _lastButtonClickedTick = DateTime.Now;
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
