/*
 * Decodes a 124-byte packet of ten 16-bit samples into scaled accelerometer and gyroscope
 * readings. The constructor copies the bytes and reads the timestamp; EnqueueSensorData converts
 * each raw count through the scale factors and enqueues an accelerometer object, then a gyroscope
 * object, per sample.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Bravodex.Classes;
using BravaFen;

namespace Bravodex.Classes
{
    class BravodexInt16DataPacket : BravodexDataPacket
    {
        /// <summary>
        /// Null or wrong-length input leaves Data as zero bytes and Timestamp at 0.0.
        /// </summary>
        public BravodexInt16DataPacket(byte[] rawData)
        {
            Data = new byte[124];
            if (rawData != null && rawData.Length == 124)
            {
                for(int i=0; i<124; i++)
                {
                    Data[i] = rawData[i];
                }

                // Little-endian millisecond count from bytes 0-3, e.g. bytes 16, 39, 0, 0 give
                // 39*256+16 = 10000 ms, or 10.0 s.
                int ts = Data[3];
                ts *= 256;
                ts += Data[2];
                ts *= 256;
                ts += Data[1];
                ts *= 256;
                ts += Data[0];
                // ts is milliseconds
                Timestamp = ts * 0.001;
            }
        }

        public override void EnqueueSensorData(ConcurrentQueue<SensorDataObject> queue, double period)
        {
            const double ToG = 0.0011978514969328898; // m/s² a count (±4 g), the engine's unit
            const double ToDegree = 0.0002663350321970275; // rad/s a count (±500 °/s)
            const int DATASTART = 4;
            int dataindex = DATASTART;
            // Ten 12-byte samples after the 4-byte header use the whole 124 bytes; sample i is
            // stamped Timestamp + i * period.
            for (int i = 0; i < 10; i++)
            {
                var acc = new SensorDataObject();
                var gyro = new SensorDataObject();
                acc.timestamp = Timestamp + i * period;
                gyro.timestamp = acc.timestamp;
                acc.type = SensorType.Accelerometer;
                acc.data = new double[3];

                // Axes interleave in byte pairs: accelerometer x at offsets 0-1, gyroscope x at
                // 2-3, then the y pair at 4-7 and the z pair at 8-11.
                acc.data[0] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 0], Data[dataindex + 1], ToG);
                acc.data[1] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 4], Data[dataindex + 5], ToG);
                acc.data[2] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 8], Data[dataindex + 9], ToG);

                gyro.type = SensorType.Gyroscope;
                gyro.data = new double[3];

                gyro.data[0] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 2], Data[dataindex + 3], ToDegree);
                gyro.data[1] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 6], Data[dataindex + 7], ToDegree);
                gyro.data[2] = BravodexBluetooth.MakeDoubleFromInt16(Data[dataindex + 10], Data[dataindex + 11], ToDegree);

                queue.Enqueue(acc);
                queue.Enqueue(gyro);

                // For example, sample 3 starts at byte 4 + 3 * 12 = 40.
                dataindex += 12;
            }
        }
    }
}
