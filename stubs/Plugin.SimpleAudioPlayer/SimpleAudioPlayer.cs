// Stand-in for the Plugin.SimpleAudioPlayer package (the phone's speaker): players load a stream and
// report play, pause and stop on the device's output; no sound is made.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
        bool IsPlaying { get; }
        bool Loop { get; set; }
        double Volume { get; set; }
    }

    public static class CrossSimpleAudioPlayer
    {
        static int _count;

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new Player(++_count);

        class Player : ISimpleAudioPlayer
        {
            readonly int _id;
            bool _loaded;

            internal Player(int id) { _id = id; }

            public bool IsPlaying { get; private set; }
            public bool Loop { get; set; }
            public double Volume { get; set; } = 1;

            public bool Load(Stream audioStream)
            {
                _loaded = audioStream != null;
                return _loaded;
            }

            public void Play()
            {
                if (!_loaded)
                    return;
                IsPlaying = true;
                Report(Loop ? "play (loop)" : "play");
            }

            public void Pause()
            {
                IsPlaying = false;
                Report("pause");
            }

            public void Stop()
            {
                IsPlaying = false;
                Report("stop");
            }

            /// <summary>
            /// Seek is ignored here, unlike the package, whose players move playback to the given
            /// position.
            /// </summary>
            public void Seek(double position) { }

            public void Dispose() => _loaded = false;

            void Report(string what) => Console.WriteLine($"[audio] player {_id} {what}");
        }
    }
}
