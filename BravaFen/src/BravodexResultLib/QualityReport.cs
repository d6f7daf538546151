namespace BravodexResultLib
{
    /// <summary>
    /// Levels of <see cref="BravaFen.BravodexWarning.LevelDetail"/>: 0 tip, 4 warning, 8 and above error.
    /// </summary>
    internal static class QualityReport
    {
        /// <summary>
        /// Warning level; values of 8 and above count as errors.
        /// </summary>
        internal const int Level4 = 4;
    }
}
