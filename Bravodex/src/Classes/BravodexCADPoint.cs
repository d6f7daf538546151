/*
 * Holds three double arrays per point: xyz and ypr start at zero, and quat starts as {1, 0, 0, 0}.
 */
namespace Bravodex.Classes
{
    internal class BravodexCADPoint
    {
        public BravodexCADPoint()
        {
        }

        internal double[] xyz = new double[3] { 0, 0, 0 };
        internal double[] quat = new double[4] { 1, 0, 0, 0 };
        internal double[] ypr = new double[3] { 0, 0, 0 };
    }
}
