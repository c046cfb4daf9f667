/*
 * Plays short sound effects and looping background music through one shared Audio instance. Each
 * clip is loaded from an embedded resource into its own player, and the players are kept in
 * dictionaries keyed by the SOUNDS and MUSICS enums. The private constructor maps enum values to
 * file names and preloads players. The Play methods load any missing player before using it, and
 * they check the Sound or Music flag in DataBag settings on every call. Most methods catch and
 * discard every exception, so a missing resource or platform error leaves audio silent instead of
 * failing the caller.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace OneLineDrawingDuel.Model {
	public class Audio {
		#region singleton

		/// <summary>
		/// Holds the single instance; it is created lazily under _lock by Instance.
		/// </summary>
		private static Audio _audio = null;	//to control single access
    	private static object _lock = new object(); 

		public enum SOUNDS {
			CLICK,
			MOVE,
			RESET,
			WIN,
			TIMEOVER,
			RECORD,
			BEEP
		}


		public enum MUSICS {
			NONE,
			MUSIC1
		}


		public static MUSICS CurrentMusic { get; internal set; } = MUSICS.NONE;

		public static MUSICS CurrentBackgroundMusic { get; internal set; } = MUSICS.NONE;


		#endregion	


		/// <summary>
		/// Incremented by each PlayMoveSound call, so a delayed stop can tell whether a newer move
		/// sound has started since.
		/// </summary>
		private int _currentMoveSoundPlayId;
		
		/// <summary>
		/// PlayMoveSound clamps its position to the range 0..MOVE_SOUND_MAX-1 with this value.
		/// </summary>
		public static int MOVE_SOUND_MAX { get { return 40; } }	// max 40 sound were recorded


		/// <summary>
		/// The lock makes concurrent first accesses create only one Audio, and with it only one set
		/// of players.
		/// </summary>
		public static Audio Instance {
	        get {
	            lock(_lock)
	            {
	                if (_audio == null) { 
	                    _audio = new Audio(); 
	                } 
	            }
	            return _audio;
	        }
	    }

		/// <summary>
		/// Capacities come from the enum member counts, so each dictionary can hold one entry per
		/// enum value without resizing.
		/// </summary>
		private Dictionary<SOUNDS, ISimpleAudioPlayer> _playersSound = new Dictionary<SOUNDS, ISimpleAudioPlayer>(Enum.GetNames(typeof(SOUNDS)).Length);
		private Dictionary<SOUNDS, string> _soundFiles = new Dictionary<SOUNDS, string>(Enum.GetNames(typeof(SOUNDS)).Length);

		private Dictionary<MUSICS, ISimpleAudioPlayer> _playersMusic = new Dictionary<MUSICS, ISimpleAudioPlayer>(Enum.GetNames(typeof(MUSICS)).Length);
		private Dictionary<MUSICS, string> _musicFiles = new Dictionary<MUSICS, string>(Enum.GetNames(typeof(MUSICS)).Length);

    	private Audio() {
			//init sounds
			_soundFiles[SOUNDS.CLICK] = "click.mp3";
			_soundFiles[SOUNDS.RESET] = "reset.mp3";
			_soundFiles[SOUNDS.MOVE] = "move.mp3";
			_soundFiles[SOUNDS.WIN] = "win.mp3";
			_soundFiles[SOUNDS.TIMEOVER] = "timeover.mp3";
			_soundFiles[SOUNDS.RECORD] = "record.mp3";
			_soundFiles[SOUNDS.BEEP] = "beep.mp3";
			CacheSounds();


			//init musics
			_musicFiles[MUSICS.MUSIC1] = "music1.mp3";
			CacheMusics();
		}

		public void CacheMusics() {
			LoadPlayer(MUSICS.MUSIC1);
		}

		/// <summary>
		/// Stops and disposes every music player, then empties the dictionary; a later PlayMusic
		/// loads a new player on demand through LoadPlayer.
		/// </summary>
		public void UnloadMusics() {
			StopMusicAll();
			foreach (KeyValuePair<MUSICS, ISimpleAudioPlayer> element in _playersMusic) {
				element.Value.Dispose();
			}
			_playersMusic.Clear();
		}
		//load sounds on app start
		private void CacheSounds() {
			LoadPlayer(SOUNDS.CLICK);
			LoadPlayer(SOUNDS.MOVE);
			LoadPlayer(SOUNDS.RESET);
			LoadPlayer(SOUNDS.WIN);
			LoadPlayer(SOUNDS.TIMEOVER);
			LoadPlayer(SOUNDS.RECORD);
			// Set after loading so it overrides the volume of 1 that LoadPlayer assigns.
			_playersSound[SOUNDS.RECORD].Volume = 0.75;
		}


		public void LoadPlayer(SOUNDS sound) {
			if (_soundFiles.ContainsKey(sound)) {
				LoadPlayer(sound, _soundFiles[sound]);
			}
		}

		/// <summary>
		/// A player is created only when the key is absent, so repeated calls do nothing. The
		/// resource name is the sound prefix plus the file name, e.g. "click.mp3" gives
		/// "OneLineDrawingDuel.Resources.sound.click.mp3". Loop and volume are set only when Load
		/// reports success.
		/// </summary>
		private void LoadPlayer(SOUNDS sound, string filename) {
			try {
				if(!_playersSound.ContainsKey(sound)) {
					_playersSound[sound] = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
					var stream = Application.Current.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.sound."+filename);
					if(_playersSound[sound].Load(stream)) {
						_playersSound[sound].Loop = false;
						_playersSound[sound].Volume = 1f;
					}
				}
			}
			catch (Exception) {}
		}

		public void LoadPlayer(MUSICS music) {
			if (_musicFiles.ContainsKey(music)) {
				LoadPlayer(music, _musicFiles[music]);
			}
		}

		private void LoadPlayer(MUSICS music, string filename) {
			try {
				var volume = 1f;

				if (_playersMusic.ContainsKey(music)) {
					return;
				}

				//MUSIC1 is special because it is played in all panes
				if (_playersMusic.ContainsKey(MUSICS.MUSIC1)) {
					// This is reached only when the requested music is not loaded yet, and it
					// drops the MUSIC1 entry from the dictionary so that a later
					// LoadPlayer(MUSIC1) creates a fresh player.
					_playersMusic.Remove(MUSICS.MUSIC1);
				}
						
				
				if(!_playersMusic.ContainsKey(music)) {
					_playersMusic[music] = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
					var stream = Application.Current.GetType().Assembly.GetManifestResourceStream("OneLineDrawingDuel.Resources.music."+filename);
					if(_playersMusic[music].Load(stream)) {
						_playersMusic[music].Loop = true;
						_playersMusic[music].Volume = volume;
					}
				}
			}
			catch (Exception) {}
		}


		/// <summary>
		/// use this only for short sounds
		/// call StopSound(SOUNDS) for long sounds
		/// </summary>
		/// <param name="sound"></param>
		public void PlaySound(SOUNDS sound, bool loop = false) {
			// Loop is set on every call, so a sound started here with loop true keeps repeating
			// until StopSound resets it.
			try {
				if (DataBag.Instance.Settings.Data.Sound) {
					LoadPlayer(sound);
					if(_playersSound.ContainsKey(sound)) {
						_playersSound[sound].Loop = loop;
						_playersSound[sound].Play();
					}
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Restarts the single MOVE player at an offset chosen by pos and cuts it after 400 ms.
		/// Calls in quick succession reuse the same player.
		/// </summary>
		public async void PlayMoveSound(int pos) {
			try {
				if (DataBag.Instance.Settings.Data.Sound) {
					LoadPlayer(SOUNDS.MOVE);
					if(_playersSound.ContainsKey(SOUNDS.MOVE)) {
						if(_playersSound[SOUNDS.MOVE].IsPlaying) {
							_playersSound[SOUNDS.MOVE].Stop();
						}
						// Clamped to 0..39, e.g. pos 55 becomes 39 and seeks to 40; pos -3 becomes
						// 0 and seeks to 1.
						pos = Math.Max(0, Math.Min(pos, MOVE_SOUND_MAX-1));
						_playersSound[SOUNDS.MOVE].Loop = false;
						_playersSound[SOUNDS.MOVE].Seek(pos+1);
						_playersSound[SOUNDS.MOVE].Play();
						// After the delay, only the most recent call stops the player. Without
						// this token, an older call's timer could cut a newer move sound short.
						var myMoveSoundPlay = ++_currentMoveSoundPlayId;
						await Task.Delay(400);
						if((myMoveSoundPlay == _currentMoveSoundPlayId) && _playersSound[SOUNDS.MOVE].IsPlaying) {
							_playersSound[SOUNDS.MOVE].Stop();
						}
					}
				}
			}
			catch (Exception) {}
		}

		public void PauseSound(SOUNDS sound) {
			try {
				if(_playersSound.ContainsKey(sound)) {
					if(_playersSound[sound].IsPlaying) {
						_playersSound[sound].Pause();
					}
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Loop is reset only when the sound is playing, so a stopped sound keeps its last Loop
		/// setting until the next PlaySound.
		/// </summary>
		public void StopSound(SOUNDS sound) {
			try {
				if (_playersSound.ContainsKey(sound)) {
					if (_playersSound[sound].IsPlaying) {
						_playersSound[sound].Stop();
						_playersSound[sound].Loop = false;
					}
				}
			}
			catch (Exception) { }
		}

		public void PlayMusic(MUSICS music) {
			if (music == MUSICS.NONE) return;

			try {
				// Recorded before the settings check, so CurrentMusic reflects the requested track
				// even while music is off.
				CurrentMusic = music;

				if (music == MUSICS.MUSIC1) { 
					//this is the background music
					CurrentBackgroundMusic = music;
				}
				if (DataBag.Instance.Settings.Data.Music) {
					// Stopping everything first means only one music track plays at a time.
					StopMusicAll();
					LoadPlayer(music);
					if (_playersMusic.ContainsKey(music)) {
						_playersMusic[music].Play();
					}
				}
			}
			catch (Exception) {}
		}

		public void PauseMusic(MUSICS music) {
			try {
				if (IsPlayingMusic(music)) {
					_playersMusic[music].Pause();
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Returns false for music with no loaded player or when the player query throws.
		/// </summary>
		public bool IsPlayingMusic(MUSICS music) {
			try {
				return _playersMusic.ContainsKey(music) && _playersMusic[music].IsPlaying;
			}
			catch (Exception) { }
			return false;
		}


		public void StopMusic(MUSICS music) {
			try {
				if (_playersMusic.ContainsKey(music)) {
					if (_playersMusic[music].IsPlaying) {
						_playersMusic[music].Stop();
					}
				}
			}
			catch (Exception) {}
		}

		public void StopMusicAll() {
			try {
				foreach (KeyValuePair<MUSICS, ISimpleAudioPlayer> element in _playersMusic) {
					if (element.Value.IsPlaying) {
						element.Value.Stop();
					}
				}
			}
			catch (Exception) {}
		}

		public void StopSoundAll() {
			try {
				foreach (KeyValuePair<SOUNDS, ISimpleAudioPlayer> element in _playersSound) {
					if (element.Value.IsPlaying) {
						element.Value.Stop();
					}
				}
			}
			catch (Exception) { }
		}

		public void StopAll() {
			StopMusicAll();
			StopSoundAll();
		}
	}
}
