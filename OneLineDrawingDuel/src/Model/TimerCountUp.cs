/*
 * Measures elapsed milliseconds across pauses with a 250 ms Device.StartTimer poll. The poll hands
 * the millisecond total to the callback once per new whole second, plus once directly on start.
 * Stop banks the total into _beforeStopElapsed; Start(false) resumes on top of it and Start(true)
 * begins from zero. There is no end time: polling stops only after Stop.
 */
using System;
using Xamarin.Forms;

namespace OneLineDrawingDuel.Model
{
    class TimerCountUp
    {
        ITimerCountUpCallback _callback = null;

        bool _cancel = false;
        bool _running = false;

        DateTime _startTick = DateTime.MinValue;
        TimeSpan _beforeStopElapsed = TimeSpan.Zero;

        public TimerCountUp(ITimerCountUpCallback callback)
        {
            _callback = callback;
        }

        public int TimeElapsedMSec
        {
            get
            {
                // Time since the last Start plus time banked by earlier Stops: run 3000 ms, Stop,
                // Start(false), then wait 500 ms gives 3500. Start must reset _startTick for this
                // sum to hold.
                return (int) (DateTime.Now.Subtract(_startTick).TotalMilliseconds + _beforeStopElapsed.TotalMilliseconds); 
            }
        }

        void StartImpl()
        {
            _cancel = false;

            int lastSecSent = -1;

            _callback?.Tick(TimeElapsedMSec);

            if (!_running)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    _running = true;

                    int timeMSecElapsed = TimeElapsedMSec;
                    int timeSecElapsed = timeMSecElapsed / 1000;

                    // Comparing whole seconds limits the callback to about once a second, although
                    // polling runs four times as often.
                    if (timeSecElapsed != lastSecSent)
                    {
                        if (!_cancel)
                        {
                            _callback?.Tick(timeMSecElapsed);
                            lastSecSent = timeSecElapsed;
                        }
                    }

                    if (_cancel)
                    {
                        _running = false;
                        return false;
                    }

                    return true;
                });
            }
        }

        public void Stop()
        {
            _cancel = true;
            _beforeStopElapsed = TimeSpan.FromMilliseconds(TimeElapsedMSec);
        }

        public void Start(bool restart)
        {
            try
            {
                if (restart)
                    _beforeStopElapsed = TimeSpan.Zero;

                _startTick = DateTime.Now;

                StartImpl();
            }
            catch (Exception)
            {
            }
        }
    }
}
