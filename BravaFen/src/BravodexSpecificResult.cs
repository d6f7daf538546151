/*
 * Base for the measurement results: it holds the warnings raised while a result is computed and
 * lets a caller append an Average warning.
 */
using System.Collections.Generic;
using System.Linq;

using MPFitLib;

namespace BravaFen
{
    public class BravodexSpecificResult
    {
        public List<BravodexWarning> Warnings;

        internal BravodexSpecificResult()
        {
            this.Warnings = new List<BravodexWarning>();
        }

        /// <summary>
        /// Passing false does nothing; the Average warning carries only its type and the
        /// FromSpecificResult flag.
        /// </summary>
        public void AddAverageWarning(bool addWarning = true)
        {
            if (addWarning)
            {
                Warnings.Add(new BravodexWarning()                                       // Add Average warning
                {
                    WarningType = BravodexWarning.BravodexWarningType.Average,
                    FromSpecificResult = true
                });
            }
        }
    }
}
