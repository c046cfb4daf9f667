/*
 * PageMain runs both single-player practice games and online duels. It switches a game state held
 * on the view model and reacts to three inputs: touches on SkiaSharp canvases, callbacks from
 * popup dialogs, and websocket replies routed to it through
 * DataBag.Instance.CurrentWebsocketMessageHandler. Requests go out as Newtonsoft-serialized JSON
 * objects through DataBag.Instance.Online.SendMessage, and their answers arrive later in the
 * IWebsocketMessageHandler members. Those members check the current state and ignore replies that
 * no longer fit. Multi-step sequences such as connecting, invitations and the rematch prompt raise
 * _cannotHandleWebsocketMessage, which is exposed as Busy. ResetAppToMainScreen returns to the
 * menu and stops the named animations, and ConnectOnline keeps reconnecting with a growing delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using SkiaSharp.Views.Forms;

using OneLineDrawingDuel.GUI;
using OneLineDrawingDuel.GUI.Dialog;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.DependencyServices;

using Newtonsoft.Json;

using System.IO;
using System.Threading.Tasks;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.WebSocket;
using OneLineDrawingDuel.JSON.Websocket.Request;
using OneLineDrawingDuel.JSON.Websocket.Response;
using Request = OneLineDrawingDuel.JSON.Websocket.Request;
using Response = OneLineDrawingDuel.JSON.Websocket.Response;

using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System.Linq;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.GUI.Game;
using OneLineDrawingDuel.GUI.MainMenu;
using OneLineDrawingDuel.Resources;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.WebSockets;
using Rg.Plugins.Popup;
using static OneLineDrawingDuel.Model.Const;

namespace OneLineDrawingDuel.GUI
{
    [DesignTimeVisible(false)]
    public partial class PageMain : ContentPage,
        IWebsocketMessageHandler,
        ICanvasGameCallback,
        ICanvasMenuCallback,
        IDialogUsersCallback,
        IDialogNewGameWaitingCallback,
        ITimerCountDownCallback,
        ITimerCountUpCallback,
        ICanvasMenuProfileCallback,
        IDialogProfileEditCallback,
        IDialogHighscoreCallback,
        IDialogInvitationWaitingCallback,
        IDialogInvitationAskCallback,
        IDialogLevelPacksCallback,
        IDialogLevelsCallback,
        IDialogSwitchUserCallback,
        IDialogSettingsCallback,
        IDialogQuestionCallback,
        ICanvasTimerCallback,
        IDialogInfoCallback
    {
        #region properties

        /// <summary>
        /// Random GUID string created once per page instance in the constructor.
        /// </summary>
        string MYID;
        /// <summary>
        /// Set from outside through IsInBackground. ConnectOnline skips connecting while it is true
        /// and resets the retry counter instead.
        /// </summary>
        bool _isInBackground = false;
        public bool IsInBackground
        {
            get { return _isInBackground; }
            set { _isInBackground = value; }
        }

        /// <summary>
        /// When true, ConnectOnline returns at once, GetConnectedUsersTimer returns false so its
        /// repeating timer ends, and OnWebSocketDisconnected schedules no reconnect.
        /// </summary>
        bool _shutDown = false;
        public bool ShutDown
        {
            get { return _shutDown; }
            set { _shutDown = value; }
        }

        /// <summary>
        /// Null until a connected-users reply has been stored. The stored list excludes the local
        /// user, because ResponseGetConnectedUsers removes that entry before saving it.
        /// </summary>
        int? ICanvasMenuCallback.OnlineUserCount => _viewModel.ConnectedUsersData?.Count;

        #endregion

        #region instances

        /// <summary>
        /// Holds the game state, the current drawing, level pack and level, the opponent, the
        /// connected users and both game timers. It is also the page's BindingContext.
        /// </summary>
        PageMainViewModel _viewModel;

        /// <summary>
        /// _dialogUsers and _dialogNewGameWaiting are built once in the constructor and reused. The
        /// others are created on first use, and the highscore, level pack, level and switch-user
        /// dialogs are set back to null in their OnClose callbacks so the next open builds a fresh
        /// instance.
        /// </summary>
        DialogUsers _dialogUsers;
        DialogNewGameWaiting _dialogNewGameWaiting;
        DialogHighscore _dialogHighscore;
        DialogProfileView _dialogProfileView;
        DialogInvitationWaiting _dialogInvitationWaiting;
        DialogInvitationAsk _dialogInvitationAsk;
        DialogLevelPacks _dialogLevelPacks;
        DialogLevels _dialogLevels;
        DialogSwitchUser _dialogSwitchUser;
        DialogSettings _dialogSettings;

        /// <summary>
        /// Each wrapper draws into one SKCanvasView declared in XAML. The page's paint and touch
        /// handlers forward to it.
        /// </summary>
        CanvasGame _canvasGame;
        CanvasMenu _canvasMenu;
        CanvasMenuProfile _canvasMenuProfile;
        CanvasTimer _canvasTimer;
        /// <summary>
        /// The opponent slot at the top is constructed with true and the local user at the bottom
        /// with false. In practice the top slot shows the level number and record instead of a
        /// player.
        /// </summary>
        CanvasTopIcon _canvasOpponentIcon;
        CanvasTopIcon _canvasUserIcon;

        /// <summary>
        /// Platform interstitial ad resolved through DependencyService at the end of the
        /// constructor. It is used only by ShowAd.
        /// </summary>
        IAdInterstitial _ad = null;

        /// <summary>
        /// DateTime.MinValue marks that no ad check has happened yet; IsShowAdNecessary treats that
        /// case specially.
        /// </summary>
        DateTime _lastTimeAdDisplayed;
        /// <summary>
        /// Raised by QuitPracticeGame while it reopens the level dialogs itself. During that time
        /// user taps on menu items return early, but ClickedPractice(false) still passes because it
        /// checks the flag only when animation is true.
        /// </summary>
        bool _mainMenuDisabled;
        /// <summary>
        /// Shared debounce for all menu and profile buttons: an action runs only if more than 1000
        /// ms passed since the last accepted one. For example, a Settings tap 600 ms after an
        /// Online tap is ignored.
        /// </summary>
        DateTime _lastMenuClickedTick;
        /// <summary>
        /// Set by CheckAppMinVer when the build number is below the server's minimum. Online play,
        /// highscores, profile actions, invitations and cloud switching then only show the update
        /// notice.
        /// </summary>
        bool _appVersionOutdated;
        /// <summary>
        /// Set by Win when a practice win completes a level pack for the first time.
        /// QuitPracticeGame consumes it on its first call and moves it into
        /// _lastLevelPackCompleted, which tells the second call to reopen only the pack list.
        /// </summary>
        bool _levelPackCompleted;
        bool _lastLevelPackCompleted;
        /// <summary>
        /// Makes the server info and minimum-version checks run on the first OnAppearing only.
        /// </summary>
        bool _firstOnAppearing;
        /// <summary>
        /// Result of the last win: seconds left on the countdown in a duel, elapsed milliseconds in
        /// practice. It is exposed to the canvas as WinTime.
        /// </summary>
        int _winTimer;
        /// <summary>
        /// Time of the last win. ICanvasGameCallback.Touch ignores taps during the following second
        /// so the winning stroke does not also close the board.
        /// </summary>
        DateTime _winTime;
        /// <summary>
        /// Number of failed connection attempts. The retry delay is 3000 + 1000 × this value in
        /// milliseconds, capped at 30000.
        /// </summary>
        int _connectOnlineTry;
        /// <summary>
        /// Reported as IWebsocketMessageHandler.Busy. It is raised inside try/finally blocks around
        /// sequences that must not be interleaved with incoming messages.
        /// </summary>
        bool _cannotHandleWebsocketMessage;
        /// <summary>
        /// Re-entry guard so that overlapping disconnect notifications run the teardown and
        /// reconnect only once.
        /// </summary>
        bool _onWebSocketDisconnectedBlocked;
        /// <summary>
        /// User info received for a cloud switch. It is kept until the user confirms in the
        /// question dialog, whose right reply sends its GUID.
        /// </summary>
        Response.JSONGetUserInfo _switchUser;

        #endregion

        /// <summary>
        /// Construction order matters. Canvas wrappers need the XAML controls from
        /// InitializeComponent, and ConnectOnline runs synchronously up to its first await and
        /// touches _canvasMenu, so the wrappers must exist before it is called.
        /// </summary>
        public PageMain()
        {
            MYID = Guid.NewGuid().ToString();
            _lastTimeAdDisplayed =
            _lastMenuClickedTick = DateTime.MinValue;
            _firstOnAppearing = true;
            _gameOverReason = "";
            _winTime = DateTime.MinValue;
            _timerText = "";
            _lastQuitPracticeGameTick = DateTime.MinValue;

            // Creates the _SKCanvasView… and label controls used below, so every wrapper must be
            // built after this call.
            InitializeComponent();
            // The view model gets the page so it can reach back to it; the same instance becomes
            // the binding source for the XAML.
            BindingContext = _viewModel = new PageMainViewModel(this);
            _canvasMenu = new CanvasMenu(this, _SKCanvasViewMenu);
            _canvasMenuProfile = new CanvasMenuProfile(this, _SKCanvasViewMenuProfile);
            _canvasGame = new CanvasGame(_SKCanvasViewDrawing, this);
            _canvasTimer = new CanvasTimer(_SKCanvasViewTimer, this);
            _canvasOpponentIcon = new CanvasTopIcon(_SKCanvasViewTopIcon, true);
            _canvasUserIcon = new CanvasTopIcon(_SKCanvasViewBottomIcon, false);

            // Not awaited: the constructor continues while the connection is attempted and retried
            // in the background.
            ConnectOnline();

            _dialogUsers = new DialogUsers(this);
            _dialogNewGameWaiting = new DialogNewGameWaiting(this);
            // Both timers call back into this page's ITimerCountDownCallback.Tick and
            // ITimerCountUpCallback.Tick.
            _viewModel.TimerGameTimeCountDown = new TimerCountDown(this);
            _viewModel.TimerGameTimeCountUp = new TimerCountUp(this);

            // Sets the initial state through _viewModel.AppStarted and repaints both menu
            // canvases.
            ResetAppToMainScreen();

            Audio.Instance.PlayMusic(Audio.MUSICS.MUSIC1);

            _ad = DependencyService.Get<IAdInterstitial>();
        }

        #region view lifecycle stuff

        /// <summary>
        /// The server checks run once per page lifetime, on the first appearance only, not on every
        /// return to the page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_firstOnAppearing)
            {
                _firstOnAppearing = false;
                CheckInfoServer();
                CheckAppMinVer();
            }
        }

        /// <summary>
        /// Shows the server's info text in a popup when it is non-empty. Any exception is
        /// swallowed, so a failed request simply shows nothing.
        /// </summary>
        async void CheckInfoServer()
        {
            try
            {
                var info = await _viewModel.CheckInfoServer();
                if(!String.IsNullOrEmpty(info))
                    await PopupHelper.ShowPopup(new DialogInfo(info));
            }
            catch(Exception) { }
        }

        /// <summary>
        /// A minimum of zero or less means no requirement. Example: minimum 12 and build 10 sets
        /// the outdated flag and shows the update notice; minimum 12 and build 12 clears it. On an
        /// exception the flag keeps its previous value.
        /// </summary>
        async void CheckAppMinVer()
        {
            try
            {
                var minVersion = await _viewModel.CheckMinVer();
                var thisVersion = DependencyService.Get<IVersionInfo>().GetBuildNumber();
                if (minVersion > 0 && thisVersion < minVersion)
                {
                    _appVersionOutdated = true;
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                }
                else
                    _appVersionOutdated = false;
            }
            catch (Exception) { }
        }

        #endregion

        #region canvas stuff

        /// <summary>
        /// The null-conditional call makes a paint event that arrives while the wrapper is still
        /// null do nothing. Exceptions are dropped so one bad frame does not end the app.
        /// </summary>
        void SKCanvasViewDrawing_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasGame?.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Touches on the drawing area are forwarded to the game canvas, which builds strokes and
        /// calls back into Win, Progress and Touch on this page.
        /// </summary>
        void SKCanvasViewDrawing_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                _canvasGame?.Touch(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Draws the reset icon from the embedded SVG resource, loaded again on every paint. It is
        /// scaled so its larger side is half the view's shorter side.
        /// </summary>
        void SKCanvasViewBottomReset_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var surface = e.Surface;
                var canvas = surface.Canvas;
                canvas.Clear();

                SKSvg svgImage = new SKSvg();
                using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.reset.svg"))
                {
                    svgImage.Load(stream);
                }

                // Example: a 200×100 view gives length 50; a 24×24 SVG then gets scale 50/24 ≈
                // 2.08, so the icon is about 50 px wide.
                float length = Math.Min(e.Info.Width, e.Info.Height) * 0.5f;
                var scalingFactor = Math.Max(svgImage.Picture.CullRect.Width, svgImage.Picture.CullRect.Height);
                float scale = length / scalingFactor;
                SKMatrix scaleMatrix = SKMatrix.MakeScale(scale, scale);
                // The horizontal offset equals half the scaled icon width, leaving that much
                // margin on the left. The vertical offset centres the icon on the view's midline.
                SKMatrix translateMatrix = SKMatrix.MakeTranslation(svgImage.Picture.CullRect.Width * scale / 2, e.Info.Rect.MidY - (svgImage.Picture.CullRect.Height * scale / 2));
                // PostConcat applies the scale first and then the translation, so the offsets are
                // in already scaled pixels.
                SKMatrix.PostConcat(ref scaleMatrix, translateMatrix);

                canvas.DrawPicture(svgImage.Picture, ref scaleMatrix);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reset acts on Entered or Pressed only, and only while no stroke is being drawn and the
        /// game is playing. This blocks it during the countdown and after game over.
        /// </summary>
        void SKCanvasViewBottomReset_Touch(object sender, SKTouchEventArgs e)
        {
            if (!_canvasGame.IsDrawingInProgress)
            {
                if (e.ActionType == SKTouchAction.Entered || e.ActionType == SKTouchAction.Pressed)
                {
                    if (((ICanvasGameCallback)this).IsPlaying)
                    {
                        Reset();
                        // Repaint first, then ReportProgress, so the progress callback sees the
                        // cleared drawing. In a duel the opponent then also receives the lower
                        // percentage.
                        _canvasGame.Invalidate();
                        _canvasGame.ReportProgress();
                    }
                }
            }
            // The touch is marked handled in every case so the view keeps receiving the touch
            // sequence.
            e.Handled = true;
        }

        /// <summary>
        /// Same sizing and placement as the reset icon, using the undo SVG.
        /// </summary>
        void SKCanvasViewBottomUndo_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var surface = e.Surface;
                var canvas = surface.Canvas;
                canvas.Clear();

                SKSvg svgImage = new SKSvg();
                using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.undo.svg"))
                {
                    svgImage.Load(stream);
                }

                float length = Math.Min(e.Info.Width, e.Info.Height) * 0.5f;
                var scalingFactor = Math.Max(svgImage.Picture.CullRect.Width, svgImage.Picture.CullRect.Height);
                float scale = length / scalingFactor;
                SKMatrix scaleMatrix = SKMatrix.MakeScale(scale, scale);
                SKMatrix translateMatrix = SKMatrix.MakeTranslation(svgImage.Picture.CullRect.Width * scale / 2, e.Info.Rect.MidY - (svgImage.Picture.CullRect.Height * scale / 2));
                SKMatrix.PostConcat(ref scaleMatrix, translateMatrix);

                canvas.DrawPicture(svgImage.Picture, ref scaleMatrix);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same gating as reset. An undo removes one solved edge, then the board is repainted and
        /// the new percentage reported.
        /// </summary>
        void SKCanvasViewBottomUndo_Touch(object sender, SKTouchEventArgs e)
        {
            if (!_canvasGame.IsDrawingInProgress)
            {
                if (e.ActionType == SKTouchAction.Entered || e.ActionType == SKTouchAction.Pressed)
                {
                    if (((ICanvasGameCallback)this).IsPlaying)
                    {
                        Undo();
                        _canvasGame.Invalidate();
                        _canvasGame.ReportProgress();
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forwards paint to the profile area of the main menu; null-safe for events arriving
        /// before construction.
        /// </summary>
        void SKCanvasViewMenuProfile_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasMenuProfile?.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Taps on the profile area end in EditProfile or ShowProfile through
        /// ICanvasMenuProfileCallback.
        /// </summary>
        void SKCanvasViewMenuProfile_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                _canvasMenuProfile?.Touch(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paints the main menu, which reads OnlineUserCount and the connection state.
        /// </summary>
        void SKCanvasViewMenu_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasMenu?.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Menu taps come back as the ClickedOnline, ClickedPractice, ClickedSettings and
        /// ClickedHighscore callbacks.
        /// </summary>
        void SKCanvasViewMenu_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                _canvasMenu?.Touch(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The timer canvas reads its text from ICanvasTimerCallback.Time, which the TimerText
        /// setter updates.
        /// </summary>
        void SKCanvasViewTimer_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasTimer.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same sizing and placement as the reset icon, using the back SVG.
        /// </summary>
        void SKCanvasViewTopQuit_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var surface = e.Surface;
                var canvas = surface.Canvas;
                canvas.Clear();

                SKSvg svgImage = new SKSvg();
                using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.icon.back.svg"))
                {
                    svgImage.Load(stream);
                }

                float length = Math.Min(e.Info.Width, e.Info.Height) * 0.5f;
                var scalingFactor = Math.Max(svgImage.Picture.CullRect.Width, svgImage.Picture.CullRect.Height);
                float scale = length / scalingFactor;
                SKMatrix scaleMatrix = SKMatrix.MakeScale(scale, scale);
                SKMatrix translateMatrix = SKMatrix.MakeTranslation(svgImage.Picture.CullRect.Width * scale / 2, e.Info.Rect.MidY - (svgImage.Picture.CullRect.Height * scale / 2));
                SKMatrix.PostConcat(ref scaleMatrix, translateMatrix);

                canvas.DrawPicture(svgImage.Picture, ref scaleMatrix);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A null argument comes from OnBackButtonPressed and is treated like a press. In a duel it
        /// asks before leaving; in running practice it pauses the count-up timer first so the
        /// dialog time is not counted; after a finished practice game it leaves directly. Other
        /// states do nothing.
        /// </summary>
        async void SKCanvasViewTopQuit_Touch(object sender, SKTouchEventArgs e)
        {
            try
            {
                if (e == null || e.ActionType == SKTouchAction.Entered || e.ActionType == SKTouchAction.Pressed)
                {
                    if (_viewModel.GameState == GAMESTATE.GAME)
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                        await PopupHelper.ShowPopup(new DialogQuestion(this, AppResource.IDS_QUIT_GAME + "?", AppResource.IDS_NO, AppResource.IDS_YES));
                    }
                    else if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE && ((ICanvasGameCallback)this).IsPlaying)
                    {
                        // OnReplyLeft resumes the timer with Start(false) if the player chooses to
                        // stay.
                        _viewModel.TimerGameTimeCountUp.Stop();
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                        await PopupHelper.ShowPopup(new DialogQuestion(this, AppResource.IDS_QUIT_GAME + "?", AppResource.IDS_NO, AppResource.IDS_YES));
                    }
                    else if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE_FINISHED)
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                        QuitPracticeGame();
                    }
                }
                // Only real touch events can be marked handled; the back-button path passes null.
                if (e != null)
                    e.Handled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paints the opponent slot, or the level and record text in practice.
        /// </summary>
        void SKCanvasViewTopIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasOpponentIcon.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paints the local user's icon with their drawing progress.
        /// </summary>
        void SKCanvasViewBottomIcon_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                _canvasUserIcon.PaintSurface(sender, e);
            }
            catch (Exception) { }
        }

        #endregion

        #region main menu callbacks

        /// <summary>
        /// Checks run in order: menu disabled, outdated app, 1 s debounce, then logged in and
        /// connected. The dialog opens with the cached user list, and the fresh request sent here
        /// refreshes it through ResponseGetConnectedUsers while it is visible.
        /// </summary>
        async void ICanvasMenuCallback.ClickedOnline()
        {
            try
            {
                if (_mainMenuDisabled)
                    return;

                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                // Example: taps 400 ms apart run only the first; a tap 1200 ms after the last
                // accepted one runs.
                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);

                    // The debounce timestamp is already updated here, so a tap while offline still
                    // blocks the next tap for a second.
                    if (!DataBag.Instance.User.LoggedIn || !DataBag.Instance.Online.IsConnected)
                        return;

                    GetConnectedUsers();

                    _dialogUsers.Users = _viewModel.ConnectedUsersData;
                    // The state is set before the popup opens because the periodic user-list
                    // refresh only sends in menu states.
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                    await PopupHelper.ShowPopup(_dialogUsers);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns a Task so QuitPracticeGame can await it. With animation false, as
        /// QuitPracticeGame calls it, the disabled-menu check and click sound are skipped and the
        /// dialog opens without its animation; the debounce still applies.
        /// </summary>
        async Task ICanvasMenuCallback.ClickedPractice(bool animation)
        {
            try
            {
                if (_mainMenuDisabled && animation)
                    return;

                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    if (animation)
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);

                    // Kept until IDialogLevelPacksCallback.OnClose clears it, so a second open
                    // reuses the same dialog.
                    if (_dialogLevelPacks == null)
                        _dialogLevelPacks = new DialogLevelPacks(this);

                    if (!animation)
                        _dialogLevelPacks.Animation = null;

                    await PopupHelper.ShowPopup(_dialogLevelPacks);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clears the log and opens settings. The dialog is created once and reused, and closing it
        /// persists the settings in IDialogSettingsCallback.OnClose.
        /// </summary>
        async void ICanvasMenuCallback.ClickedSettings()
        {
            try
            {
                if (_mainMenuDisabled)
                    return;

                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                    Log.ClearLog();
                    if (_dialogSettings == null)
                        _dialogSettings = new DialogSettings(this);
                    await PopupHelper.ShowPopup(_dialogSettings);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The highscore request is sent before the dialog is created. If a highscore dialog is
        /// already visible, no new one is made and the reply refreshes the existing one, because
        /// ResponseGetHighscore fills whatever _dialogHighscore refers to.
        /// </summary>
        async void ICanvasMenuCallback.ClickedHighscore()
        {
            try
            {
                if (_mainMenuDisabled)
                    return;

                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);

                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGetHighscore(0, 200)), true);

                    // An instance that exists but is no longer visible is replaced by a new one.
                    if (_dialogHighscore == null || !_dialogHighscore.Visible)
                    {
                        _viewModel.SetGameState(GAMESTATE.MAIN_MENU_HIGHSCORE);
                        _dialogHighscore = new DialogHighscore(this);
                        await PopupHelper.ShowPopup(_dialogHighscore);
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region game callbacks

        /// <summary>
        /// The setter repaints the drawing canvas so the message appears at once. A non-empty value
        /// also makes IsPlaying false, which blocks reset, undo and the quit question.
        /// </summary>
        private string GameOverReason
        {
            get { return _gameOverReason; }
            set { _gameOverReason = value; _SKCanvasViewDrawing.InvalidateSurface(); }
        }
        string _gameOverReason;

        string ICanvasGameCallback.GameOverMessage => GameOverReason;
        /// <summary>
        /// Playing means a drawing is loaded, not yet solved, the 3-2-1 label is hidden and no
        /// game-over message is set. For example, during the countdown the label is visible, so
        /// this is false.
        /// </summary>
        bool ICanvasGameCallback.IsPlaying => _viewModel.Drawing != null && !_viewModel.Drawing.IsWin && !_label321GO.IsVisible && string.IsNullOrEmpty(((ICanvasGameCallback)this).GameOverMessage) ;

        /// <summary>
        /// Called by the game canvas when the drawing is solved. The duel branch needs a live
        /// connection and GAME state; the practice branch records time and progress. In any other
        /// state nothing happens except storing _winTime.
        /// </summary>
        async Task ICanvasGameCallback.Win()
        {
            try
            {
                _winTime = DateTime.Now;
                if ((DataBag.Instance.Online?.IsConnected ?? false) && _viewModel.GameState == GAMESTATE.GAME)
                {
                    // The remaining seconds are read before Stop, and the same value is sent as
                    // the score in the win message.
                    _winTimer = _viewModel.TimerGameTimeCountDown.TimeLeft;
                    _viewModel.TimerGameTimeCountDown.Stop();
                    PlayStarAnimation();
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameFinished(JSONGameFinished.REASON.win, _winTimer)), true);
                    Audio.Instance.PlaySound(Audio.SOUNDS.WIN);
                    GameOverReason = (AppResource.IDS_YOU_WIN ?? "");
                    // Awaiting the rematch flow keeps Busy raised until the rematch question is
                    // shown.
                    await AskRematch();
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE)
                {
                    // Practice time is measured in milliseconds from the count-up timer.
                    _winTimer = _viewModel.TimerGameTimeCountUp.TimeElapsedMSec;
                    _viewModel.TimerGameTimeCountUp.Stop();
                    _canvasGame.IsDrawingInProgress = false;
                    // The record check runs before Add, so the new time is compared with the
                    // previous best.
                    if (DataBag.Instance.PracticeProgress.IsRecord(_viewModel.CurrentLevelPack.Index, _viewModel.CurrentLevel, _winTimer))
                    {
                        PlayStarAnimation();
                        Audio.Instance.PlaySound(Audio.SOUNDS.RECORD);
                    }
                    else
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.WIN);
                    }
                    // Completed counts are taken before and after Add. Example: a 20-level pack
                    // with 19 done becomes 20 of 20, so the pack counts as completed; replaying a
                    // level already done leaves both counts equal, so it does not.
                    int oldLevelPackCount = DataBag.Instance.PracticeProgress.GetCompletedLevelCount(_viewModel.CurrentLevelPack.Index);
                    DataBag.Instance.PracticeProgress.Add(_viewModel.CurrentLevelPack.Index, _viewModel.CurrentLevel, _winTimer);
                    // Progress is saved zipped under the local progress key. SavePropertiesAsync
                    // is started without awaiting.
                    Application.Current.Properties[PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString()] = DataBag.Instance.PracticeProgress.Zip();
                    Application.Current.SavePropertiesAsync();

                    try
                    {
                        // Connected clients also back the whole practice progress up to the
                        // server. A send failure is swallowed so the local save still counts.
                        if (DataBag.Instance.Online.IsConnected)
                            DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONBackupLocalGame(DataBag.Instance.PracticeProgress)), true);
                    }
                    catch (Exception) { }

                    int nowLevelPackCount = DataBag.Instance.PracticeProgress.GetCompletedLevelCount(_viewModel.CurrentLevelPack.Index);
                    _levelPackCompleted = nowLevelPackCount != oldLevelPackCount && nowLevelPackCount == DataBag.Instance.LevelPacks[_viewModel.CurrentLevelPack.Index].levels.Count;
                    // Completing the pack at index 0 does not trigger the pack-completed
                    // celebration.
                    if (_viewModel.CurrentLevelPack.Index == 0)
                        _levelPackCompleted = false;

                    GameOverReason = (AppResource.IDS_YOU_WIN ?? "");

                    // One second lets the win sound and message show before the ad. If an ad was
                    // shown, another second passes before the board switches to finished.
                    if (IsShowAdNecessary())
                    {
                        await Task.Delay(1000);
                        if (ShowAd())
                            await Task.Delay(1000);
                    }

                    // Only from here do taps on the board or the back button leave the level,
                    // through Touch and QuitPracticeGame.
                    _viewModel.SetGameState(GAMESTATE.GAME_PRACTICE_FINISHED);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// After a finished practice level, any tap on the board leaves it, but only more than one
        /// second after the win was registered.
        /// </summary>
        void ICanvasGameCallback.Touch()
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE_FINISHED)
                    if ((DateTime.Now - _winTime).TotalSeconds > 1)
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                        QuitPracticeGame();
                    }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Updates the local progress ring. In a duel the percentage is also sent to the server,
        /// and the opponent's side arrives through ResponseOpponentProgress.
        /// </summary>
        void ICanvasGameCallback.Progress(int percent)
        {
            _canvasUserIcon.InvalidateProgress(percent);

            if (_viewModel.GameState == GAMESTATE.GAME)
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameProgress(percent)), true);
        }

        /// <summary>
        /// Any of the three practice states gives PRACTICE; every other state, menu states
        /// included, gives DUEL.
        /// </summary>
        Game.GAMETYPE ICanvasGameCallback.GameType => _viewModel.GameState == GAMESTATE.GAME_PRACTICE 
            || _viewModel.GameState == GAMESTATE.GAME_PRACTICE_COUNTDOWN || _viewModel.GameState == GAMESTATE.GAME_PRACTICE_FINISHED ? GAMETYPE.PRACTICE : GAMETYPE.DUEL;

        int ICanvasGameCallback.WinTime => _winTimer;
        /// <summary>
        /// Best time in milliseconds for the current level; 0 is treated elsewhere on this page as
        /// no record yet.
        /// </summary>
        int ICanvasGameCallback.RecordTime => DataBag.Instance.PracticeProgress.Get( _viewModel.CurrentLevelPack.Index, _viewModel.CurrentLevel );

        #endregion

        #region profile menu callbacks

        /// <summary>
        /// Sets the profile-edit state and opens a new edit dialog. The popup is started without
        /// await, so the method returns right after showing it.
        /// </summary>
        async void ICanvasMenuProfileCallback.EditProfile()
        {
            try
            {
                if (_mainMenuDisabled)
                    return;

                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_PROFILE_EDIT);
                    PopupHelper.ShowPopup(new DialogProfileEdit(this));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reuses the profile view dialog shared with OnUserClicked, but fills it with the local
        /// user's data directly instead of requesting it from the server.
        /// </summary>
        async void ICanvasMenuProfileCallback.ShowProfile()
        {
            try
            {
                if (_mainMenuDisabled)
                    return;

                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                if ((DateTime.Now - _lastMenuClickedTick).TotalMilliseconds > 1000)
                {
                    _lastMenuClickedTick = DateTime.Now;
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);

                    if (_dialogProfileView == null)
                        _dialogProfileView = new DialogProfileView();

                    _dialogProfileView.UserData = DataBag.Instance.User?.Data;

                    await PopupHelper.ShowPopup(_dialogProfileView);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region canvas timer stuff

        /// <summary>
        /// Write-only. Each assignment repaints the timer canvas, which reads the value back
        /// through ICanvasTimerCallback.Time.
        /// </summary>
        private string TimerText
        {
            set { _timerText = value; _canvasTimer.Invalidate(); }
        }
        string _timerText;

        string ICanvasTimerCallback.Time => _timerText;

        #endregion

        /// <summary>
        /// The move sound is chosen from the solved-edge count after the undo. A short 25 ms
        /// vibration confirms it.
        /// </summary>
        private void Undo()
        {
            _viewModel.Drawing.Undo();
            Audio.Instance.PlayMoveSound(_viewModel.Drawing.EdgesSolved.Count);
            Vibrator.Vibrate(25);
        }

        /// <summary>
        /// Both the model and the canvas are reset, so the board holds no partial stroke from the
        /// canvas's own state.
        /// </summary>
        private void Reset()
        {
            _viewModel.Drawing.Reset();
            _canvasGame.Reset();
            Audio.Instance.PlaySound(Audio.SOUNDS.RESET);
            Vibrator.Vibrate(25);
        }

        /// <summary>
        /// A 4000 ms animation split into quarters. Each of the first three shrinks the label from
        /// scale 1 to 0.75 and then, in its finished callback, shows the next text and beeps: "3",
        /// "2", "1", then GO!. The last quarter only hides the label.
        /// </summary>
        private void PlayCountDownAnimation()
        {
            _label321GO.FontSize = 144;
            _label321GO.Text = "3";
            _label321GO.IsVisible = true;

            Audio.Instance.PlaySound(Audio.SOUNDS.BEEP);
            Animation animation = new Animation();
            // Opacity follows 1 − (1 − v) × 4. Example: v = 1 gives 1, v = 0.875 gives 0.5, v =
            // 0.75 gives 0, so each digit fades out as it shrinks.
            animation.Add(0, 0.25, new Animation((v) => {
                _label321GO.Scale = v;
                _label321GO.Opacity = 1 - (1 - v) * 4;
            }, 1, 0.75, Easing.Linear, () => { _label321GO.Text = "2"; Audio.Instance.PlaySound(Audio.SOUNDS.BEEP); }));
            animation.Add(0.25, 0.5, new Animation((v) => {
                _label321GO.Scale = v;
                _label321GO.Opacity = 1 - (1 - v) * 4;
            }, 1, 0.75, Easing.Linear, () => { _label321GO.Text = "1"; Audio.Instance.PlaySound(Audio.SOUNDS.BEEP); }));
            animation.Add(0.5, 0.75, new Animation((v) => {
                _label321GO.Scale = v;
                _label321GO.Opacity = 1 - (1 - v) * 4;
            }, 1, 0.75, Easing.Linear, () => { _label321GO.Text = AppResource.IDS_GO + "!"; _label321GO.Opacity = 1; Audio.Instance.PlaySound(Audio.SOUNDS.BEEP); }));
            animation.Add(0.75, 1, new Animation((v) => { }, 1, 0.75, Easing.Linear, () => { _label321GO.IsVisible = false; }));
            // The animation name lets ResetAppToMainScreen abort it. The final callback hides the
            // label and repaints the board so IsPlaying turns true; callers wait their own 4000 ms
            // instead of this callback.
            animation.Commit(this, "COUNTDOWN_ANIMATION", 32, 4000, null, (v, c) => { _label321GO.IsVisible = false; _canvasGame.Invalidate(); }, ()=>false);
        }

        /// <summary>
        /// Any running star animation is aborted first so a new one starts from the beginning
        /// instead of overlapping.
        /// </summary>
        private void PlayStarAnimation()
        {
            this.AbortAnimation("STAR_ANIMATION");

            _labelStars.FontSize = 72;
            _labelStars.Opacity = 0;
            _labelStars.Text = FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED + "   " + FONT_ICON.STAR_FILLED;
            _labelStars.IsVisible = true;
            Animation animation = new Animation();
            // First half: v runs 0 → 1, scale 0 → 2 and opacity 0 → 1. The second half runs the
            // same formulas backwards, so the row grows in and then shrinks out over 2500 ms.
            animation.Add(0, 0.5, new Animation((v) => {
                _labelStars.Scale = 2 * v;
                _labelStars.Opacity = v;
            }, 0, 1, Easing.BounceIn));
            animation.Add(0.5, 1, new Animation((v) => {
                _labelStars.Scale = 2 * v;
                _labelStars.Opacity = v;
            }, 1, 0, Easing.BounceIn));
            animation.Commit(this, "STAR_ANIMATION", 32, 2500, null, (v, c) => { _labelStars.IsVisible = false; }, ()=>false);
        }

        #region dialog users callbacks

        /// <summary>
        /// If a duel has already started while the list was open, the GAME state is kept; otherwise
        /// the app returns to the plain main menu.
        /// </summary>
        void IDialogUsersCallback.OnClose()
        {
            try
            {
                if (_viewModel.GameState != GAMESTATE.GAME)
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends the start request and waits in GAME_WAITING_NEW_GAME until ResponseGameStart
        /// reports a match or a failure. Unlike OnInviteClicked, which passes the chosen user's id
        /// as the second argument, this passes -1 for both.
        /// </summary>
        async void IDialogUsersCallback.OnStartNewGame(int level)
        {
            try
            {
                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameStart(-1, -1)), true);

                _viewModel.SetGameState(GAMESTATE.GAME_WAITING_NEW_GAME);
                _dialogNewGameWaiting.WaitingText = AppResource.IDS_WAITING_OPPONENT ?? "";
                await PopupHelper.ShowPopup(_dialogNewGameWaiting);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Also reached from the highscore list and the invitation dialog. The profile data is
        /// cleared so an earlier profile is not shown, and hiding then showing reopens the dialog
        /// even if it is already open. ResponseGetUserInfo fills it only while it is visible.
        /// </summary>
        async void IDialogUsersCallback.OnUserClicked(int id)
        {
            try
            {
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGetUserInfo(id)), true);

                if (_dialogProfileView == null)
                    _dialogProfileView = new DialogProfileView();

                _dialogProfileView.UserData = null;

                await PopupHelper.HidePopup(_dialogProfileView);
                await PopupHelper.ShowPopup(_dialogProfileView);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The invited user must be in the cached connected list; otherwise the tap does nothing.
        /// The waiting dialog shows that user until ResponseGameStart or ResponseGameInviteReply
        /// ends the wait.
        /// </summary>
        async void IDialogUsersCallback.OnInviteClicked(int id)
        {
            try
            {
                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                var user = _viewModel.ConnectedUsersData.FirstOrDefault((u) => u.Id == id);
                if (user == null)
                    return;

                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameStart(-1, id)), true);

                _viewModel.SetGameState(GAMESTATE.GAME_WAITING_INVITATION);
                if (_dialogInvitationWaiting == null)
                    _dialogInvitationWaiting = new DialogInvitationWaiting(this);
                _dialogInvitationWaiting.Opponent = user;
                await PopupHelper.ShowPopup(_dialogInvitationWaiting);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog new game waiting callbacks

        /// <summary>
        /// The same waiting dialog serves new-game and rematch waits. Cancelling a new-game wait
        /// returns to the user list; cancelling from any other state, such as a rematch wait,
        /// resets to the main screen.
        /// </summary>
        async void IDialogNewGameWaitingCallback.OnCancel()
        {
            try
            {
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameStartCancel()), true);
                await PopupHelper.HidePopup(_dialogNewGameWaiting);
                if (_viewModel.GameState == GAMESTATE.GAME_WAITING_NEW_GAME)
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                else
                    ResetAppToMainScreen();
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog invitation waiting callbacks

        /// <summary>
        /// Busy stays raised while the cancel is sent and the dialog is closed, so an arriving
        /// reply is not handled halfway through the switch.
        /// </summary>
        async void IDialogInvitationWaitingCallback.OnCancel()
        {
            try
            {
                _cannotHandleWebsocketMessage = true;
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameStartCancel()), true);
                await PopupHelper.HidePopup(_dialogInvitationWaiting);
                if (_viewModel.GameState == GAMESTATE.GAME_WAITING_INVITATION)
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                else
                    ResetAppToMainScreen();
            }
            catch (Exception) { }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        #endregion

        #region dialog invitation ask callbacks

        /// <summary>
        /// Restores the state that was active when the invitation arrived, then declines. If that
        /// state was practice, the count-up timer is resumed; its Tick stopped it while the state
        /// was different.
        /// </summary>
        async void IDialogInvitationAskCallback.OnCancel()
        {
            try
            {
                _cannotHandleWebsocketMessage = true;
                _viewModel.SetGameState(_dialogInvitationAsk.LastState);
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameInviteReply(Request.JSONGameInviteReply.REPLY.cancel, _dialogInvitationAsk.Opponent.Id)), true);
                _dialogInvitationAsk.Busy = false;
                await PopupHelper.HidePopup(_dialogInvitationAsk);

                if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE)
                    _viewModel.TimerGameTimeCountUp.Start(false);
            }
            catch (Exception) { }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        /// <summary>
        /// An outdated app declines through OnCancel. Otherwise the accept is sent and the dialog
        /// stays open but busy until ResponseGameStart starts the duel or ResponseGameInviteReply
        /// reports a failure.
        /// </summary>
        async void IDialogInvitationAskCallback.OnAccept()
        {
            try
            {
                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    ((IDialogInvitationAskCallback)this).OnCancel();
                    return;
                }

                _cannotHandleWebsocketMessage = true;
                _viewModel.SetGameState(GAMESTATE.GAME_WAITING_INVITED_ACCEPTED);
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameInviteReply(Request.JSONGameInviteReply.REPLY.accept, _dialogInvitationAsk.Opponent.Id)), true);
                _dialogInvitationAsk.Busy = true;
            }
            catch (Exception) { ResetAppToMainScreen(); }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        /// <summary>
        /// Opens the inviting user's profile through the same path as a tap in the user list.
        /// </summary>
        async void IDialogInvitationAskCallback.OnOpponentClicked(UserDataShort opponent)
        {
            try
            {
                ((IDialogUsersCallback)this).OnUserClicked(opponent.Id);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog profile edit callbacks

        /// <summary>
        /// Trims the name, and a blank result becomes UserData.DEFAULT_NAME; for example "  "
        /// becomes the default. The user is saved locally and the login is resent when connected so
        /// the server gets the new name, icon and flag.
        /// </summary>
        void IDialogProfileEditCallback.OnOk(string name, int icon, int flag)
        {
            try
            {
                if (DataBag.Instance.User?.Data != null)
                {
                    name = name.Trim();
                    if (String.IsNullOrWhiteSpace(name))
                        name = UserData.DEFAULT_NAME;
                    DataBag.Instance.User.Data.Name = name;
                    DataBag.Instance.User.Data.Icon = icon;
                    DataBag.Instance.User.Data.Flag = flag;
                    
                    Application.Current.Properties[PROPERTY_KEYS.KEY_USER.ToString()] = DataBag.Instance.User.ToJSON();
                    Application.Current.SavePropertiesAsync();

                    try
                    {
                        if (DataBag.Instance.Online.IsConnected)
                            DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONLogin(DataBag.Instance.User)), true);
                    }
                    catch (Exception) { }
                }

                // Popups are closed and the profile area is repainted even when no user data was
                // available to save.
                PopupHelper.CloseAllPopup();
                _canvasMenuProfile.Invalidate();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Closing the edit dialog without saving also returns to the main menu.
        /// </summary>
        void IDialogProfileEditCallback.OnClose()
        {
            try
            {
                _viewModel.SetGameState(GAMESTATE.MAIN_MENU);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog highscore callbacks

        /// <summary>
        /// Dropping the reference makes the next highscore tap build a new dialog and makes
        /// ResponseGetHighscore ignore late replies.
        /// </summary>
        void IDialogHighscoreCallback.OnClose()
        {
            _viewModel.SetGameState(GAMESTATE.MAIN_MENU);
            _dialogHighscore = null;
        }

        void IDialogHighscoreCallback.OnUserClicked(int id)
        {
            ((IDialogUsersCallback)this).OnUserClicked(id);
        }

        #endregion

        #region dialog level packs 

        /// <summary>
        /// The levels dialog opens on top of the pack dialog, so both are released together.
        /// </summary>
        void IDialogLevelPacksCallback.OnClose()
        {
            _dialogLevelPacks = null;    
            _dialogLevels = null;    
        }

        /// <summary>
        /// Reuses one levels dialog and points it at the chosen pack. With animation false, as
        /// QuitPracticeGame calls it, it opens without its animation.
        /// </summary>
        async Task IDialogLevelPacksCallback.OnPackClicked(LevelPack pack, bool animation)
        {
            try
            {
                if (_dialogLevels == null)
                    _dialogLevels = new DialogLevels(this);
                _dialogLevels.Pack = pack;
                
                if (!animation)
                    _dialogLevels.Animation = null;

                await PopupHelper.ShowPopup(_dialogLevels);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog levels callbacks

        /// <summary>
        /// Nothing to release here; _dialogLevels is cleared together with the pack dialog.
        /// </summary>
        void IDialogLevelsCallback.OnClose()
        {
        }

        /// <summary>
        /// Closes the level dialogs, prepares the board and both icon slots, plays the countdown,
        /// and after 4000 ms starts the count-up timer. The timer starts only if the state is still
        /// GAME_PRACTICE_COUNTDOWN, so a reset during the delay leaves it stopped.
        /// </summary>
        async void IDialogLevelsCallback.OnLevelClicked(LevelPack pack, int level)
        {
            try
            {
                PopupHelper.CloseAllPopup();

                GameOverReason = "";
                TimerText = "0";
                _viewModel.CurrentLevelPack = pack;
                _viewModel.CurrentLevel = level;
                // The previous best is kept separately so the count-up Tick can clear the record
                // marker once it is beaten.
                _viewModel.CurrentLevelRecordMSec = DataBag.Instance.PracticeProgress.Get(pack.Index, level);
                _viewModel.Drawing = Model.Drawing.FromJSONDrawing(pack.levels[level]);
                _canvasGame.Drawing = _viewModel.Drawing;
                _canvasGame.IsDrawingInProgress = false;
                // Falls back to icon 1 and flag 1 when no user data is loaded.
                _canvasUserIcon.Icon = DataBag.Instance.User?.Data?.Icon ?? 1;
                _canvasUserIcon.Flag = DataBag.Instance.User?.Data?.Flag ?? 1;
                _canvasUserIcon.Name = DataBag.Instance.User?.Data?.Name;
                _canvasUserIcon.PercentProgress = 0;
                _canvasUserIcon.Invalidate();
                // In practice the top slot shows no opponent, only the level position and the
                // record.
                _canvasOpponentIcon.Empty = true;
                // Indexes are zero-based, so pack 0, level 4 is shown as "1 / 5".
                _canvasOpponentIcon.LevelText = $"{pack.Index + 1} / {level + 1}";
                _canvasOpponentIcon.RecordText = "";
                _canvasOpponentIcon.Record = true;
                int record = DataBag.Instance.PracticeProgress.Get(pack.Index, level);
                // Converts milliseconds to seconds with two decimals; leading # digits are
                // omitted, so 12340 gives "12.34" and 850 gives ".85". A record of 0 leaves the
                // text empty.
                if (record != 0)
                    _canvasOpponentIcon.RecordText = (record / 1000.0).ToString("######.00");
                _canvasOpponentIcon.Invalidate();

                _viewModel.SetGameState(GAMESTATE.GAME_PRACTICE_COUNTDOWN);
                PlayCountDownAnimation();
                await Task.Delay(4000);

                if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE_COUNTDOWN)
                {
                    _viewModel.SetGameState(GAMESTATE.GAME_PRACTICE);
                    // Clears both pack-completed flags, so only a win in this level can set them
                    // again.
                    _lastLevelPackCompleted =
                    _levelPackCompleted = false;
                    // Start(true) is used when a level begins, and Start(false) elsewhere to
                    // continue after a pause. The Tick call right after it shows the starting time
                    // without waiting for the first timer tick.
                    _viewModel.TimerGameTimeCountUp.Start(true);
                    ((ITimerCountUpCallback)this).Tick(_viewModel.TimerGameTimeCountUp.TimeElapsedMSec);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog switch user callbacks

        /// <summary>
        /// Dropping the reference makes the next cloud tap create a new dialog and makes
        /// ResponseGetUserInfo skip its switch branch.
        /// </summary>
        void IDialogSwitchUserCallback.OnClose()
        {
            _dialogSwitchUser = null;
        }

        /// <summary>
        /// The dialog is marked busy while the GUID is looked up. ResponseGetUserInfo answers,
        /// either with the invalid-GUID notice or with the confirmation question.
        /// </summary>
        async void IDialogSwitchUserCallback.OnSwitchUser(string guid)
        {
            try
            {
                _dialogSwitchUser.Busy = true;
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGetUserInfo(guid)), true);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog settings callbacks

        /// <summary>
        /// Settings are stored each time the dialog closes; SavePropertiesAsync is started without
        /// awaiting.
        /// </summary>
        void IDialogSettingsCallback.OnClose()
        {
            Application.Current.Properties[PROPERTY_KEYS.KEY_SETTING.ToString()] = DataBag.Instance.Settings.Save();
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Gives immediate feedback for the changed setting, but only while the settings dialog is
        /// visible. Music is stopped and restarted so a new music setting takes effect at once.
        /// </summary>
        void IDialogSettingsCallback.OnChanged(CHANGETYPE item)
        {
            try
            {
                if (_dialogSettings?.Visible ?? false)
                {
                    if (item == CHANGETYPE.SOUND)
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                    }
                    else if (item == CHANGETYPE.MUSIC)
                    {
                        Audio.Instance.StopMusicAll();
                        Audio.Instance.PlayMusic(Audio.MUSICS.MUSIC1);
                    }
                    else if (item == CHANGETYPE.VIBRATE)
                    {
                        Vibrator.Vibrate(100);
                    }
                    else if (item == CHANGETYPE.MUTE_INVITATIONS_DURING_PACTICE )
                    {
                        Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a new switch-user dialog each time so no earlier busy state or input carries
        /// over.
        /// </summary>
        async void IDialogSettingsCallback.OnCloud()
        {
            try
            {
                if (_appVersionOutdated)
                {
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_PLEASE_UPDATE_APP));
                    return;
                }

                _dialogSwitchUser = new DialogSwitchUser(this);
                _dialogSwitchUser.Busy = false;
                await PopupHelper.ShowPopup(_dialogSwitchUser);
            }
            catch (Exception) { }
        }

        #endregion

        #region dialog question callbacks

        /// <summary>
        /// The left answer is "No", and its meaning depends on the question asked. Staying in
        /// practice resumes the timer, staying in a duel just closes the dialog, declining a
        /// rematch cancels and resets, and declining a user switch makes the switch dialog usable
        /// again.
        /// </summary>
        async void IDialogQuestionCallback.OnReplyLeft(DialogQuestion callerDialog)
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    _viewModel.TimerGameTimeCountUp.Start(false);
                }
                else if (_viewModel.GameState == GAMESTATE.GAME)
                {
                    await PopupHelper.HidePopup(callerDialog);
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_ASK_REMATCH)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    // Music is restarted if it is no longer playing, since ShowAd stops all audio
                    // when an ad appears before the rematch question.
                    if (!Audio.Instance.IsPlayingMusic(Audio.CurrentMusic))
                        Audio.Instance.PlayMusic(Audio.CurrentMusic);
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameStartCancel()), true);
                    ResetAppToMainScreen();
                }
                else if (_viewModel.GameState == GAMESTATE.MAIN_MENU_ASK_SWITCH_USER)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    if (_dialogSwitchUser != null)
                        _dialogSwitchUser.Busy = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The right answer is "Yes". It quits practice, leaves a duel with a game-left message,
        /// requests a rematch and waits for the opponent, or confirms a user switch. The switch
        /// completes in ResponseUserSwitch.
        /// </summary>
        async void IDialogQuestionCallback.OnReplyRight(DialogQuestion callerDialog)
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    QuitPracticeGame();
                }
                else if (_viewModel.GameState == GAMESTATE.GAME)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameLeft()), true);
                    ResetAppToMainScreen();
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_ASK_REMATCH)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    if (!Audio.Instance.IsPlayingMusic(Audio.CurrentMusic))
                        Audio.Instance.PlayMusic(Audio.CurrentMusic);
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameRestart(-1)), true);
                    // Rematch waiting reuses the new-game waiting dialog. Its text names the
                    // current opponent, and cancelling it resets to the main screen.
                    _viewModel.SetGameState(GAMESTATE.GAME_WAITING_REMATCH);
                    _dialogNewGameWaiting.WaitingText = String.Format(AppResource.IDS_WAITING_NAME ?? "", _viewModel.Opponent?.Name);
                    await PopupHelper.ShowPopup(_dialogNewGameWaiting);
                }
                else if (_viewModel.GameState == GAMESTATE.MAIN_MENU_ASK_SWITCH_USER)
                {
                    await PopupHelper.HidePopup(callerDialog);
                    // Uses the GUID from the user info stored by ResponseGetUserInfo; if that info
                    // is missing, a null GUID is sent.
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONUserSwitch(_switchUser?.Param?.Guid)), true);
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region dialog info callbacks

        void IDialogInfoCallback.OnClosed()
        {
            try
            {
            }
            catch (Exception) { }
        }

        #endregion

        #region time stuff

        /// <summary>
        /// If the state is no longer GAME, for example after a reset to the menu, the timer is
        /// stopped. Each tick shows the seconds left and clicks during the last ten, so values 10
        /// down to 1 each click.
        /// </summary>
        async Task ITimerCountDownCallback.Tick(int timeLeft)
        {
            try
            {
                if (_viewModel.GameState != GAMESTATE.GAME)
                    _viewModel.TimerGameTimeCountDown.Stop();

                TimerText = timeLeft.ToString();

                if (timeLeft <= 10 && timeLeft > 0)
                    Audio.Instance.PlaySound(Audio.SOUNDS.CLICK);
                else if (timeLeft < 1)
                {
                    _viewModel.TimerGameTimeCountDown.Stop();
                    GameOverReason = AppResource.IDS_TIMEOUT;
                    Audio.Instance.PlaySound(Audio.SOUNDS.TIMEOVER);
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGameFinished(JSONGameFinished.REASON.timeout, 0)), true);
                    await AskRematch();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops itself once the state leaves GAME_PRACTICE; this pauses the timer while an
        /// invitation or quit question is open. The display shows whole seconds, so 12345 ms shows
        /// "12".
        /// </summary>
        async Task ITimerCountUpCallback.Tick(int elapsedMSec)
        {
            try
            {
                if (_viewModel.GameState != GAMESTATE.GAME_PRACTICE)
                    _viewModel.TimerGameTimeCountUp.Stop();

                TimerText = (elapsedMSec / 1000).ToString();

                // Once a stored record exists and is exceeded, the record marker on the top slot
                // is switched off. Example: record 20000, elapsed 20001 turns it off.
                if (_viewModel.CurrentLevelRecordMSec != 0 && _viewModel.CurrentLevelRecordMSec < elapsedMSec)
                {
                    _canvasOpponentIcon.Record = false;
                    _canvasOpponentIcon.Invalidate();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Busy stays raised for the whole sequence. It closes all popups, pauses 2 s so the result
        /// stays readable, and then asks the question in GAME_ASK_REMATCH so the question callbacks
        /// take the rematch branches. On Android the ad shows before the question, on iOS after it.
        /// There is no catch, so exceptions reach the caller's handler.
        /// </summary>
        async Task AskRematch()
        {
            try
            {
                _cannotHandleWebsocketMessage = true;

                await PopupHelper.CloseAllPopup();
                await Task.Delay(2000);

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (ShowAd())
                        await Task.Delay(1000);
                }

                _viewModel.SetGameState(GAMESTATE.GAME_ASK_REMATCH);
                await PopupHelper.ShowPopup(new DialogQuestion(this, AppResource.IDS_REMATCH + "?", AppResource.IDS_NO, AppResource.IDS_YES), true);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    ShowAd();
                }
            }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        /// <summary>
        /// Requests the user list only when not shut down, connected, and in the main menu, user
        /// list or profile edit state, so no list traffic happens during games.
        /// </summary>
        private void GetConnectedUsers()
        {
            try
            {
                if (!ShutDown)
                {
                    if (DataBag.Instance.Online?.IsConnected ?? false)
                    {
                        if (_viewModel.GameState == GAMESTATE.MAIN_MENU || _viewModel.GameState == GAMESTATE.MAIN_MENU_USERS_LIST || _viewModel.GameState == GAMESTATE.MAIN_MENU_PROFILE_EDIT)
                        {
                            DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGetConnectedUsers()), true);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Device.StartTimer repeats this callback for as long as it returns true, so polling ends
        /// on shutdown or disconnect. Each successful ConnectOnline starts a new timer.
        /// </summary>
        private bool GetConnectedUsersTimer()
        {
            try
            {
                GetConnectedUsers();
            }
            catch (Exception) { }
            return !ShutDown && (DataBag.Instance.Online?.IsConnected ?? false);
        }

        /// <summary>
        /// Repeats only while the state is exactly MAIN_MENU. The first tick in any other state
        /// ends this timer until the next successful ConnectOnline starts another one.
        /// </summary>
        private bool GetConnectedUsersCount()
        {
            try
            {
                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONGetConnectedUsersCount()), true);
            }
            catch (Exception) { }
            return _viewModel.GameState == GAMESTATE.MAIN_MENU;
        }

        #endregion

        #region websocket stuff

        /// <summary>
        /// Registers this page as the websocket handler and raises Busy for the attempt. When it is
        /// still not connected, it waits and calls itself again, unawaited. While in background no
        /// connection is made, but the retry loop keeps checking every 3 s because the counter is
        /// reset to 0.
        /// </summary>
        async private void ConnectOnline()
        {
            try
            {
                if (ShutDown)
                    return;

                _cannotHandleWebsocketMessage = true;

                // Registration happens before connecting so replies to the login sent below reach
                // this page.
                DataBag.Instance.CurrentWebsocketMessageHandler = this;

                try
                {
                    if (!IsInBackground)
                    {
                        // not need if app going background. on stop connection will be lost anyway. don't wait for complete stop.

                        if (!DataBag.Instance.Online.IsConnected)
                        {
                            // The menu is repainted after connecting so it can show the online
                            // state.
                            await DataBag.Instance.Online.Connect();
                            _canvasMenu.Invalidate();
                        }
                        // The login is sent even on an existing connection; ResponseLogin handles
                        // the reply.
                        await DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONLogin(DataBag.Instance.User)), true);
                        // The short pause gives the login time to be processed before the user
                        // list is requested.
                        await Task.Delay(250);
                        GetConnectedUsers();
                        // Two 2-second polling timers: the user list while connected, and the user
                        // count while on the main menu.
                        Device.StartTimer(TimeSpan.FromSeconds(2), GetConnectedUsersTimer);
                        Device.StartTimer(TimeSpan.FromSeconds(2), GetConnectedUsersCount);
                    }
                    else
                        _connectOnlineTry = 0;
                }
                catch (Exception)
                {
                    // A failed attempt increases the backoff and closes the socket so the next
                    // attempt starts from a clean connection.
                    _connectOnlineTry++;
                    try
                    {
                        await DataBag.Instance.Online.Disconnect();
                    }
                    catch (Exception) { }
                }

                try
                {
                    if (!DataBag.Instance.Online.IsConnected)
                    {
                        // Example: after 1 failure the wait is 4000 ms, after 5 it is 8000 ms, and
                        // from 27 failures on it stays at 30000 ms.
                        await Task.Delay(Math.Min((3000 + _connectOnlineTry * 1000), 30000));
                        ConnectOnline();
                    }
                }
                catch (Exception) { }
            }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        /// <summary>
        /// Returns to the start state through the view model, repaints both menu canvases and stops
        /// the countdown and star animations so no label appears over the menu.
        /// </summary>
        private void ResetAppToMainScreen()
        {
            _viewModel.AppStarted();
            _canvasMenu.Invalidate();
            _canvasMenuProfile.Invalidate();
            this.AbortAnimation("COUNTDOWN_ANIMATION");
            this.AbortAnimation("STAR_ANIMATION");
        }

        #endregion

        #region websocket handler

        /// <summary>
        /// While true, this page reports itself busy for incoming websocket messages.
        /// </summary>
        bool IWebsocketMessageHandler.Busy => _cannotHandleWebsocketMessage;

        /// <summary>
        /// Runs once per disconnect thanks to the guard. It logs the user out and, unless the state
        /// is the main menu, profile edit or one of the three practice states, resets to the main
        /// screen; the user list and highscore states reset too. It reconnects after 3 s unless
        /// shut down.
        /// </summary>
        async Task IWebsocketMessageHandler.OnWebSocketDisconnected()
        {
            try
            {
                if (_onWebSocketDisconnectedBlocked)
                    return;
                _onWebSocketDisconnectedBlocked = true;

                await DataBag.Instance.Online.Disconnect();
                DataBag.Instance.User.LoggedIn = false;

                if (_viewModel.GameState != GAMESTATE.MAIN_MENU
                    && _viewModel.GameState != GAMESTATE.MAIN_MENU_PROFILE_EDIT
                    && _viewModel.GameState != GAMESTATE.GAME_PRACTICE
                    && _viewModel.GameState != GAMESTATE.GAME_PRACTICE_COUNTDOWN
                    && _viewModel.GameState != GAMESTATE.GAME_PRACTICE_FINISHED)
                {
                    ResetAppToMainScreen();
                }
                else
                {
                    _canvasMenu.Invalidate();
                    _canvasMenuProfile.Invalidate();
                }

                if (!ShutDown)
                {
                    await Task.Delay(3000);
                    ConnectOnline();
                }
            }
            catch (Exception) { }
            finally
            {
                // The guard is lowered only after the 3 s wait and the reconnect call, so further
                // notifications in that window are ignored.
                _onWebSocketDisconnectedBlocked = false;
            }
        }
        /// <summary>
        /// Shows the exception message in an info popup; the error code is not displayed.
        /// </summary>
        async Task IWebsocketMessageHandler.OnError( int code, Exception ex )
        {
            try
            {
                await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_FAILED}: {ex.Message}"));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// On failure it shows a notice, waits 3 s and sends the login again, so a rejected login
        /// keeps retrying through later replies. On success it merges the server's user data, saves
        /// it, backs up practice progress and repaints the profile area.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseLogin(bool success, Response.JSONLogin login)
        {
            try
            {
                DataBag.Instance.User.LoggedIn = success;
                if (!success)
                {
                    await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_LOGIN}: {AppResource.IDS_FAILED}"));
                    await Task.Delay(3000);
                    await DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONLogin(DataBag.Instance.User)), true);
                    return;
                }

                DataBag.Instance.User.UpdateFromUserData(login.Param);
                Application.Current.Properties[PROPERTY_KEYS.KEY_USER.ToString()] = DataBag.Instance.User.ToJSON();
                Application.Current.SavePropertiesAsync();

                DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new JSONBackupLocalGame(DataBag.Instance.PracticeProgress)), true);

                _canvasMenuProfile.Invalidate();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Applies and saves updated user data pushed by the server, and repaints the profile area
        /// only when the menu is visible.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseRefreshUser(JSONRefreshUser user)
        {
            try
            {
                DataBag.Instance.User.UpdateFromUserData(user.Param);
                Application.Current.Properties[PROPERTY_KEYS.KEY_USER.ToString()] = DataBag.Instance.User.ToJSON();
                Application.Current.SavePropertiesAsync();

                if (_viewModel.MenuVisible)
                    _canvasMenuProfile.Invalidate();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only clears the logged-in flag; the connection itself is left alone.
        /// </summary>
        Task IWebsocketMessageHandler.ResponseLogout(bool success)
        {
            try
            {
                DataBag.Instance.User.LoggedIn = false;
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Finds the local user by Id to keep the stored ranking position current. It then removes
        /// that entry from the received list itself before storing it, so the list and
        /// OnlineUserCount cover other users only.
        /// </summary>
        Task IWebsocketMessageHandler.ResponseGetConnectedUsers( bool success, List<UserDataShort> users )
        {
            try
            {
                if (success)
                {
                    var me = users.FirstOrDefault((user) => user.Id == DataBag.Instance.User.Data.Id);
                    if (me != null && me.Position != DataBag.Instance.User.Data.Position)
                    {
                        DataBag.Instance.User.Data.Position = me.Position;
                        Application.Current.Properties[PROPERTY_KEYS.KEY_USER.ToString()] = DataBag.Instance.User.ToJSON();
                        Application.Current.SavePropertiesAsync();

                        _canvasMenuProfile.Invalidate();
                    }
                    if (me != null)
                        users.Remove(me);

                    _viewModel.ConnectedUsersData = users;
                    // An open user dialog is refreshed in place; a closed one picks up the list
                    // when ClickedOnline opens it next.
                    if (_dialogUsers?.Visible ?? false)
                        _dialogUsers.Users = _viewModel.ConnectedUsersData;

                    _canvasMenu.Invalidate();
                }
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only repaints the menu; the count value is not stored here.
        /// </summary>
        Task IWebsocketMessageHandler.ResponseGetConnectedUsersCount( bool success, long count )
        {
            try
            {
                if (success)
                {
                    _canvasMenu.Invalidate();
                }
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any reply that is not a pending wait closes the waiting and invitation dialogs before
        /// the state check, so even an outdated reply closes them. After that, only the four
        /// waiting states act on it.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseGameStart( bool success, Response.JSONGameStart.JSONGameStartData param )
        {
            try
            {
                if (!success || !param.Waiting)
                {
                    await PopupHelper.HidePopup(_dialogNewGameWaiting);
                    await PopupHelper.HidePopup(_dialogInvitationWaiting);
                    await PopupHelper.HidePopup(_dialogInvitationAsk);
                }

                if (_viewModel.GameState != GAMESTATE.GAME_WAITING_NEW_GAME
                    && _viewModel.GameState != GAMESTATE.GAME_WAITING_REMATCH
                    && _viewModel.GameState != GAMESTATE.GAME_WAITING_INVITATION
                    && _viewModel.GameState != GAMESTATE.GAME_WAITING_INVITED_ACCEPTED
                    )
                    return; // outdated response

                if (success)
                {
                    // The server accepted the request but found no opponent yet, so the waiting
                    // dialog stays open.
                    if (param.Waiting)
                        return;
                    // A start without an opponent or drawing cannot be played, so it is reported
                    // with the tag [1] and the current state is kept.
                    if (param.Opponent == null || String.IsNullOrEmpty(param.Drawing))
                    {
                        await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_NEW_GAME}: {AppResource.IDS_FAILED} [1]"));
                        return;
                    }

                    // Sets up the duel: clears old popups and messages, loads the drawing from the
                    // JSON string, fills both icon slots with zero progress and switches to GAME
                    // before the countdown.
                    await PopupHelper.CloseAllPopup();
                    GameOverReason = "";
                    _viewModel.Opponent = param.Opponent;
                    _viewModel.Drawing = Model.Drawing.FromJSON(param.Drawing);
                    _canvasGame.Drawing = _viewModel.Drawing;
                    _canvasGame.IsDrawingInProgress = false;
                    _canvasOpponentIcon.Icon = param.Opponent.Icon;
                    _canvasOpponentIcon.Flag = param.Opponent.Flag;
                    _canvasOpponentIcon.Name = param.Opponent.Name;
                    _canvasOpponentIcon.PercentProgress = 0;
                    _canvasOpponentIcon.Invalidate();
                    _canvasOpponentIcon.Empty = false;
                    _canvasUserIcon.Icon = DataBag.Instance.User?.Data?.Icon ?? 1;
                    _canvasUserIcon.Flag = DataBag.Instance.User?.Data?.Flag ?? 1;
                    _canvasUserIcon.Name = DataBag.Instance.User?.Data?.Name;
                    _canvasUserIcon.PercentProgress = 0;
                    _canvasUserIcon.Invalidate();
                    _viewModel.SetGameState(GAMESTATE.GAME);
                    TimerText = Const.ROUND_TIME.ToString();

                    PlayCountDownAnimation();
                    await Task.Delay(4000);

                    // After the 4000 ms countdown the round timer starts only if the duel is still
                    // running, for example if the opponent did not leave meanwhile. The manual
                    // Tick shows the full time at once.
                    if (_viewModel.GameState == GAMESTATE.GAME)
                    {
                        _viewModel.TimerGameTimeCountDown.Start(Const.ROUND_TIME);
                        ((ITimerCountDownCallback)this).Tick(_viewModel.TimerGameTimeCountDown.TimeLeft);
                    }
                }
                else if( _viewModel.GameState == GAMESTATE.GAME_WAITING_INVITATION )
                {
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                    await PopupHelper.ShowPopup(new DialogInfo(String.Format(AppResource.IDS_OPPONENT_INVITATION_CANNOTACCEPT, _dialogInvitationWaiting?.Opponent?.Name ?? "")));
                }
                else
                    await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_DUEL}: {AppResource.IDS_FAILED}"));
            }
            catch (Exception ex) { await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_NEW_GAME} {AppResource.IDS_FAILED}: {ex.Message}")); }
        }

        /// <summary>
        /// Shows the invitation only when the app is current and the state is main menu, user list,
        /// highscore, or practice with invitation muting off; &amp;&amp; binds tighter than ||, so
        /// the mute setting affects practice only. Otherwise it answers cannotaccept automatically.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseGameInvited(UserDataShort opponent)
        {
            try
            {
                _cannotHandleWebsocketMessage = true;
                if (!_appVersionOutdated && (_viewModel.GameState == GAMESTATE.MAIN_MENU 
                    || _viewModel.GameState == GAMESTATE.MAIN_MENU_USERS_LIST 
                    || _viewModel.GameState == GAMESTATE.MAIN_MENU_HIGHSCORE 
                    || _viewModel.GameState == GAMESTATE.GAME_PRACTICE && !DataBag.Instance.Settings.Data.MuteInvitationsDuringPractice))
                {
                    var lastState = _viewModel.GameState;
                    // Coming from practice gives the gameplay variant of the ask state. Leaving
                    // GAME_PRACTICE makes the count-up Tick stop the timer, and OnCancel later
                    // resumes it.
                    _viewModel.SetGameState(lastState == GAMESTATE.GAME_PRACTICE ? GAMESTATE.GAME_WAITING_INVITED_ASK_GAME_GAMEPLAY : GAMESTATE.GAME_WAITING_INVITED_ASK_GAME);
                    if (_dialogInvitationAsk == null)
                        _dialogInvitationAsk = new DialogInvitationAsk(this);
                    _dialogInvitationAsk.Busy = false;
                    _dialogInvitationAsk.Opponent = opponent;
                    _dialogInvitationAsk.LastState = lastState;
                    Audio.Instance.PlaySound(Audio.SOUNDS.BEEP);
                    Vibrator.Vibrate(25);
                    await PopupHelper.ShowPopup(_dialogInvitationAsk);
                }
                else
                {
                    DataBag.Instance.Online.SendMessage(JsonConvert.SerializeObject(new Request.JSONGameInviteReply(Request.JSONGameInviteReply.REPLY.cannotaccept, opponent.Id)), true);
                }
            }
            catch (Exception) { }
            finally
            {
                _cannotHandleWebsocketMessage = false;
            }
        }

        /// <summary>
        /// For an inviter still waiting, a reply here means no game: "cancel" in any letter case
        /// gives the cancel text, anything else the cannot-accept text. An invitee who accepted and
        /// gets a failure learns the opponent left.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseGameInviteReply(bool success, string reply)
        {
            try
            {
                if( _viewModel.GameState == GAMESTATE.GAME_WAITING_INVITATION)
                {
                    PopupHelper.HidePopup(_dialogInvitationWaiting);
                    await PopupHelper.ShowPopup(new DialogInfo(reply.ToLower() == "cancel" ? AppResource.IDS_INVITATION_REPLY_CANCEL : AppResource.IDS_INVITATION_REPLY_CANNOTACCEPT ));
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_WAITING_INVITED_ACCEPTED && !success)
                {
                    _dialogInvitationAsk.Busy = false;
                    await PopupHelper.HidePopup(_dialogInvitationAsk);
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_OPPONENT_LEFT));
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU_USERS_LIST);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only a running duel or a rematch wait reacts; the state returns to MAIN_MENU directly
        /// instead of through ResetAppToMainScreen.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseOpponentLeft(bool success)
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME || _viewModel.GameState == GAMESTATE.GAME_WAITING_REMATCH)
                {
                    _viewModel.SetGameState(GAMESTATE.MAIN_MENU);
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_OPPONENT_LEFT));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ignored once the local drawing is solved, because then Win has already ended the round.
        /// Otherwise the round ends as a loss naming the opponent and the rematch question follows.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseOpponentWin(bool success, int score)
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME && !_canvasGame.Drawing.IsWin )
                {
                    _viewModel.TimerGameTimeCountDown.Stop();
                    GameOverReason = AppResource.IDS_YOU_LOST + Environment.NewLine + String.Format( AppResource.IDS_OPPONENT_WAS_QUICKER, _viewModel.Opponent?.Name);
                    await AskRematch();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fills the highscore dialog if one exists; a reply after it was closed and cleared is
        /// dropped.
        /// </summary>
        Task IWebsocketMessageHandler.ResponseGetHighscore( bool success, List<UserDataShort> users )
        {
            try
            {
                if (success && _dialogHighscore != null)
                    _dialogHighscore.Users = users;
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The same reply serves two dialogs, checked in order: a visible profile view receives the
        /// data, even null. Otherwise a visible switch dialog either reports an invalid GUID, when
        /// the result is not "success" in any letter case, or asks for confirmation and keeps the
        /// info in _switchUser.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseGetUserInfo( Response.JSONGetUserInfo user )
        {
            try
            {
                if (_dialogProfileView?.Visible ?? false)
                {
                    _dialogProfileView.UserData = user?.Param;
                }
                else if (_dialogSwitchUser?.Visible ?? false)
                {
                    if (user?.Result?.ToLower() != "success")
                    {
                        _dialogSwitchUser.Busy = false;
                        await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_SWITCH_USER_GUID_INVALID));
                    }
                    else
                    {
                        _viewModel.SetGameState(GAMESTATE.MAIN_MENU_ASK_SWITCH_USER);
                        _switchUser = user;
                        await PopupHelper.ShowPopup(new DialogQuestion(this, String.Format(AppResource.IDS_SWITCH_USER_CONFIRMATION, user.Param.Name), AppResource.IDS_NO, AppResource.IDS_YES));
                    }
                }
            }
            catch (Exception) { if (_dialogSwitchUser != null) _dialogSwitchUser.Busy = false; }
        }

        /// <summary>
        /// Rejects replies without success, user data or a progress zip. Otherwise it unpacks the
        /// progress, stores the zip and user JSON and awaits the save before
        /// DataBag.Instance.UserLoad, closes all popups and calls Disconnect without awaiting it.
        /// </summary>
        async Task IWebsocketMessageHandler.ResponseUserSwitch(bool success, JSONSwitchUser switchUser)
        {
            try
            {
                if (!success || switchUser?.Param?.User == null || String.IsNullOrEmpty(switchUser?.Param?.LocalProgressZip))
                {
                    if( _dialogSwitchUser != null )
                        _dialogSwitchUser.Busy = false;
                    await PopupHelper.ShowPopup(new DialogInfo(AppResource.IDS_SWITCH_USER_GUID_INVALID));
                    return;
                }

                LevelPackProgress.Unzip(switchUser.Param.LocalProgressZip);

                Application.Current.Properties[PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString()] = switchUser.Param.LocalProgressZip;
                Application.Current.Properties[PROPERTY_KEYS.KEY_USER.ToString()] = JsonConvert.SerializeObject(switchUser.Param.User);
                await Application.Current.SavePropertiesAsync();

                DataBag.Instance.UserLoad();

                await PopupHelper.CloseAllPopup();
                try
                {
                    DataBag.Instance.Online.Disconnect();
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                if (_dialogSwitchUser != null)
                    _dialogSwitchUser.Busy = false;

                // The full exception text is appended to the notice, and the switch dialog is made
                // usable again.
                await PopupHelper.ShowPopup(new DialogInfo($"{AppResource.IDS_SWITCH_USER_GUID_INVALID}: [{ex}]"));
            }
        }

        /// <summary>
        /// Opponent progress is drawn only during a running duel; replies in other states are
        /// dropped.
        /// </summary>
        Task IWebsocketMessageHandler.ResponseOpponentProgress(bool success, int percent)
        {
            try
            {
                if (success && _viewModel.GameState == GAMESTATE.GAME)
                    _canvasOpponentIcon.InvalidateProgress(percent);
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Time of the last accepted quit, so repeated calls within one second are ignored.
        /// </summary>
        private DateTime _lastQuitPracticeGameTick;
        /// <summary>
        /// Has two steps after completing a pack: the first call only celebrates and shows the
        /// unlock message on the board, and the next call leaves. Leaving resumes music, resets to
        /// the menu and, with the menu disabled, reopens the pack list and the levels list of the
        /// current pack, scrolled to where the player was.
        /// </summary>
        private async void QuitPracticeGame()
        {
            if ((DateTime.Now - _lastQuitPracticeGameTick).TotalSeconds < 1)
                return;
            _lastQuitPracticeGameTick = DateTime.Now;

            if (_levelPackCompleted)
            {
                _levelPackCompleted = false;
                _lastLevelPackCompleted = true;
                PlayStarAnimation();
                Audio.Instance.PlaySound(Audio.SOUNDS.RECORD);

                // On the last pack the all-completed message is shown; otherwise the next pack's
                // one-based number, so completing index 2 announces pack 4.
                if (_viewModel.CurrentLevelPack.Index + 1 == DataBag.Instance.LevelPacks.Count)
                    GameOverReason = AppResource.IDS_ALL_LEVEL_PACK_COMPLETED;
                else
                    GameOverReason = String.Format(AppResource.IDS_LEVEL_PACK_UNLOCKED, (_viewModel.CurrentLevelPack.Index + 2));
            }
            else
            {
                if (!Audio.Instance.IsPlayingMusic(Audio.CurrentMusic))
                    Audio.Instance.PlayMusic(Audio.CurrentMusic);
                ResetAppToMainScreen();
                try
                {
                    _mainMenuDisabled = true;
                    await ((ICanvasMenuCallback)this).ClickedPractice(false);
                    // After a pack completion only the pack list is reopened and scrolled to the
                    // finished pack; otherwise the levels list is opened and scrolled to the last
                    // level played.
                    if (!_lastLevelPackCompleted)
                        await ((IDialogLevelPacksCallback)this).OnPackClicked(_viewModel.CurrentLevelPack, false);
                    _dialogLevelPacks.ScrollTo(_viewModel.CurrentLevelPack.Index);
                    if(!_lastLevelPackCompleted)
                        _dialogLevels.ScrollTo(_viewModel.CurrentLevel);
                    
                    _lastLevelPackCompleted = false;
                }
                finally
                {
                    // The menu is enabled again even if reopening the dialogs throws.
                    _mainMenuDisabled = false;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the back button. A duel and running practice go through the
        /// quit-button path with null arguments, a finished practice quits directly, and every
        /// other state uses the default behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (_viewModel.GameState == GAMESTATE.GAME)
                {
                    SKCanvasViewTopQuit_Touch(null, null);
                    return true;
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE)
                {
                    SKCanvasViewTopQuit_Touch(null, null);
                    return true;
                }
                else if (_viewModel.GameState == GAMESTATE.GAME_PRACTICE_FINISHED)
                {
                    QuitPracticeGame();
                    return true;
                }
            }
            catch (Exception) { }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Shows an ad only when the interval has passed and the platform reports it was shown.
        /// Then all audio is stopped and the interval restarts; callers add a 1 s delay when this
        /// returns true.
        /// </summary>
        internal bool ShowAd()
        {
            bool result = false;
            if (IsShowAdNecessary())
            {
                if (_ad.Show())
                {
                    Audio.Instance.StopAll();
                    _lastTimeAdDisplayed = DateTime.Now;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the 2-minute minimum interval between ads. Example: checked 119 s after the last
        /// ad gives false, 120 s after gives true.
        /// </summary>
        internal bool IsShowAdNecessary()
        {
            bool result = false;
            // The first check does not show an ad. It starts the clock, so an ad becomes due 2
            // minutes after this call, given the 2-minute minimum interval.
            if (_lastTimeAdDisplayed == DateTime.MinValue)
                _lastTimeAdDisplayed = DateTime.Now;
            else if ((DateTime.Now - _lastTimeAdDisplayed).TotalMinutes >= 2)
                result = true;
            return result;
        }
    }
}
