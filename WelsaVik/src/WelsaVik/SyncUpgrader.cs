/*
 * Runs Upgrade.UpgradeDeviceInternal on its own thread and blocks the caller until the static
 * Upgrade.UpgradeComplete event fires. It then exposes that event's Success and MoreInfo values
 * through its own properties.
 */
using System.Collections.Generic;
using System.Threading;

namespace WelsaVik
{
    class SyncUpgrader
    {
        Thread thread;
        Device device;
        AutoResetEvent finished;
        ImageData image;
        List<ImageData> dataPackagesImageFw;
        ushort baudRate;
        public bool Success { get; private set; }
        public UpgradeResult Result { get; private set; }
        public SyncUpgrader(Device device, ImageData image, List<ImageData> dataPackagesImageFw, ushort baudRate)
        {
            this.device = device;
            this.image = image;
            this.dataPackagesImageFw = dataPackagesImageFw;
            this.baudRate = baudRate;
            Success = false;
            finished = new AutoResetEvent(false);
            thread = new Thread(thread_DoWork);
            thread.Name = "SyncUpgrader Thread";
            // The handler is attached to a static event and removed once the upgrade it waits
            // for has completed.
            Upgrade.UpgradeComplete += whenFinished;
        }

        public void GoAndWait()
        {
            // WaitOne has no timeout, so this returns only after UpgradeComplete is raised. A
            // Thread can be started only once, so a second call throws ThreadStateException.
            thread.Start();
            finished.WaitOne();
            Upgrade.UpgradeComplete -= whenFinished;
        }
        private void whenFinished(object source, UpgradeCompleteEventArgs args)
        {
            // Results are stored before the event is set, so they are already in place when
            // GoAndWait wakes and returns.
            Success = args.Success;
            Result = args.MoreInfo;
            finished.Set();
        }

        private void thread_DoWork()
        {
            Upgrade.UpgradeDeviceInternal(device, image, dataPackagesImageFw, baudRate);

        }

    }
}
