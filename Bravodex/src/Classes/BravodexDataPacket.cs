/*
 * Base for decoded sensor packets: subclasses fill Timestamp and Data from raw bytes, then expand
 * them into timed samples on a shared queue.
 */
using Bravodex.Classes;
using System.Collections.Concurrent;

namespace Bravodex.Classes
{
    abstract class BravodexDataPacket
    {
        public double Timestamp { get; set; }
        public byte[] Data { get; set; }

        public BravodexDataPacket()
        {
            Timestamp = 0.0;
            Data = null;
        }

        public abstract void EnqueueSensorData(ConcurrentQueue<SensorDataObject> queue, double period);

    }
}
