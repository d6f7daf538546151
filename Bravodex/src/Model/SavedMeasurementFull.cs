using System;
using SQLite;

namespace Bravodex.Model
{
    /// <summary>
    /// Used in Version 5.3 and onwards to store the saved measurements in a SQLite database on the
    /// device. This replaces JSON files stored in version, which makes management of measurements
    /// a bit more efficient. Always saved as SI Values.
    /// 
    /// This is the class handling for SQLite
    /// </summary>
    [Serializable]
    public class SavedMeasurementFull
    {
        #region Public Variables

        /// <summary>
        /// Unique Primary Key for SQLite Database
        /// </summary>        
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The date/time of the measurement taken by the user
        /// </summary>
        public DateTime DateTime { get; set; }


        /// <summary>
        /// The mode used to take the measurement - no longer used, but here for legacy reasons with export
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// The name of the saved measurement used for display
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// If there where any warnings stored with the measurement
        /// </summary>
        public bool Warnings { get; set; }

        /// <summary>
        /// The measurement value stored as a string
        /// </summary>
        public string ValueString { get; set; }

        /// <summary>
        /// User provided description/comments of the saved measurement
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Flag to indicate if deleted - though not actually.. strange legacy
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Not used - but for future deleting
        /// </summary>
        public DateTime DeletedDate { get; set; }

        #endregion
    }
}
