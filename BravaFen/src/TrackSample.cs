using System.Threading;

namespace BravaFen
{
    /// <summary>
    /// A block of samples: a pause (IsLocked) or a motion segment (IsValid). Its SequenceId becomes the point ID.
    /// </summary>
    internal class TrackSample
    {
        /// <summary>
        /// Shared by all instances and threads. Interlocked.Increment keeps ids unique when blocks
        /// are created concurrently. The first id handed out is 1.
        /// </summary>
        private static int sequenceCounter;

        internal int SequenceId;
        /// <summary>first sample index</summary>
        internal int Count;
        /// <summary>last sample index</summary>
        internal int Stage;
        /// <summary>start time</summary>
        internal double Minimum;
        /// <summary>end time</summary>
        internal double Maximum;
        /// <summary>mean acceleration (gravity)</summary>
        internal double[] Offsets;
        /// <summary>norm of <see cref="Offsets"/></summary>
        internal double Weight;
        /// <summary>mean angular rate (gyro bias)</summary>
        internal double[] Vector;
        internal bool IsValid;
        internal bool IsLocked;
        /// <summary>true when the block was discarded (ignored)</summary>
        internal bool IsEnabled;

        /// <summary>
        /// SequenceId is fixed at construction, so ids increase in creation order.
        /// </summary>
        internal TrackSample()
        {
            SequenceId = Interlocked.Increment(ref sequenceCounter);
        }
    }
}
