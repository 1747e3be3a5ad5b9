using System.Collections.Generic;

namespace WelsaVik
{
    /// <summary>
    /// Reads the bus on a ReceiveThread while started and hands each frame on: device
    /// announcements to Upgrade, and every frame to each registered ModuleQueue whose filters take it.
    /// </summary>
    public static class MessageSorter
    {
        private static ReceiveThread receiveThread;
        private static readonly List<ModuleQueue> moduleQueues = new List<ModuleQueue>();

        public static void Start()
        {
            Stop();
            receiveThread = new ReceiveThread();
            receiveThread.Start(Sort);
        }

        public static void Stop()
        {
            receiveThread?.Stop();
            receiveThread = null;
        }

        public static void Pause()
        {
            receiveThread?.Pause();
        }

        public static void Resume()
        {
            receiveThread?.Resume();
        }

        public static void AddModuleQueue(ModuleQueue queue)
        {
            lock (moduleQueues)
                moduleQueues.Add(queue);
        }

        public static void RemoveModuleQueue(ModuleQueue queue)
        {
            lock (moduleQueues)
                moduleQueues.Remove(queue);
        }

        private static void Sort(TCLightMsg msg)
        {
            if (Upgrade.IsUpgradeMessage(msg))
                Upgrade.AddToQueue(msg);
            lock (moduleQueues)
                foreach (ModuleQueue queue in moduleQueues)
                    queue.Offer(msg);
        }
    }
}
