/*
 * Sends usage events to App Center Analytics and keeps a local record of exceptions. Each tracking
 * method builds a dictionary of string properties and passes it to Analytics.TrackEvent. Most
 * properties come from shared GlobalItems state: settings S, device info DI, the device list, the
 * current location and the country code. Numbers are converted with invariant culture so they read
 * the same on every phone. Identify is the method that stores the country code, which the
 * Calibrated, TutAnalytics and UserFeeling events later read. Failures in the Events methods go to
 * HandleException, which formats the exception, adds it to a capped global list, saves that list
 * and increments the exception counter; the two Track Coverage methods discard send failures
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Locations;
using Microsoft.AppCenter.Analytics;
using Bravodex.Model;
using BravaFen;
using Am = BravaFen.BravodexModes;


namespace Bravodex.Classes
{
    public static class BravodexAnalytics
    {
        #region Helpers

        /// <summary>
        /// Static, so every caller shares one context and each call to InitialiseAnalytics replaces
        /// the previous one.
        /// </summary>
        static Context _context;

        public static void InitialiseAnalytics(Context context)
        {
            _context = context;
        }

        #endregion


        #region Events

        /// <summary>
        /// Sends the Identify event and, as a side effect, sets GlobalItems.CountryCode, which the
        /// Calibrated, TutAnalytics and UserFeeling events later send as their Country property.
        /// </summary>
        public static void Identify(string countryCode)
        {
            // Coordinates default to 0.0 and stay that way when no location is known, so the event
            // then reports "0.00000" rather than leaving the properties out.
            double dLat = 0.0;
            double dLong = 0.0;
            double dAlt = 0.0;

            try
            {
                // A null or empty code falls back to the country of the phone's default locale,
                // for example "GB" for en_GB; that value can itself be empty when the locale has
                // no country.
                if (string.IsNullOrEmpty(countryCode))
                    countryCode = Java.Util.Locale.Default.Country;

                // Stored before the "??" substitution below, so the global value can stay empty
                // while the event itself reports "??".
                GlobalItems.CountryCode = countryCode;

                if (GlobalItems.CurrentLocation != null)
                {
                    dLat = GlobalItems.CurrentLocation.Latitude;
                    dLong = GlobalItems.CurrentLocation.Longitude;
                    dAlt = GlobalItems.CurrentLocation.Altitude;
                }
            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "Identify", e);
            }


            // Latitude and longitude use F5 and altitude F1, all with invariant culture, so
            // 51.5074 is sent as "51.50740" and an altitude of 35.27 as "35.3".
            try
            {
                // This runs after the first try block, so even if reading the locale or the
                // location threw, the event still goes out with "??" and zeroed coordinates.
                if (string.IsNullOrEmpty(countryCode))
                    countryCode = "??";

				//Log an event
				Analytics.TrackEvent(  "Identify", new Dictionary<string, string> {
				// Event properties are optional.
                    {"Country",  countryCode },
                    { "Locale", Java.Util.Locale.Default.ToString()},
                    { "PhoneLanguage", Java.Util.Locale.Default.Language},
                    { "PhoneModel",GlobalItems.DI.Name},
                    { "UserID", GlobalItems.S.UserID_DB.ToString()} ,
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)} ,
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}  ,
                    { "Latitude", dLat.ToString("F5",CultureInfo.InvariantCulture)}  ,
                    { "Longitude", dLong.ToString("F5",CultureInfo.InvariantCulture)}  ,
                    { "Altitude", dAlt.ToString("F1",CultureInfo.InvariantCulture)}  ,
                    { "DaysSinceInstall", GlobalItems.S.DaysSinceSetup().ToString(CultureInfo.InvariantCulture)} ,
                    { "ExceptTot", GlobalItems.S.ExceptionCount.ToString(CultureInfo.InvariantCulture)} ,
                    { "ExceptFB", GlobalItems.S.ExceptionFacebookCount.ToString(CultureInfo.InvariantCulture)} ,
                    { "ExceptSeg", GlobalItems.S.ExceptionSegmentCount.ToString(CultureInfo.InvariantCulture)} ,
                    { "LaunchCount", GlobalItems.S.LaunchCount.ToString(CultureInfo.InvariantCulture)}
                });
            }
            catch (Exception e)
            {
                // Uses the same module and function names as the first block, so only the stack
                // trace in the saved report shows which of the two steps failed.
                HandleException("BravodexAnalytics", "Identify", e);
            }
        }
           
            
            
        /// <summary>
        /// Track Measurement details anonymously
        /// </summary>
        /// <param name="measurement"></param>
        public static void TrackMeasurement(Measurement measurement)
        {
            // measurement must be non-null; a null one throws inside this try and is only recorded
            // through HandleException. WarningFlag is the negation of IsGood(), so a good
            // measurement sends "False". Using is "BravodexONE" when FlagUseBLE is set and "Phone"
            // otherwise. AutoFinishDur is always the constant 2.0, which is sent as "2".
            try
            {
				//Log an event
				Analytics.TrackEvent("Measurement", new Dictionary<string, string> {
				// Event properties are optional.
                    {"Mode",  measurement.Mode.ToString()},
                    {"Using", GlobalItems.S.FlagUseBLE ? "BravodexONE" : "Phone"},
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)} ,
                    {"UnitLinear",  GlobalItems.S.UnitID_Linear.ToString(CultureInfo.InvariantCulture)},
                    {"UnitAngle",  GlobalItems.S.UnitID_Angle.ToString(CultureInfo.InvariantCulture)},
                    {"UnitArea",  GlobalItems.S.UnitID_Area.ToString(CultureInfo.InvariantCulture)},
                    {"UnitVolume",  GlobalItems.S.UnitID_Volume.ToString(CultureInfo.InvariantCulture)},
                    { "UnitGradient",  GlobalItems.S.UnitID_Gradient.ToString(CultureInfo.InvariantCulture)},
                    {"WarningFlag",  (!measurement.IsGood()).ToString(CultureInfo.InvariantCulture)},
                    { "TotalMeasurements",  GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)},
                    { "TotalDistance", GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture)},
                    { "AutoFinishEn",  GlobalItems.S.FlagAutoFinish.ToString(CultureInfo.InvariantCulture)},
                    { "ManualFinish",  measurement.FlagManualFinish.ToString(CultureInfo.InvariantCulture)},
                    { "AutoFinishDur",  (2.0).ToString(CultureInfo.InvariantCulture)},
                });
            }
            catch (Exception e)
            {
                // Reported under the function name "Measurement", which matches the event name
                // rather than the method name.
                HandleException("BravodexAnalytics", "Measurement", e);
            }
        }
        
        
        /// <summary>
        /// Keep track of how long it takes to get to a good average level
        /// </summary>
        public static void TrackGoodAvgLevelAchieved()
        {
            
        }

        /// <summary>
        /// Keep track of how long it takes to get to a bad average level
        /// </summary>
        public static void TrackBadAvgLevelAchieved()
        {

        }

        /// <summary>
        /// Track progress on calibration requests and successes
        /// </summary>
        /// <param name="sdAcc"></param>
        /// <param name="sdGyr"></param>
        public static void TrackCalibrated(double sdAcc, double sdGyr)
        {
            // Takes the same location snapshot as Identify, in its own try, so a failure while
            // reading the location does not stop the event from being sent.
            double dLat = 0.0;
            double dLong = 0.0;
            double dAlt = 0.0;

            try
            {
                if (GlobalItems.CurrentLocation != null)
                {
                    dLat = GlobalItems.CurrentLocation.Latitude;
                    dLong = GlobalItems.CurrentLocation.Longitude;
                    dAlt = GlobalItems.CurrentLocation.Altitude;
                }
            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "Calibrated", e);
            }

            // Country comes from GlobalItems.CountryCode as Identify last set it. sdAcc and sdGyr
            // are sent with F5 formatting, so 0.0123456 becomes "0.01235".
            try
            {
                //Log an event
                Analytics.TrackEvent("Calibrated", new Dictionary<string, string> {
                    // Event properties are optional.
                    { "Calibrated", GlobalItems.S.FlagCalibrated.ToString(CultureInfo.InvariantCulture) },
                    { "TotalMeasurements", GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)} ,
                    { "TotalDistance",  GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture) },
                    { "Country", GlobalItems.CountryCode },
                    { "Locale",  Java.Util.Locale.Default.ToString() },
                    { "PhoneLanguage", Java.Util.Locale.Default.Language},
                    { "PhoneModel",GlobalItems.DI.Name  },
                    { "UserID", GlobalItems.S.UserID_DB.ToString()},
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)},
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}  ,
                    { "Latitude", dLat.ToString("F5",CultureInfo.InvariantCulture)}  ,
                    { "Longitude", dLong.ToString("F5",CultureInfo.InvariantCulture)}  ,
                    { "Altitude", dAlt.ToString("F1",CultureInfo.InvariantCulture)}  ,
                    { "sdA",  sdAcc.ToString("F5") } ,
                    { "sdG",  sdGyr.ToString("F5") }
                });

            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "Calibrated", e);
            }
        }

        /// <summary>
        /// Mode is sent as the integer from SensorHandler.Mode2Int, whereas the Measurement event
        /// sends the enum's ToString, so the Mode values of the two events are in different forms.
        /// </summary>
        public static void SendTutMon( TutMonitorInfo tm, BravodexModes mode )
        {
            //now send what we have collected to analytics
            try
            {
                //Log an event
                Analytics.TrackEvent("TutAnalytics", new Dictionary<string, string> {
                    // Event properties are optional.
                    { "Mode", SensorHandler.Mode2Int(mode).ToString(CultureInfo.InvariantCulture)}  ,
                    { "TotalMeasurements",  GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)},
                    { "TotalDistance", GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture)},
                    { "Country",  GlobalItems.CountryCode},
                    { "Locale", Java.Util.Locale.Default.ToString() },
                    { "PhoneLanguage", Java.Util.Locale.Default.Language },
                    { "PhoneModel",  GlobalItems.DI.Name},
                    { "UserID", GlobalItems.S.UserID_DB.ToString()},
                    { "Using", GlobalItems.S.FlagUseBLE ? "BravodexONE" : "Phone"  },
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)},
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}
                });
            }
            catch (Exception e)
            {
                // Failures are reported under the event name "TutAnalytics".
                HandleException("BravodexAnalytics", "TutAnalytics", e);
            }
        }

        internal static void TrackSave(List<Measurement> lm, string name, double value, string unit, MeasurementToolStatus mts)
        {
        }

        internal static void TrackShare(string how, int numMeasurements)
        {
        }

        /// <summary>
        /// feeling is sent as given, for example 3 as "3", because no range check is made here. It
        /// goes out with the same device and usage properties as the other events, plus
        /// DaysSinceInstall.
        /// </summary>
        public static void TrackUserFeeling(int feeling)
        {
            //Log an event
            try
            {
                Analytics.TrackEvent("UserFeeling", new Dictionary<string, string> {
                // Event properties are optional.
                    { "Feeling", feeling.ToString(CultureInfo.InvariantCulture)},
                    { "TotalMeasurements", GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)},
                    { "TotalDistance", GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture)},
                    { "Country", GlobalItems.CountryCode},
                    { "Locale", Java.Util.Locale.Default.ToString() } ,
                    { "PhoneLanguage",  Java.Util.Locale.Default.Language},
                    { "PhoneModel",  GlobalItems.DI.Name},
                    { "UserID", GlobalItems.S.UserID_DB.ToString()},
                    { "Using", GlobalItems.S.FlagUseBLE ? "BravodexONE" : "Phone"  },
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)},
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}  ,
                    { "DaysSinceInstall", GlobalItems.S.DaysSinceSetup().ToString(CultureInfo.InvariantCulture)}
                });

            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "UserFeeling", e);
            }
        }

        public static void TrackSensorID( Sensor accel, Sensor gyro)
        {

            // SensorInfo is built only while it is empty, so the sensor description is captured
            // once and later calls do nothing, even if different sensors are passed.
            if (string.IsNullOrEmpty(GlobalItems.S.SensorInfo))
            {
                try
                {
                    // Each line holds the sensor name, MinDelay, MaximumRange and Resolution
                    // separated by ", ", and a CRLF ends the accelerometer line before the
                    // gyroscope line is appended.
                    GlobalItems.S.SensorInfo = "[ACC] " + accel.Name + ", " + accel.MinDelay.ToString(CultureInfo.InvariantCulture) + ", " + accel.MaximumRange.ToString(CultureInfo.InvariantCulture) + ", " + accel.Resolution.ToString(CultureInfo.InvariantCulture) + "\r\n";
                    // If gyro is null this line throws after the accelerometer line has already
                    // been stored; SensorInfo is then non-empty, so the check above will not
                    // rebuild it.
                    GlobalItems.S.SensorInfo += "[GYR] " + gyro.Name + ", " + gyro.MinDelay.ToString(CultureInfo.InvariantCulture) + ", " + gyro.MaximumRange.ToString(CultureInfo.InvariantCulture) + ", " + gyro.Resolution.ToString(CultureInfo.InvariantCulture);

                }
                catch (Exception e)
                {
                    // The extra list tags the saved report with the line "xtra> SensorInfo".
                    HandleException("BravodexAnalytics", "TrackSensorID", e, new List<string> { "SensorInfo" });
                }
            }

        }

        #region Export

        internal static void TrackExport( BravodexModes Mode, string ExportType, string Projection, int NumPoints, int UnitExport, MeasurementToolStatus mts)
        {
        }

        #endregion
        #endregion

        #region Track Coverage

        /// <summary>
        /// Unlike the Events methods, a failure to send here is swallowed by an empty catch and
        /// never reaches HandleException; only a failure while reading the location is recorded.
        /// </summary>
        public static void SendTrackSuspendResume(bool suspend, int numPoints)
        {
            double dLat = 0.0;
            double dLong = 0.0;
            double dAlt = 0.0;

            try
            {
                if (GlobalItems.CurrentLocation != null)
                {
                    dLat = GlobalItems.CurrentLocation.Latitude;
                    dLong = GlobalItems.CurrentLocation.Longitude;
                    dAlt = GlobalItems.CurrentLocation.Altitude;
                }
            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "Calibrated", e);
            }

            // All three coordinates use N5, which adds group separators under invariant culture:
            // an altitude of 1234.5 is sent as "1,234.50000", where Identify would send "1234.5".
            try
            {
                //Log an event
                Analytics.TrackEvent("SuspendResume", new Dictionary<string, string> {
                    // Event properties are optional.
                    { "TotalMeasurements", GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)} ,
                    { "TotalDistance", GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture)},
                    { "Locale", Java.Util.Locale.Default.ToString() } ,
                    { "PhoneLanguage",  Java.Util.Locale.Default.Language},
                    { "PhoneModel",  GlobalItems.DI.Name},
                    { "UserID", GlobalItems.S.UserID_DB.ToString()},
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)},
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}  ,
                    { "Latitude", dLat.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "Longitude", dLong.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "Altitude", dAlt.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "NumPoints",  numPoints.ToString(CultureInfo.InvariantCulture) },
                    { "Suspend", suspend.ToString(CultureInfo.InvariantCulture)}
                });

            }
            catch (Exception) { }

            return;
        }


        /// <summary>
        /// Sends the same properties as SendTrackSuspendResume except Suspend, with numPoints
        /// passed through unchanged and the same silent handling of send failures.
        /// </summary>
        public static void SendTrackDeletePoint( int numPoints)
        {
            double dLat = 0.0;
            double dLong = 0.0;
            double dAlt = 0.0;

            try
            {
                if (GlobalItems.CurrentLocation != null)
                {
                    dLat = GlobalItems.CurrentLocation.Latitude;
                    dLong = GlobalItems.CurrentLocation.Longitude;
                    dAlt = GlobalItems.CurrentLocation.Altitude;
                }
            }
            catch (Exception e)
            {
                HandleException("BravodexAnalytics", "Calibrated", e);
            }

            try
            {
                //Log an event
                Analytics.TrackEvent("DeletePoint", new Dictionary<string, string> {
                    // Event properties are optional.
                    { "TotalMeasurements", GlobalItems.S.NumSingleMeasurements.ToString(CultureInfo.InvariantCulture)} ,
                    { "TotalDistance", GlobalItems.S.DistanceMeasuredAvgGood.ToString(CultureInfo.InvariantCulture)},
                    { "Locale", Java.Util.Locale.Default.ToString() } ,
                    { "PhoneLanguage",  Java.Util.Locale.Default.Language},
                    { "PhoneModel",  GlobalItems.DI.Name},
                    { "UserID", GlobalItems.S.UserID_DB.ToString()},
                    { "BravodexDevices", GlobalItems.Bravodexs.Count.ToString(CultureInfo.InvariantCulture)},
                    { "AppVersion", Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName}  ,
                    { "Latitude", dLat.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "Longitude", dLong.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "Altitude", dAlt.ToString("N5",CultureInfo.InvariantCulture)}  ,
                    { "NumPoints",  numPoints.ToString(CultureInfo.InvariantCulture) }
                });

            }
            catch (Exception) { }

            return;
        }

        #endregion

        #region Exception Handling

        /// <summary>
        /// Handle exceptions, build reporting string and send to analytics
        /// </summary>
        /// <param name="module">calling class</param>
        /// <param name="function">calling function</param>
        /// <param name="e">Exception</param>
        /// <param name="extra">list of additional strings to add</param>
        public static void HandleException( string module, string function, Exception e, List<string> extra = null)
        {
            // ex walks down the InnerException chain below, while e stays the original exception
            // for the full ToString at the end.
            var ex = e;

            try
            {
                // Empty names are replaced so the report header always has both parts, for example
                // "Bravodex: Unknown():" when both are missing.
                if (string.IsNullOrEmpty(module))
                    module = "Bravodex";
                if (string.IsNullOrEmpty(function))
                    function = "Unknown";

                string s = module + ": " + function + "():\r\n";
                // The timestamp uses invariant culture, so reports from phones with different
                // locales share one date format.
                s += DateTime.Now.ToString(CultureInfo.InvariantCulture) + "\r\n"; ;

                if (extra != null)
                {
                    // Each extra string gets its own "xtra> " line, in list order.
                    foreach (string es in extra)
                        s += "xtra> " + es + "\r\n";
                }

                // Only the stack trace of the outermost exception is added. A null e throws here,
                // and the outer catch then drops the whole report, including the count increment.
                s += ex.StackTrace + "\r\n";
                // The do-while adds at least the outer message and then one line for each inner
                // exception, so an exception that wraps one inner exception contributes two
                // message lines.
                do
                {
                    s += ex.Message + "\r\n";
                    ex = ex.InnerException;

                } while (ex != null);


                // e.ToString() repeats the type, messages and stack traces, so each report holds
                // this information twice in different forms.
                s += e.ToString() + "\r\n";

                //save this exception bundle as a crash for later:
                GlobalItems.listExceptions.Add(s);
                // Trimming from index 0 keeps the eight newest reports: adding a ninth removes the
                // oldest. A loop is used rather than a single RemoveAt, so it also shortens a list
                // that was already longer than eight.
                while (GlobalItems.listExceptions.Count > 8)
                    GlobalItems.listExceptions.RemoveAt(0);

                //Save exception list globally
                GlobalItems.SaveExceptionsList();

                // Incremented only after the list has been saved; if adding or saving throws, the
                // outer catch skips the increment. Identify sends this counter as ExceptTot.
                GlobalItems.S.ExceptionCount++;

            }
            catch (Exception) { }

            return;
        }

        #endregion

    }
}
