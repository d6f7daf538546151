using System;

namespace BravaFen
{
    /// <summary>
    /// A tip, warning or error about one step of a measurement (saved with the points of an export).
    /// </summary>
    public class BravodexWarning
    {
        public enum WarningLevel
        {
            /// <summary>
            /// None sorts above Error by value. The aliases share values with the four levels, so
            /// ToString on such a value may return either name.
            /// </summary>
            Tip = 0,
            Warning = 1,
            Error = 2,
            None = 3,
            TIP = Tip,
            Info = Tip,
            NOTICE = Warning,
            ERROR = Error,
            Severe = Error,
            Problem = Error
        }

        public enum BravodexWarningType
        {
            /// <summary>
            /// Member order fixes the numbers saved in files. Append new types at the end and keep
            /// the order, or saved warnings change meaning.
            /// </summary>
            CrashImpact, Time, ExcessPitchRoll, LowSpeed, DitheringHorizontal, DitheringOther, ExcessBodyYaw, RotationTooFast,
            SmallErrorTip, LargeError, SquareUpTip, StartFinishSamePointAutoJoin, Average, ShapeCrossover, UnexpectedMovement,
            UnexpectedRotation, Summary,
            CALIBRATION, GENERIC_INCONSISTENT_MEASUREMENT, GENERIC_POOR_RESULT, GroundAccuracy, TIP_REPEATED_FLAGGED_ERRORS,
            TIP_USER_GUIDE, TIP_VSLE, excessDOP, tooFewPoints
        }

        public BravodexWarningType WarningType;
        public WarningLevel Level;
        /// <summary>0 tip, 4 warning, 8 and above error</summary>
        public int LevelDetail;
        public double Timestamp;
        public int PointID;
        public int Step;
        public bool FromSpecificResult;
        public int Occurrences;
        public int SummaryNumTips;
        public int SummaryNumWarnings;
        public int SummaryNumErrors;

        /// <summary>
        /// Places the warning inside the movement it belongs to (from the end of one pause to the start of the next).
        /// </summary>
        public void UpdatePeriod(double from, double to)
        {
            // Clamps into [from, to]: with from 10 and to 20, 25 becomes 20 and 5 becomes 10. If
            // from exceeds to, the result is to.
            Timestamp = Math.Min(Math.Max(Timestamp, from), to);
        }

        /// <summary>
        /// Files from builds before 57 may carry type numbers this build does not know: show them as a generic poor result.
        /// </summary>
        public void NormalizeWarningType()
        {
            // IsDefined checks the exact number, so any value outside the list is replaced.
            if (!Enum.IsDefined(typeof(BravodexWarningType), WarningType))
            {
                WarningType = BravodexWarningType.GENERIC_POOR_RESULT;
            }
        }
    }
}
