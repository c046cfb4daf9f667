/*
 * Holds the main page's game state and switches the view between menu and game layouts.
 * SetGameState is the one place that changes the state: it closes popups on return to the main
 * menu, stops the countdown or count-up timer when leaving a timed or practice game, recolors the
 * page background and raises every property so bindings refresh. GameVisible groups the in-game
 * states, and MenuVisible is its inverse. CheckInfoServer and CheckMinVer read JSON from
 * configured URLs, return null or zero on any failure, and release the shared HTTP client
 * afterwards.
 */
namespace OneLineDrawingDuel.GUI
{
    using OneLineDrawingDuel.JSON;
    using OneLineDrawingDuel.Model;
    using static OneLineDrawingDuel.Model.Const;
    using OneLineDrawingDuel.Util;
    using OneLineDrawingDuel.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using HttpClient = OneLineDrawingDuel.Model.HttpClient;

    public class PageMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Written only in SetGameState, so GameState has no setter and every state change goes
        /// through that method's side effects.
        /// </summary>
        private GAMESTATE _gameState;
        private PageMain _pageMain;

        public GAMESTATE GameState
        {
            get
            {
                return this._gameState;
            }
        }

        public async void SetGameState(GAMESTATE newGameState)
        {
            // The previous state is kept so leaving a state can be detected: GAME to MAIN_MENU
            // stops the countdown, while GAME to GAME leaves it running.
            GAMESTATE prevState = this._gameState;
            this._gameState = newGameState;

            if (newGameState == GAMESTATE.MAIN_MENU)
            {
                await PopupHelper.CloseAllPopup();
            }

            if (prevState == GAMESTATE.GAME && newGameState != GAMESTATE.GAME)
            {
                this.TimerGameTimeCountDown.Stop();
            }

            if (prevState == GAMESTATE.GAME_PRACTICE && newGameState != GAMESTATE.GAME_PRACTICE)
            {
                this.TimerGameTimeCountUp.Stop();
            }

            // GameVisible already reads the new state here, so the background matches the layout
            // being switched to.
            this._pageMain.BackgroundColor = this.GameVisible ? Colors.GAME_MENU_BACKGROUND : Colors.BACKGROUND;

            // Raised last so bindings see both the new state and the changed background.
            this.RaiseAllProperties();
        }

        public bool GameVisible
        {
            get
            {
                // States that show the game board; any other state, MAIN_MENU included, shows the
                // menu instead.
                return
                    this.GameState == GAMESTATE.GAME ||
                    this.GameState == GAMESTATE.GAME_WAITING_REMATCH ||
                    this.GameState == GAMESTATE.GAME_ASK_REMATCH ||
                    this.GameState == GAMESTATE.GAME_PRACTICE ||
                    this.GameState == GAMESTATE.GAME_PRACTICE_COUNTDOWN ||
                    this.GameState == GAMESTATE.GAME_WAITING_INVITED_ASK_GAME_GAMEPLAY ||
                    this.GameState == GAMESTATE.GAME_PRACTICE_FINISHED;
            }
        }

        public bool MenuVisible
        {
            get
            {
                return !this.GameVisible;
            }
        }

        public List<UserDataShort> ConnectedUsersData
        {
            get;
            set;
        }

        public Model.Drawing Drawing
        {
            get;
            set;
        }

        public UserDataShort Opponent
        {
            get;
            set;
        }

        internal TimerCountDown TimerGameTimeCountDown
        {
            get;
            set;
        }

        internal TimerCountUp TimerGameTimeCountUp
        {
            get;
            set;
        }

        public int CurrentLevel
        {
            get;
            internal set;
        }

        public LevelPack CurrentLevelPack
        {
            get;
            set;
        }

        public int CurrentLevelRecordMSec
        {
            get;
            set;
        }

        public PageMainViewModel(PageMain pageMain)
            : base()
        {
            this.CreateCommands();
            // SetGameState writes this page's background, so it needs this field to be set before
            // it runs.
            this._pageMain = pageMain;
        }

        internal void AppStarted()
        {
            this.SetGameState(GAMESTATE.MAIN_MENU);
            PopupHelper.CloseAllPopup();

            // Clears the opponent and drawing left from an earlier session before the bindings
            // refresh.
            this.Opponent = null;
            this.Drawing = null;

            this.RaiseAllProperties();
        }

        private void CreateCommands()
        {
            this.Commands.Add("OnSettingsClicked", new Command(this.OnSettingsClicked));
        }

        private async void OnSettingsClicked(object obj)
        {
        }

        internal async Task OnlineConnect()
        {
        }

        internal async Task<string> CheckInfoServer()
        {
            string message = null;
            try
            {
                // A null URL becomes an empty string; if the request then fails or throws, the
                // catch leaves message null.
                HttpResponseMessage response = await HttpClient.GetAsync(URL.INFO_SERVER ?? "");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // The lookup key is the current culture's two-letter language code in lower
                    // case, for example "fr" under French; a missing or empty entry falls back to
                    // the "default" key.
                    message = (string)Newtonsoft.Json.Linq.JObject.Parse(content)["info"][CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant()];
                    if (string.IsNullOrEmpty(message))
                    {
                        message = (string)Newtonsoft.Json.Linq.JObject.Parse(content)["info"]["default"];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs in finally, so the shared client is released whether the request succeeded,
                // failed or threw.
                HttpClient.HttpClientDispose(false);
            }

            return message;
        }

        internal async Task<int> CheckMinVer()
        {
            // Stays zero when the request fails, the status is unsuccessful, parsing throws, or
            // the platform is neither iOS nor Android.
            int minVer = 0;
            try
            {
                HttpResponseMessage response = await HttpClient.GetAsync(URL.MINVER_SERVER ?? "");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // The JSON holds one minimum version per platform, read from the "ios" or
                    // "android" key.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        minVer = (int)Newtonsoft.Json.Linq.JObject.Parse(content)["ios"];
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        minVer = (int)Newtonsoft.Json.Linq.JObject.Parse(content)["android"];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                HttpClient.HttpClientDispose(false);
            }

            return minVer;
        }
    }
}
