/*
 * Runs a background loop that reads CAN messages with a blocking read bounded by ReadTimeout and
 * hands each good message to the delegate given to Start. Two manual-reset events steer the loop:
 * the pause event gates each pass and the stop event ends it. Start must run before Pause, Resume
 * or Stop, since it creates both events. A pause or stop takes effect only after the read in
 * progress returns.
 */
using System.Threading;
using System.Timers;

namespace WelsaVik
{
    class ReceiveThread
    {
        public delegate void ProcessMessageDelegate(TCLightMsg msg);
        private Thread _thread;
        private ManualResetEvent _pauseRequested, _stopRequested;


        public uint ReadTimeout { get; set; }
        public ProcessMessageDelegate ProcessMessage { get; private set; }
        public ReceiveThread()
        {
            // This default is passed to every BlockingRead call; a new value applies from the next
            // read.
            ReadTimeout = 100;
        }

        public void Start(ProcessMessageDelegate processMessage)
        {
            // The pause event starts signalled, so the loop reads as soon as the thread starts;
            // Pause resets it to block the next pass.
            _pauseRequested = new ManualResetEvent(initialState: true);
            _stopRequested = new ManualResetEvent(initialState: false);
            ProcessMessage = processMessage;

            _thread = new Thread(new ThreadStart(Go));
            _thread.IsBackground = true;
            _thread.Name = "Receive Thread";
            _thread.Start();
        }

        public void Pause()
        {

            _pauseRequested.Reset();
        }

        public void Resume()
        {

            _pauseRequested.Set();
        }

        public void Stop()
        {
            _stopRequested.Set();
            _pauseRequested.Set();       // In case the thread is paused, we have to resume it, so that it can stop
        }

        private void Go()
        { 
            while (true)
            {
                _pauseRequested.WaitOne(Timeout.Infinite);  // Wait until activated

                if (_stopRequested.WaitOne(0))              // If stopped: stop loop = end thread
                    break;

                TCLightMsg msg;
                // ProcessMessage runs on this background thread, so the delegate must handle its
                // own synchronisation with UI or shared state.
                CANResult result = CANLight.BlockingRead(SLink.currentHw, out msg, ReadTimeout);

                switch (result)
                {
                    case CANResult.OK:
                        ProcessMessage(msg);
                        break;

                    // Only an OK result reaches ProcessMessage. For the other results the local
                    // msg is filled in and then dropped as the loop goes on to the next read.
                    case CANResult.ERR_QRCVEMPTY:
                        msg.MsgType = MsgTypes.MSGTYPE_CANBUSERROR;
                        msg.Data[0] = (byte)MesageErrors.MSGERROR_EMPTY;
                        break;

                    case CANResult.ERR_ANYBUSERR:
                        msg.MsgType = MsgTypes.MSGTYPE_CANBUSERROR;
                        break;
                }
            }
        }
    }

}
