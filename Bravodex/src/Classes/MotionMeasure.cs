using System;

namespace Bravodex.Classes
{
    /// <summary>
    /// Payload pairing a MotionMeasure.Status with the engine's status flag and result.
    /// </summary>
    public class MotionMeasureEventArgs: EventArgs
    {
        public MotionMeasure.Status Status;
        public BravaFen.StatusFlag EngineStatus;
        public BravaFen.BravodexResult EngineResult;
    }
    public class MotionMeasure
    {
        public MotionMeasure()
        {
        }

        /// <summary>
        /// The numbers are explicit, so reordering the members does not change their values.
        /// </summary>
        public enum Status
        {
            Error = 0,  // something naughty happened
            EngineUpdate = 1,  // a message ot the calling cservice to modify the UI for a change in the Engine
            StationaryChange = 2,  // ask the user to hold still
            HoldStill = 3, // there is redundant sensor information and the user can be in provide of their choice
            WrongSide = 4,  // bearing recipricol test failed.  offer swap sides of first two points and re-calculate option.
            Calculating = 5,
            Complete = 6,
            Searching = 7,
            Connecting = 8,
            FirstData = 9,
        }

    }
}
