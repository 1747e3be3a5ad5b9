using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelsaVik
{
    /// <summary>
    /// The queues a module reads bus frames from: MessageSorter puts each frame whose PGN
    /// (ID &amp; 0x1FFFF00) is in a filter list into the queue of that list. A null single-packet
    /// filter takes every frame.
    /// </summary>
    public class ModuleQueue
    {
        public enum SingleQueueType_E
        {
            MODULE_SIN_QUEUE
        }

        public ConcurrentQueue<TCLightMsg> SinglePacketQueue { get; private set; }
        public ConcurrentQueue<TCLightMsg> FastpacketDataQueue { get; private set; }
        public List<uint> PGNFilterSinglePacket { get; private set; }
        public List<uint> PGNFilterFastPacket { get; private set; }

        public ModuleQueue(ConcurrentQueue<TCLightMsg> singlePacketQueue, ConcurrentQueue<TCLightMsg> fastpacketDataQueue,
                           List<uint> pgnFilterSinglePacket, List<uint> pgnFilterFastPacket)
        {
            SinglePacketQueue = singlePacketQueue;
            FastpacketDataQueue = fastpacketDataQueue;
            PGNFilterSinglePacket = pgnFilterSinglePacket;
            PGNFilterFastPacket = pgnFilterFastPacket;
        }

        /// <summary>
        /// A module with one queue of the given type; the other queue and filter start empty.
        /// </summary>
        public ModuleQueue(ConcurrentQueue<TCLightMsg> queue, List<uint> pgnFilter, SingleQueueType_E type)
            : this(queue, new ConcurrentQueue<TCLightMsg>(), pgnFilter, new List<uint>())
        {
        }

        public void ClearFastPacketQueue()
        {
            TCLightMsg msg;
            while (FastpacketDataQueue.TryDequeue(out msg)) { }
        }

        internal void Offer(TCLightMsg msg)
        {
            uint pgn = msg.ID & 0x1FFFF00;
            if (PGNFilterSinglePacket == null || PGNFilterSinglePacket.Contains(pgn))
                SinglePacketQueue.Enqueue(msg);
            if (PGNFilterFastPacket.Contains(pgn))
                FastpacketDataQueue.Enqueue(msg);
        }
    }
}
