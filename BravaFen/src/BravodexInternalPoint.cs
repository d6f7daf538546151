/*
 * Holds one point's ID, timing, pause, flight and ignore flags, warnings, coordinate and
 * quaternion arrays and a tag, and rewrites a JSON string's property names into short keys before
 * it is deserialized.
 */
using System;
using System.Collections.Generic;

namespace BravaFen
{
    class BravodexInternalPoint
    {
        public int ID;
        public double Timestamp;
        public double MovementTime;

        public bool IsPausePoint;
        public bool IsFlightPoint;
        public bool IsIgnored;
        /// <summary>
        /// Starts as an empty list, so warnings can be added without creating one first.
        /// </summary>
        public List<BravodexWarning> Warnings = new List<BravodexWarning>();

        public double[] XYZ_RawPreHS;
        public double[] XYZ_RawPostHS;
        public double[] XYZ_BF;
        public double[] XYZ_LF;

        public double[] Quat_PreHS;
        public double[] Quat;

        public int Tag;

        /// <summary>
        /// Order matters: "Quat_PreHS" is replaced before "Quat", or it would turn into
        /// "XYZ_PreHS". The "XYZ_" names are replaced before "Quat" produces "XYZ", so the new key
        /// is not rewritten again.
        /// </summary>
        public static string PrepDeserialization(string json)
        {
            //Reorder, so it is deserialized correctly.
            return json
                .Replace("Timestamp", "X")
                .Replace("MovementTime", "X1")
                .Replace("IsPausePoint", "X2")
                .Replace("IsFlightPoint", "X3")
                .Replace("IsIgnored", "X4")
                .Replace("XYZ_RawPreHS", "XXX")
                .Replace("XYZ_RawPostHS", "XXY")
                .Replace("XYZ_BF", "XXZ")
                .Replace("XYZ_LF", "XXA")
                .Replace("Quat_PreHS", "XYY")
                .Replace("Quat", "XYZ")
                .Replace("Tag", "XAA")
                .Replace("ID", "XZZ")
                ;
        }
    }
}
