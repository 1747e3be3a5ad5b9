/*
 * Provides a one-shot timeout on a System.Timers.Timer that calls the handler set through
 * SetEventHandler after the interval given to the constructor. The handler runs on a thread pool
 * thread. Pause and Resume stop and restart the running countdown.
 */
using System.Timers;

namespace WelsaVik
{
    public class TimeoutTimer
    {
        public delegate void TimeoutEventHandler();

        private Timer _timer;
        private int _interval;
        private bool _paused;

        private ElapsedEventHandler _eventHandler;

        public TimeoutTimer(int timeout)
        {
            _timer = new Timer();
            _timer.AutoReset = true;
            _interval = timeout;
        }

        public void SetEventHandler(TimeoutEventHandler teh)
        {
            // The previous wrapper is removed first, so only one handler stays attached and
            // repeated calls do not fire several handlers.
            if (_eventHandler != null)
            {
                _timer.Elapsed -= _eventHandler;
                _eventHandler = null;
            }

            _eventHandler = MakeTimeoutEventHandler(teh);

            _timer.Elapsed += _eventHandler;
        }

        private ElapsedEventHandler MakeTimeoutEventHandler(TimeoutEventHandler teh)
        {
            return (s, e) => { teh(); };
        }

        public void Start()
        {
            // Turning AutoReset off here makes each Start fire the handler once, even though the
            // constructor set it to repeat.
            _timer.AutoReset = false;
            _timer.Interval = _interval;
            _timer.Start();
        }

        public void Pause()
        {
            // A timer that has already fired is no longer enabled, so pausing it does nothing and
            // a later Resume does not restart it.
            if (_timer.Enabled)
            {
                _paused = true;
                _timer.Stop();
            }
        }

        public void Resume()
        {
            // Restarting the timer begins a full new interval rather than the time left before
            // Pause.
            if (_paused)
            {
                _paused = false;
                _timer.Start();
            }
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }
}
