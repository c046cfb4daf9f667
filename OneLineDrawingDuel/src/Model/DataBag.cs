using System;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Util;
using System.Threading.Tasks;
using System.Reflection;

namespace OneLineDrawingDuel.Model
{
    /// <summary>
    /// DataBag class is designed to keep all game data and states during application life.
    /// </summary>
    /// <remarks>
    /// The single instance is a global access point to the application data and states.
    /// </remarks>
    class DataBag
    {
        /// <summary>
        /// Created lazily by Instance. After InstanceReset clears it, the next access builds a new
        /// DataBag and reloads saved data.
        /// </summary>
        static DataBag _instance = null;
        static object _lock = new object();

        List<LevelPack> _levelPacks = null;

        public WebSocket.Online Online { get; } = new WebSocket.Online(Const.URL.VELREVIO_WS_SERVER);

        public User User = new User();

        public LevelPackProgress PracticeProgress { get; private set; } = new LevelPackProgress();

        public Settings Settings { get; private set; } = new Settings();

        /// <summary>
        /// Ctor, loads the saved user, practice progress and settings, then stops all audio.
        /// </summary>
        DataBag()
        {
            // Any failure while loading leaves the defaults set by the field initializers in
            // place.
            try
            {
                UserLoad();

                // Read saved setting then stop all audio files.
                if (Application.Current.Properties.TryGetValue(Const.PROPERTY_KEYS.KEY_SETTING.ToString(), out object obj))
                    Settings = Settings.Load((string)obj);

                // StopAll runs on a worker thread, so the constructor does not wait for audio to
                // stop.
                Task.Run(() =>
                {
                    Audio.Instance.StopAll();
                })
                .ContinueWith(t =>
                {
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accessor to the instance property.
        /// </summary>
        /// <remarks>
        /// WARNING: Setter is not available for instance.
        /// </remarks>
        public static DataBag Instance
        {

            get
            {
                if (_instance == null)
                {
                    _instance = new DataBag();
                }

                return _instance;
            }
        }

        public void InstanceReset()
        {
            _instance = null;
        }

        /// <summary>
        /// Replaces User and PracticeProgress only when their keys exist in
        /// Application.Current.Properties; otherwise the current values stay.
        /// </summary>
        public void UserLoad()
        {
            if (Application.Current.Properties.TryGetValue(Const.PROPERTY_KEYS.KEY_USER.ToString(), out object obj))
                User = User.FromJSON(obj as string);

            if (Application.Current.Properties.TryGetValue(Const.PROPERTY_KEYS.KEY_LOCAL_GAME_PROGRESS.ToString(), out object obj1))
                PracticeProgress = LevelPackProgress.Unzip((string)obj1);
        }

        public void Reset()
        {
        }

        // Current handler
        public WebSocket.IWebsocketMessageHandler CurrentWebsocketMessageHandler { get; set; }

        // List of levelpacks 
        public List<LevelPack> LevelPacks
        {
            get
            {
                if (_levelPacks == null)
                {
                    // If decoding or parsing throws, the packs read so far stay in the list and
                    // loading is not retried, because the field is no longer null.
                    try
                    {
                        // Packs are embedded resources numbered from 1, read until the first
                        // missing number; with files 1 to 3, the loop stops at 4 and holds three
                        // packs.
                        _levelPacks = new List<LevelPack>(8);

                        while (true)
                        {
                            using (var stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.levelpack.{_levelPacks.Count + 1}.txt"))
                            {
                                if (stream == null)
                                    break;

                                using (var streamReader = new System.IO.StreamReader(stream))
                                {
                                    _levelPacks.Add(JsonConvert.DeserializeObject<LevelPack>(
                                        CryptoSimple2.Decode(streamReader.ReadToEnd())));
                                    // Index is zero-based while resource names start at 1, so the
                                    // pack from file 1 gets Index 0.
                                    _levelPacks.Last().Index = _levelPacks.Count - 1;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return _levelPacks;
            }
        }
    }
}
