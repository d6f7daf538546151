using System.Globalization;
using System.Text;

namespace BravaFen.Utils
{
    /// <summary>
    /// Writes vectors into the debug CSV: each element, invariant culture, followed by ",".
    /// </summary>
    internal static class VectorFormatter
    {
        internal static string FormatVector(double[] vector, string format)
        {
            StringBuilder sb = new StringBuilder();
            AppendVector(ref sb, vector, format);
            return sb.ToString();
        }

        /// <summary>
        /// Every element, the last one included, is followed by a comma, so further appends extend
        /// the same CSV row. {1, 2.5} with "0.#" gives "1,2.5,".
        /// </summary>
        internal static void AppendVector(ref StringBuilder sb, double[] vector, string format)
        {
            foreach (double value in vector)
            {
                sb.Append(value.ToString(format, CultureInfo.InvariantCulture)).Append(',');
            }
        }
    }
}
