/*
 * Holds one sensor reading: its type, values and timestamp.
 */
using BravaFen;

namespace Bravodex.Classes {

    internal class SensorDataObject {
        internal SensorType type;
        internal double[] data;
        internal double timestamp;
    }
}
