/*
 * Decodes a 124-byte packet of five float samples into accelerometer and gyroscope readings. The
 * constructor copies the bytes and reads the timestamp; EnqueueSensorData then walks the payload
 * and pushes one accelerometer and one gyroscope object per sample onto the queue.
 */
using System;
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
    class BravodexFloatDataPacket : BravodexDataPacket
    {
        /// <summary>
        /// Null input, or input of any other length, leaves Data as 124 zero bytes and Timestamp at
        /// 0.0.
        /// </summary>
        public BravodexFloatDataPacket(byte[] rawData)
        {
            Data = new byte[124];
            if (rawData != null && rawData.Length == 124)
            {
                for (int i = 0; i < 124; i++)
                {
                    Data[i] = rawData[i];
                }

                // Builds the little-endian 32-bit millisecond count from bytes 0-3, e.g. bytes
                // 232, 3, 0, 0 give 3*256+232 = 1000 ms, which becomes 1.0 s.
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
            const int DATASTART = 4;

            int dataindex = DATASTART;
            // Each sample is 24 bytes: gyroscope x, y, z floats, then accelerometer x, y, z
            // floats; 4 + 5 * 24 = 124.
            for (int i = 0; i < 5; i++)
            {
                var acc = new SensorDataObject();
                var gyro = new SensorDataObject();
                acc.timestamp = Timestamp + i * period;
                acc.type = SensorType.Accelerometer;
                acc.data = new double[3];
                gyro.timestamp = acc.timestamp;
                gyro.type = SensorType.Gyroscope;
                gyro.data = new double[3];

                try
                {
                    for (int axis = 0; axis < 3; axis++)
                    {
                        acc.data[axis] = BitConverter.ToSingle(Data, dataindex + 3 * sizeof(float) + axis * sizeof(float));
                        gyro.data[axis] = BitConverter.ToSingle(Data, dataindex + axis * sizeof(float));
                    }
                }
                catch (Exception)
                {
                    // If a read throws, the sample is still enqueued, with NaN on every axis of
                    // both vectors.
                    for (int axis = 0; axis < 3; axis++)
                    {
                        acc.data[axis] = double.NaN;
                        gyro.data[axis] = double.NaN;
                    }
                }

                queue.Enqueue(acc);
                queue.Enqueue(gyro);

                dataindex += 6 * sizeof(float);
            }
        }
    }
}
