using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Android.Text;
using BravaFen;
using Bravodex.Classes;

namespace Bravodex.Model
{
    /// <summary>
    /// In older version prior to version 5.3 the JSON File is used to store all the saved measurements. 
    /// This classes is for handling the data that was serialisaed in the JSON. Only for reading
    /// </summary>
    public class SavedMeasurement
    {
        #region Public Variables

        /// <summary>
        /// The filename for the file where the measurements stored in JSON are saved
        /// </summary>
        public static string DataFileName { get; } = "SavedMeasurements.dat";

        /// <summary>
        /// The raw Value of the measurement - IN SI Format, ie Meters. The Unit specifier is used to change this
        /// for reporting
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Unit associated with the saved measurement, used to find the Unit ID for older files
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// The Unit Id of the measurement - ie a foreign key to the Bravodex Units
        /// </summary>
        public int UnitID { get; set; } = -1;

        /// <summary>
        /// The title of the saved measurement
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The date/time when taken.
        /// </summary>
        public DateTime MeasureDateTime { get; set; }

        /// <summary>
        /// Not used..
        /// </summary>
        public bool FlagAngular { get; set; }

        /// <summary>
        /// The mode used for taking the measurement
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// The mode used for taking the measurement
        /// </summary>
        public BravodexModes BravodexMode { get; set; }

        #endregion

        #region Publicly callable Methods

        /// <summary>
        /// override to Human readable.
        /// </summary>
        /// <returns>Human readable format</returns>
        public override string ToString()
        {
            // Fields are separated by tab, dash, tab, e.g. "Title\t-\t<value>\t-\t<date>".
            string tempStr = this.Title + "\t-\t";

            // An empty value here means the unit lookup or conversion failed and was logged.
            tempStr += RenderMeasurementValue();

            if (GlobalItems.S.FlagSMPrintDateTimeInEmail)
            {
                tempStr += "\t-\t";
                // DateTime.ToString() uses the current culture's default date and time pattern.
                tempStr += this.MeasureDateTime.ToString();
            }
            return tempStr;
        }

        /// <summary>
        /// Public facing method to formatted as a string, suses the SI Value and appropriate unit
        /// </summary>
        /// <returns>formatted string</returns>
        public string RenderMeasurementValue()
        {
            string s = "";

            // Failures are caught so one bad record yields an empty string instead of breaking a
            // whole list or email. The mode, unit ID and value (three decimals) are logged.
            try
            {
                // Angle and Incline share angle units. Stack, Error and every other mode not
                // listed fall through to linear units.
                switch (this.BravodexMode)
                {
                    case BravodexModes.Angle:
                    case BravodexModes.Incline:
                        ZalleVik.UnitAngle ua = ZalleVik.Units.FindAngleWithID(UnitID);
                        s = ua.ConvertPlainText(this.Value, true);
                        break;
                    case BravodexModes.Area:
                        ZalleVik.UnitArea uaa = ZalleVik.Units.FindAreaWithID(UnitID);
                        s = uaa.ConvertPlainText(this.Value, true);
                        break;
                    case BravodexModes.Volume:
                        ZalleVik.UnitVolume uav = ZalleVik.Units.FindVolumeWithID(UnitID);
                        s = uav.ConvertPlainText(this.Value, true);
                        break;
                    case BravodexModes.Gradient:
                        ZalleVik.UnitGradient ugr = ZalleVik.Units.FindGradientWithID(UnitID);
                        s = ugr.ConvertPlainText(this.Value, true);
                        break;
                    default:
                        ZalleVik.UnitLinear ul = ZalleVik.Units.FindLinearWithID(UnitID);
                        s = ul.ConvertPlainText(this.Value, true);
                        break;
                }

            }
            catch (Exception e)
            {
                List<string> debugInfo = new List<string>();
                debugInfo.Add("BravodexMode: " + this.BravodexMode.ToString());
                debugInfo.Add("UnitID: " + this.UnitID.ToString());
                debugInfo.Add("Value: " + this.Value.ToString("F3"));
                Classes.BravodexAnalytics.HandleException("LegacySavedMeas", "RenderMeasurementValue", e, debugInfo);
            }

            return s;
        }

        /// <summary>
        /// Public facing method to format the Value property as an Android formatted string with super and subscript etc
        /// </summary>
        /// <returns>Formattted string using the relevant unit</returns>
        public ISpanned RenderMeasurementValueFormatted()
        {
            ISpanned renderedValue;

            // Same mode-to-unit mapping as RenderMeasurementValue but with no catch, so a failed
            // lookup or conversion reaches the caller.
            switch (this.BravodexMode)
            {
                case BravodexModes.Angle:
                case BravodexModes.Incline:
                    ZalleVik.UnitAngle ua = ZalleVik.Units.FindAngleWithID(UnitID);
                    renderedValue = Classes.UtilityClass.MakeISpanned(ua.Convert(Value, true));
                    break;
                case BravodexModes.Area:
                    ZalleVik.UnitArea uaa = ZalleVik.Units.FindAreaWithID(UnitID);
                    renderedValue = Classes.UtilityClass.MakeISpanned(uaa.Convert(Value, true));
                    break;
                case BravodexModes.Volume:
                    ZalleVik.UnitVolume uav = ZalleVik.Units.FindVolumeWithID(UnitID);
                    renderedValue = Classes.UtilityClass.MakeISpanned(uav.Convert(Value, true));
                    break;
                case BravodexModes.Gradient:
                    ZalleVik.UnitGradient ugr = ZalleVik.Units.FindGradientWithID(UnitID);
                    renderedValue = Classes.UtilityClass.MakeISpanned(ugr.Convert(Value, true));
                    break;
                default:
                    ZalleVik.UnitLinear ul = ZalleVik.Units.FindLinearWithID(UnitID);
                    renderedValue = Classes.UtilityClass.MakeISpanned(ul.Convert(Value, true));
                    break;
            }

            return renderedValue;
        }

        /// <summary>
        /// Public facing method to format the saved measurement item as an HTML row of 
        /// table for use in emailing
        /// </summary>
        /// <returns>String of HTML</returns>
        public string ExportHtmlTable()
        {
            string s = "";

            // A row has four cells when the date flag is set and two otherwise, so every row of
            // one table should be built under the same setting.
            if (GlobalItems.S.FlagSMPrintDateTimeInEmail)
            {
                s = "<TR>" +
                    "<TH>" + this.Title + "" +
                    "<TD>" + this.RenderMeasurementValue() + "" +
                    "<TD>" + this.MeasureDateTime.ToShortDateString() + "" +
                    "<TD>" + this.MeasureDateTime.ToShortTimeString() + "";
            }
            else
            {
                s = "<TR>" +
                    "<TH>" + this.Title + "" +
                    "<TD>" + this.RenderMeasurementValue() + "";
            }

            return s;
        }

        #endregion

        #region Static Methods 

        /// <summary>
        /// Check to see if we have any legacy measurements in a JSON file
        /// </summary>
        /// <returns>Yes if there are, No if there are not</returns>
        public static bool HasLegacySavedMeasurements()
        {
            bool flagResult = false;

            // The same path is built in Import, Export and ResetAll; all four must stay in step.
            string fileName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), SavedMeasurement.DataFileName);
            try
            {
                // Any read failure, including a missing file, counts as no legacy data.
                // Whitespace-only content still counts as data.
                string str = File.ReadAllText(fileName);

                if (!String.IsNullOrEmpty(str))
                {
                    flagResult = true;
                }

            }
            catch (Exception)
            {
            }

            return flagResult;

        }

        /// <summary>
        /// Load the legacy measurements from the old JSON file. Always return a list, if we cannot
        /// do that, just create an empty one for use later on by the import routine
        /// </summary>
        /// <returns>Do the import and populate the UnitIds if necessary</returns>
        public static List<SavedMeasurement> Import()
        {
            string fileName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), SavedMeasurement.DataFileName);
            try
            {
                string str = File.ReadAllText(fileName);

                if (!String.IsNullOrEmpty(str))
                {
                    var ls = JsonConvert.DeserializeObject<List<SavedMeasurement>>(str);

                    if (ls != null)
                    {
                        //The unit was "Metre" in the enum, saved measurements, we need to match that
                        // to new name - and the new Unit ID
                        foreach (SavedMeasurement sm in ls)
                        {
                            try
                            {
                                // -1 is the property default, so records stored without a UnitID
                                // land here. Their ID is matched from the Unit string and their
                                // mode is forced to Stack, which renders with linear units.
                                if (sm.UnitID == -1)
                                {
                                    sm.BravodexMode = BravodexModes.Stack;
                                    sm.UnitID = ZalleVik.Units.MatchStringToId(sm.Unit);
                                }

                                //Quick fix for 'metre' deprecation in Unit list. Move the user over
                                // to SI Metre

                                if (sm.UnitID == 1000)
                                {
                                    sm.UnitID = 1002;
                                }

                                // Records forced to Stack above never reach this. Only records
                                // that already had a UnitID and an Error mode get their mode from
                                // the integer Mode code.
                                if (sm.BravodexMode == BravodexModes.Error)
                                {
                                    sm.BravodexMode = BravodexEngineOptions.BravodexModeFromCode(sm.Mode);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure is logged per record and the loop continues. The
                                // record stays in the list with whatever fields were already
                                // changed.
                                Classes.BravodexAnalytics.HandleException("SavedMeasurement", "Import", e); 
                            }

                        }
                    }

                    return ls;
                }

            }
            catch (System.IO.FileNotFoundException)
            {
                //Nothing needs to be do do, we will create a new List as the list will be null, and return anyway
            }
            catch (Exception e)
            {
                Classes.BravodexAnalytics.HandleException("SavedMeasurement", "Import", e);
            }


            // Reached for a missing file, an empty file, or any read or parse failure, so callers
            // get an empty list in those cases.
            return new List<SavedMeasurement>();



        }

        /// <summary>
        /// Export the full saved measurement list to JSON if for some strange reason someone still
        /// needed to do this. Which they don;t. but here it is, if they do for some strange reason.
        /// </summary>
        /// <param name="data">list of saved measurements</param>
        public static void Export(List<SavedMeasurement> data)
        {
            // Serialisation sits outside the try, so its exceptions reach the caller; only write
            // failures are logged. WriteAllText replaces any existing file.
            var str = JsonConvert.SerializeObject(data);

            string fileName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), SavedMeasurement.DataFileName);
            try
            {
                File.WriteAllText(fileName, str);
            }
            catch (Exception e)
            {
                Classes.BravodexAnalytics.HandleException("SavedMeasurement", "Export", e);
            }
        }

        /// <summary>
        /// Remove all locally stored data that relates to the JSON file of measurements
        /// </summary>
        /// <returns>Success or failure</returns>
        public static bool ResetAll()
        {
            bool flagResult = true;

            string fileName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), SavedMeasurement.DataFileName);
            try
            {
                // File.Delete does not throw when the file is absent, so a missing file still
                // returns true.
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                Classes.BravodexAnalytics.HandleException("SavedMeasurement", "Export", e);
                flagResult = false;
            }

            return flagResult;
        }
        #endregion
    }
}
