/*
 * Runs a background thread that sleeps for the configured delay in a loop, which other threads can
 * pause, resume and stop. Start creates both events and the thread, so it must be called before
 * Pause, Resume or Stop.
 */
using System.Threading;
namespace WelsaVik
{
    class StatusThread
    {
        public delegate void StatusChanged(CANResult newStatus);

        public event StatusChanged OnStatusChanged = delegate { };

        private Thread _thread;
        private ManualResetEvent _stop;
        private ManualResetEvent _pause;
        private int _delay;

        public StatusThread(int delay)
        {
            _delay = delay;
        }

        public void Start()
        {
            _stop = new ManualResetEvent(false);
            _pause = new ManualResetEvent(true);
            _thread = new Thread(Go);
            _thread.IsBackground = true;
            _thread.Name = "Status Thread";
            _thread.Start();
        }

        public void Pause()
        {
            _pause.Reset();
        }
        public void Resume()
        {
            _pause.Set();
        }

        public void Stop()
        {
            // Setting _pause as well wakes a paused loop, so it reaches the stop check and exits.
            _stop.Set();
            _pause.Set();
        }

        private void Go()
        {
            while (true)
            {
                // Blocks without a timeout while paused; the stop check comes after it, so a Stop
                // issued during a pause is seen as soon as the loop wakes.
                _pause.WaitOne(-1);
                if(_stop.WaitOne(0))
                    return;
                Thread.Sleep(_delay);

            }
        }


    }
}
