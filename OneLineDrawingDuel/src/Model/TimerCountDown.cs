/*
 * Counts down whole seconds with Device.StartTimer, polling every 250 ms and calling the callback
 * only when the remaining second changes, plus once directly on start. Remaining time comes from
 * the clock, not from counted ticks. Stop freezes the remainder into _totalSeconds so Continue
 * resumes from there, while Start sets a new total.
 */
using System;
using Xamarin.Forms;

namespace OneLineDrawingDuel.Model
{
    class TimerCountDown
    {
        ITimerCountDownCallback _callback = null;

        bool _cancel = false;
        bool _running = false;
        int _totalSeconds = 0;

        DateTime _startTick = DateTime.MinValue;

        public TimerCountDown(ITimerCountDownCallback callback)
        {
            _callback = callback;
        }

        public int TimeLeft
        {
            get
            {
                var elapsed = DateTime.Now.Subtract(_startTick);

                // Elapsed time is truncated and the result is clamped at 0: Start(60) read after
                // 10.7 s gives 50.
                return Math.Max(_totalSeconds - (int)elapsed.TotalSeconds, 0);
            }
        }

        void StartImpl()
        {
            _startTick = DateTime.Now;

            _cancel = false;

            int lastTickSent = -1;

            _callback?.Tick(TimeLeft);

            // While a timer is still polling, no second one is started; the running one picks up
            // the reset start time.
            if (!_running)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    _running = true;

                    int timeLeft = TimeLeft;

                    if (timeLeft != lastTickSent)
                    {
                        if (!_cancel)
                        {
                            _callback?.Tick(timeLeft);
                            lastTickSent = timeLeft;
                        }
                    };

                    if (_cancel || timeLeft <= 0)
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
            // Stopping with 50 s left stores 50, so Continue counts down from 50 from its new
            // start time.
            _totalSeconds = TimeLeft;
        }

        public void Start(int second)
        {
            try
            {
                _totalSeconds = second;

                StartImpl();
            }
            catch (Exception)
            {
            }
        }

        public void Continue()
        {
            StartImpl();
        }
    }
}
