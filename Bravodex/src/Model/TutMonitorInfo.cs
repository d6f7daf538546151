using System;

namespace Bravodex.Model
{
    /// <summary>
    /// Class to record the tutorial taking time by the user. Used for monitoring of the efficiency of the 
    /// tutorials when taken without help etc.
    /// </summary>
    public class TutMonitorInfo
    {
        #region Public Variables

        /// <summary>
        /// Number of backtaps done by the user as the tutorial progresses to show where help was needed
        /// </summary>
        public int BackTapCount { get; private set; }
        
        /// <summary>
        /// Are the tutorials running
        /// </summary>
        public bool Running { get; private set; }
        
        /// <summary>
        /// Is there a report ot be generated
        /// </summary>
        public bool FlagReport { get; private set; }

        #endregion

        #region Private Variables

        /// <summary>
        /// Start of the tutorial - stamped with present date/time
        /// </summary>
        private DateTime TimeStart;
        
        /// <summary>
        /// END of the tutorial - stamped with present date/time
        /// </summary>
        private DateTime TimeEnd;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructors the TutMonitor Object
        /// </summary>
        public TutMonitorInfo()
        {
            Running = false;
            FlagReport = false;
            // Start and end are equal, so the elapsed time reads 0 until a tutorial is started and
            // ended.
            TimeStart = DateTime.Now;
            TimeEnd = TimeStart;
            BackTapCount = 0;

        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Start the tutorial recording, reset times and backtaps
        /// </summary>
        public void StartTutorial()
        {
            TimeStart = DateTime.Now;
            TimeEnd = TimeStart;
            BackTapCount = 0;
            Running = true;
            FlagReport = false;
        }

        /// <summary>
        /// End the tutorial, so stop taking readings, set the times and flags for reporting are done
        /// </summary>
        public void EndTutorial()
        {
            // Ignored unless running, so a second call keeps the first end time and report flag.
            if (Running)
            {
                TimeEnd = DateTime.Now;
                Running = false;
                FlagReport = true;
            }
        }

        /// <summary>
        /// Clear the object and all times
        /// </summary>
        public void Clear()
        {
            TimeStart = DateTime.Now;
            TimeEnd = TimeStart;
            BackTapCount = 0;
            Running = false;
            FlagReport = false;
        }

        /// <summary>
        /// Record a backtap
        /// </summary>
        public void ReportBackTap()
        {
            // Counted whether or not a tutorial is running; only StartTutorial and Clear reset it.
            BackTapCount++;
        }

        /// <summary>
        /// Calculate the time that the tutorial ran for. Convert to seconds for use
        /// </summary>
        /// <returns>Time converted to seconds - double because it can be fractions</returns>
        public double GetTutTimeInSeconds()
        {
            // While running, TimeEnd still equals TimeStart, so this returns 0 until EndTutorial.
            // Example: a start of 10:00:00.0 and an end of 10:01:30.5 give 90.5.
            double d = this.TimeEnd.Subtract(this.TimeStart).TotalSeconds;
            return d;
        }

        public override string ToString()
        {
            // "N1" gives one decimal with culture group separators, e.g. 1234.56 shows as 1,234.6
            // in an English culture.
            string s = "R=" + Running.ToString()
                    + " FR=" + FlagReport.ToString()
                    + "Time=" + GetTutTimeInSeconds().ToString("N1")
                    + " BackTapCount=" + this.BackTapCount.ToString();
            return s;
        }

        #endregion 
    }
}
