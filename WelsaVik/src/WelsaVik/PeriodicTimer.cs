/*
 * Runs a callback once immediately and then repeatedly on a System.Timers.Timer. Its Elapsed
 * events fire on thread pool threads, so the callback runs off the caller's thread.
 */
using System.Timers;

namespace WelsaVik
{
    class PeriodicTimer
    {
        public delegate void CallbackDelegate();

        private Timer _timer;
        private int _interval;
        CallbackDelegate _callback;
        public PeriodicTimer(CallbackDelegate callback, int interval)
        {
            _callback = callback;
            _interval = interval;
            _timer = new Timer();
            _timer.AutoReset = true;
            _timer.Elapsed += makeCallback(callback);
        }
        public ElapsedEventHandler makeCallback(CallbackDelegate f)
        {
            return (s, args) => { f(); };
        }
        public void Start()
        {
            // The first call runs synchronously on the caller's thread before the timer is armed,
            // so there is no initial wait of a full interval.
            _callback();
            _timer.Interval = _interval;
            _timer.Start();

        }
        public void Stop()
        {
            _timer.Stop();
        }
        public void SetTime(int interval)
        {
            // The timer is restarted only when the interval actually changes, and in that case it
            // also starts a stopped timer.
            if (_timer.Interval != interval)
            {
                _timer.Interval = interval;
                _timer.Start();
            }
        }
    }
}
