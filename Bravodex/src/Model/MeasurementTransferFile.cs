using System;
using System.Collections.Generic;

namespace Bravodex.Model
{
    /// <summary>
    /// One saved measurement as handed to the Bravodex 2020 app (JSON in Transfer.bravodexfile)
    /// </summary>
    public class MeasurementTransferFile
    {
        public string Name { get; set; }
        public string Mode { get; set; }
        public DateTime Date { get; set; }
        public string Result { get; set; }
        /// <summary>
        /// Has no initialiser, so it stays null unless it is set or present in the JSON.
        /// </summary>
        public List<string> Measurements { get; set; }
    }
}
