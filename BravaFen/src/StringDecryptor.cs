/*
 * Maps fixed integer ids to the engine's export keys, debug labels, tool descriptions, log
 * templates and exception messages, and returns them through one lookup. Nothing is decoded or
 * computed: each text sits in the table as written. Callers hand in an id and get its text back.
 * Templates with {n} placeholders expect their arguments in that order.
 */
using System.Collections.Generic;

namespace BravaFen
{
    /// <summary>
    /// The engine's string table: export keys, labels, tool descriptions and messages, looked up by id.
    /// </summary>
    internal static class StringDecryptor
    {
        /// <summary>
        /// Several texts appear under two ids, such as a writer id and a reader id for the same
        /// export key. Each id must stay unique: the collection initializer calls Add, so a
        /// repeated key throws while the static field is set up. That failure then surfaces as a
        /// TypeInitializationException on the first use of the class.
        /// </summary>
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            // export envelope (writer id, reader id)
            { 13411, "Time" }, { 13714, "Time" },
            { 13420, "Version" }, { 13727, "Version" },
            { 13428, "Salt" },
            { 13424, "KeyInfo" }, { 13719, "KeyInfo" },
            { 13439, "AES,{0},{1},{2}" }, // key length (= IV offset), export count, IV length
            { 13709, "Data" }, { 13704, "Data" },
            // export body
            { 13741, "UtcTime" },
            { 13749, "Mode" }, { 13573, "Mode" },
            { 13744, "TotalTime" }, { 13568, "TotalTime" },
            { 13754, "FlagGimbalFix" }, { 13578, "FlagGimbalFix" },
            { 13768, "ReferenceQuat" }, { 13592, "ReferenceQuat" },
            { 13777, "InternalPoints" }, { 13601, "InternalPoints" },
            { 13778, "Device" }, { 13602, "Device" },
            { 13787, "Tools" }, { 13735, "Tools" },
            { 13793, "ProjectionMode" }, { 13630, "ProjectionMode" },
            { 13814, "FlagFlightPoints" }, { 13611, "FlagFlightPoints" },
            // legacy (version 2) body
            { 13647, "TotalTime" }, { 13650, "FlagGimbalFix" }, { 13664, "ReferenceQuat" }, { 13673, "Device" },
            { 13686, "FlightPoints" }, { 12933, "NumPoints" }, { 12940, "Gravity" }, { 12948, "GyroBias" },
            { 12956, "Velocities" }, { 12967, "Positions" }, { 12974, "Quats" }, { 12980, "Segments" },
            { 12995, "Type" }, { 12999, "XYZ" }, { 13010, "Quat" }, { 13017, "Index" },
            // stationary labels (debug CSV)
            { 13026, "NA," }, { 13038, "Moving," }, { 13035, "NearStationary," }, { 13044, "Stationary," },
            // tool descriptions, read back by BravodexTool.ParseTool
            { 14439, "SquareUpTool:{0}" },
            { 14445, "SJSTool:" }, { 14447, "{0},{1},{2}" },
            // flight point options (debug)
            { 15682, "Distance" }, { 15691, "Time" }, { 15709, "Unknown" }, { 15717, " step " }, { 15719, "0.###" },
            { 15684, "Disabled" },
            { 15915, "," },
            // exception messages
            { 15925, "Failed to append an accelerometer sample" },
            { 15941, "No samples between index " }, { 15956, " and " },
            { 15734, "Failed to read the gyroscope stationary state" },
            { 15736, "Failed to read the gyroscope orientation" },
            // wall extrapolation log
            { 14770, "points: {0}" }, { 14790, "ignorePoints: {0}" }, { 14800, "points2D: {0}" }, { 14822, "ignorePoints2D: {0}" },
            { 14630, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}" },
            { 14054, ",first line" }, { 14059, ",new line" }, { 14076, ",same line" },
            { 14334, "{0},{1},{2},{3},{4},{5},{6},{7}" },
            { 14144, "Correct wall chain" },
            { 13449, "first line centroid: {0}, {1}, {2}" }, { 13492, "last line centroid: {0}, {1}, {2}" },
            { 13523, "closure axis: {0}, {1}, {2}" }, { 13564, "corrected closure axis: {0}, {1}, {2}" },
            { 13351, "total turn: {0} deg" },
            { 13375, "start: {0}, {1} end: {2}, {3}" }
        };

        /// <summary>
        /// Looks the id up with the dictionary indexer, so an id not in the table throws
        /// KeyNotFoundException rather than returning null or an empty string. An id added in a
        /// caller therefore also needs its entry in the table above.
        /// </summary>
        internal static string GetString(int id)
        {
            return strings[id];
        }
    }
}
