/*
 * Pairs a sample array with a readiness flag, adding no logic of its own.
 */
namespace BravaFen
{
    class SignalBuffer
    {
        /// <summary>
        /// Starts null until a caller assigns an array.
        /// </summary>
        public double[] Samples;

        public bool IsReady;
    }
}
