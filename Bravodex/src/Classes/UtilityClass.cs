/*
 * Static helpers used by the screens. StartupPrep builds the global state once and relaunches the
 * calling screen. Other helpers compute screen sizes, write and share files, start tutorials and
 * "more options" screens, and read per-mode settings through three mode families. Warning texts
 * are built by turning warnings and counts into string resource names, which are looked up by
 * reflection and fall back to plain names when missing. The drawing screen uses the nearest-point
 * and nearest-line searches and the mapping helpers, and the square-up and flight-spacing tables
 * turn setting indices into values. Most helpers read GlobalItems.S, so StartupPrep must have run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;

using AndroidX.AppCompat.App;
using AndroidX.Core.Content;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using BravaFen;

using Bravodex.Activities;
using Bravodex.Model;

using SkiaSharp;

using ZalleVik;

using Path = System.IO.Path;

namespace Bravodex.Classes
{
    /// <summary>
    /// Helpers shared by every screen: start-up, sizes, files and sharing, per-mode options,
    /// warning texts and the geometry of the drawing screen.
    /// </summary>
    public static class UtilityClass
    {
        /// <summary>
        /// SaveData compares its file name with MeasureSettingsFileName to drive
        /// FlagDebugSettingsFileReady, so the settings file must be written under exactly this
        /// name.
        /// </summary>
        public const string MeasureCalFileName = "BravodexCalibration.txt";
        public const string MeasureSettingsFileName = "BravodexSettings.txt";
        public const string MeasureDataFileName = "BravodexMeasurement.txt";

        /// <summary>
        /// Steps of the tutorial overlay on the single measurement page (the guide steps below 1000 are the overlay guide)
        /// </summary>
        public enum TutorialSteps
        {
            /// <summary>
            /// Implicit numbering continues from 1000: FirstResult is 1001 and StartM2 is 1010. The
            /// values stay clear of the overlay guide's steps below 1000.
            /// </summary>
            ModeBackTap = 1000, FirstResult, Flasher, Clear, AvgWhite, Save, AvgClear, AvgYellow, AvgInfo, Save2, StartM2
        }

        // mode families that share their options in the settings
        private static readonly BravodexModes[] PolygonModes = { BravodexModes.AREA_POLYGONAL_2D, BravodexModes.AREA_POLYGONAL };
        private static readonly BravodexModes[] Points3DModes = { BravodexModes.DIM_MEASUREMENT };
        /// <summary>
        /// The families are tested with Contains in a fixed order by the mode helpers. A mode put
        /// into two families would get only the first family's options.
        /// </summary>
        private static readonly BravodexModes[] TrajectoryModes = { BravodexModes.TRACE, BravodexModes.TRAJECTORY };

        // square up range (degrees) for the strengths 0 = max, 1 = medium (mild), 2 = min
        private static readonly double[] SquareUpAngles = { 10.0, 5.0, 2.0 };

        // flight point spacing (m) for the options 0..3 (1 = every meter)
        private static readonly double[] FlightPointDistances = { 0.5, 1.0, 2.0, 5.0 };

        /// <summary>
        /// Only BuildSummaryString sets this, and nothing resets it. Once set, every later
        /// user-guide tip banner shows the last summary built.
        /// </summary>
        private static string _summaryString = null;

        #region Startup/UI

        /// <summary>
        /// Sets up the globals when they are missing (first start, or the process was restarted), then
        /// restarts the calling activity; a phone with neither motion sensors nor Bluetooth LE goes to NotCompatActivity.
        /// </summary>
        public static void StartupPrep(Activity activity)
        {
            // The full set-up runs only while S is null. A later call with the globals in place
            // skips it and only does the compatibility check and relaunch.
            if (GlobalItems.S == null)
            {
                Units.Setup();
                GlobalItems.DI = DeviceInfo.GetDeviceInfo();
                GlobalItems.ImportSettings();
                GlobalItems.Bravodexs.Import();
                GlobalItems.PrepExceptionsList();
                GlobalItems.PrepFonts(activity);
                // A failure of the logo animation is logged and start-up goes on; the other steps
                // are not guarded.
                try
                {
                    GlobalItems.PrepLogoAnimation(activity);
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("UtilityClass", "StartupPrep", ex);
                }
                GlobalItems.SFX = new BravodexSFX(activity);

                AppCenter.Start(AppCentreSupport.AppID, typeof(Analytics), typeof(Crashes));
                BravodexAnalytics.InitialiseAnalytics(activity);

                bool[] sensors = SensorHandler.CheckSensors(activity);
                // Measuring with the phone alone is allowed only if all four sensor checks pass;
                // one missing sensor is enough to clear AllowPhone.
                GlobalItems.AllowPhone = sensors[0] && sensors[1] && sensors[2] && sensors[3];
            }

            // This check runs on every call, even when the globals already existed.
            bool allowBravodex = activity.PackageManager.HasSystemFeature("android.hardware.bluetooth_le");
            // The incompatible screen is shown only when both ways of measuring are missing: no
            // full sensor set and no Bluetooth LE.
            if (!GlobalItems.AllowPhone && !allowBravodex)
            {
                activity.StartActivity(typeof(NotCompatActivity));
            }
            else
            {
                // The original intent is reused so its extras reach the new instance. Without one,
                // a new intent for the same activity type is built.
                activity.StartActivity(activity.Intent ?? new Intent(activity, activity.GetType()));
            }
            // The calling instance always finishes. Callers return right after this call and must
            // not touch views they never set up.
            activity.Finish();
        }

        public static void AddNavBar(Activity activity, string title, bool FlagShowNavHome)
        {
            // For an activity that is not an AppCompatActivity, or has no support action bar,
            // nothing is changed.
            AndroidX.AppCompat.App.ActionBar bar = (activity as AppCompatActivity)?.SupportActionBar;
            if (bar != null)
            {
                bar.Title = title;
                bar.SetDisplayHomeAsUpEnabled(FlagShowNavHome);
            }
        }

        public static void PrepStandardSizes(DisplayMetrics metrics)
        {
            // Pixels are turned into whole dp. Min and max make WidthDP the short side whatever
            // the orientation. For 1080x2340 at density 3: 360 x 780 dp, and ButtonSize 38 * 360 /
            // 360 = 38; a 411 dp wide phone gets about 43.
            int w = (int)(metrics.WidthPixels / metrics.Density);
            int h = (int)(metrics.HeightPixels / metrics.Density);
            GlobalItems.WidthDP = Math.Min(w, h);
            GlobalItems.HeightDP = Math.Max(w, h);
            GlobalItems.ButtonSize = 38 * GlobalItems.WidthDP / 360;
            GlobalItems.FlagPrepStandardSizes = false;
        }

        public static int ConvertDpToPixels(float dp, float density)
        {
            // Adding 0.5 before the cast rounds positive values to the nearest pixel: 3 dp at
            // density 2.5 is 7.5, giving 8. For negative values, the cast cuts toward zero
            // instead.
            return (int)(dp * density + 0.5f);
        }

        public static int ConvertPixelsToDp(float pixels, DisplayMetrics metrics)
        {
            return (int)(pixels / metrics.Density + 0.5f);
        }

        public static string GetArrowButtonText(string text, bool back)
        {
            // The marker character goes in front for a back button and after the text for a
            // forward one.
            return back ? "\u2039 " + text : text + " \u203A";
        }

        public static ISpanned MakeISpanned(this string html)
        {
            // A null string becomes empty; the legacy mode keeps the older HTML line breaks
            // between blocks.
            return Html.FromHtml(html ?? string.Empty, FromHtmlOptions.ModeLegacy);
        }

        /// <summary>
        /// Shrinks the paint's text size so that the text fits in the box: the height from the print adapter's fitting, then the width of this text
        /// </summary>
        public static void SetOptimalFontSize(int heightMax, int widthMax, TextPaint paint, string text)
        {
            // The print adapter fits the height first. The width is then scaled down in
            // proportion: with widthMax 200 and text 250 px wide, the size is multiplied by 0.8.
            // Text that already fits keeps its size.
            BravodexPrintAdapter.SetOptimalFontSize(heightMax, widthMax, paint);
            Android.Graphics.Rect bound = new Android.Graphics.Rect();
            paint.GetTextBounds(text, 0, text.Length, bound);
            if (bound.Width() > widthMax && bound.Width() > 0)
            {
                paint.TextSize = paint.TextSize * widthMax / bound.Width();
            }
        }

        public static void OpenURL(Activity activity, string url)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            activity.StartActivity(intent);
        }

        /// <summary>
        /// The Bravodex 2020 app is the one that takes the "bravodex/transfer" files
        /// </summary>
        public static bool IsBravodex2020Installed()
        {
            // True when at least one activity accepts a view intent of this MIME type.
            // MatchDefaultOnly counts only activities that take the default category.
            Intent intent = new Intent(Intent.ActionView);
            intent.SetType("bravodex/transfer");
            return Application.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0;
        }

        public static void StartTutorial(Activity activity, BravodexModes mode)
        {
            // The mode and tutorial flags must be set before the tutorial screen starts, because
            // that screen reads them. The video list is rebuilt each time and starts at index 0.
            GlobalItems.BravodexMode = mode;
            GlobalItems.FlagTutorialMode = true;
            GlobalItems.FlagStartTutorial = true;
            GlobalItems.TutVideoListIndex = 0;
            GlobalItems.TutVideoList = new List<VideoItem>();
            foreach (VideoItem.VideoItemEnum v in GetTutorialVideos(mode))
            {
                GlobalItems.TutVideoList.Add(new VideoItem(activity, v));
            }

            // A mode with no tutorial videos falls back to a web page chosen by GetTutorialUrlId.
            if (GlobalItems.TutVideoList.Count > 0)
            {
                activity.StartActivity(typeof(TutVideoActivity));
            }
            else
            {
                GlobalItems.url_tutorial = activity.GetString(GetTutorialUrlId(mode));
                activity.StartActivity(typeof(ActivityTutWeb));
            }
        }

        private static List<VideoItem.VideoItemEnum> GetTutorialVideos(BravodexModes mode)
        {
            var list = new List<VideoItem.VideoItemEnum>();
            // Reads the live settings, so StartupPrep must have run. The flag picks the module
            // animation or the phone versions.
            bool ble = GlobalItems.S.FlagUseBLE;
            if (IsOneOf(mode, BravodexModes.OBJECT_LINE, BravodexModes.Object, BravodexModes.DistanceObject))
            {
                // With the module, object modes get one animation, point-to-point or end-to-end
                // according to the settings; without it, they get an animation and two videos.
                if (ble)
                    list.Add(GlobalItems.S.FlagObjPoint2Point ? VideoItem.VideoItemEnum.AniObjectBravodexP2P : VideoItem.VideoItemEnum.AniObjectBravodexE2E);
                else
                    list.AddRange(new[] { VideoItem.VideoItemEnum.AniObjectPhone, VideoItem.VideoItemEnum.VidObjectSmallPhone, VideoItem.VideoItemEnum.VidObjectLargePhone });
            }
            else if (IsOneOf(mode, BravodexModes.Space, BravodexModes.POINT_TO_POINT, BravodexModes.DistanceSpace))
            {
                if (ble)
                    list.Add(VideoItem.VideoItemEnum.AniSpaceBravodex);
                else
                    list.AddRange(new[] { VideoItem.VideoItemEnum.AniSpacePhone, VideoItem.VideoItemEnum.VidSpaceSmallPhone, VideoItem.VideoItemEnum.VidSpaceLargePhone });
            }
            else if (IsOneOf(mode, BravodexModes.DistanceHeight, BravodexModes.HeightMeasurement, BravodexModes.HEIGHTDIFF))
            {
                list.AddRange(ble ? new[] { VideoItem.VideoItemEnum.AniHeightBravodex } : new[] { VideoItem.VideoItemEnum.AniHeightPhone, VideoItem.VideoItemEnum.VidHeightPhone });
            }
            else if (IsOneOf(mode, BravodexModes.Incline, BravodexModes.Inclination, BravodexModes.DistanceIncline))
            {
                list.AddRange(ble ? new[] { VideoItem.VideoItemEnum.AniInclineBravodex } : new[] { VideoItem.VideoItemEnum.AniInclinePhone, VideoItem.VideoItemEnum.VidInclinePhone });
            }
            else if (IsOneOf(mode, BravodexModes.DistanceAngle, BravodexModes.ANGLE_CONSTRUCTION, BravodexModes.ANGLE_SURVEY))
            {
                list.AddRange(ble ? new[] { VideoItem.VideoItemEnum.AniAngleBravodex } : new[] { VideoItem.VideoItemEnum.AniAnglePhone, VideoItem.VideoItemEnum.VidAnglePhone });
            }
            else if (IsOneOf(mode, BravodexModes.Thickness, BravodexModes.DistanceThickness, BravodexModes.OBJECT_THICKNESS))
                list.Add(VideoItem.VideoItemEnum.AniThicknessBravodex);
            else if (IsOneOf(mode, BravodexModes.Piperun, BravodexModes.PIPERUN, BravodexModes.DistancePipeRun))
                list.Add(VideoItem.VideoItemEnum.AniPiperunBravodex);
            else if (IsOneOf(mode, BravodexModes.HLevel))
                list.Add(VideoItem.VideoItemEnum.AniHLevelBravodex);
            else if (IsOneOf(mode, BravodexModes.DistanceLevel))
                list.Add(VideoItem.VideoItemEnum.AniHLevelDistBravodex);
            else if (IsOneOf(mode, BravodexModes.VLevel))
                list.Add(VideoItem.VideoItemEnum.AniVLevelBravodex);
            else if (IsOneOf(mode, BravodexModes.DistancePlumb))
                list.Add(VideoItem.VideoItemEnum.AniVLevelDistBravodex);
            else if (IsOneOf(mode, BravodexModes.Gradient, BravodexModes.DistanceGradient, BravodexModes.Grade))
                list.Add(VideoItem.VideoItemEnum.AniGradientBravodex);
            else if (IsOneOf(mode, BravodexModes.Area2D, BravodexModes.DistanceArea))
                list.Add(VideoItem.VideoItemEnum.AniArea2DBravodex);
            else if (IsOneOf(mode, BravodexModes.Volume3D, BravodexModes.DistanceBox3D, BravodexModes.VOLUME, BravodexModes.Volume))
                list.Add(VideoItem.VideoItemEnum.AniVolume3DBravodex);
            // An empty list means no family matched, which sends StartTutorial to the web page.
            return list;
        }

        private static int GetTutorialUrlId(BravodexModes mode)
        {
            // The first match wins. Any mode not listed gets the general tips page.
            if (PolygonModes.Contains(mode)) return Resource.String.url_tut_polygon;
            if (Points3DModes.Contains(mode)) return Resource.String.url_tut_points3d;
            if (TrajectoryModes.Contains(mode)) return Resource.String.url_tut_traj3d;
            if (IsOneOf(mode, BravodexModes.CIRCLE_CIRCLE2, BravodexModes.Circle, BravodexModes.DistanceCircle)) return Resource.String.url_tut_circle;
            if (IsOneOf(mode, BravodexModes.CIRCLE_CIRCLE3)) return Resource.String.url_tut_arc;
            if (IsOneOf(mode, BravodexModes.DIGITAL_LEVEL, BravodexModes.DigitalLevel)) return Resource.String.url_tut_digitallevel;
            if (IsOneOf(mode, BravodexModes.AngleLines)) return Resource.String.url_tut_anglelines;
            if (IsOneOf(mode, BravodexModes.AngleSurfaces)) return Resource.String.url_tut_anglesurfaces;
            return Resource.String.tut_tips_url;
        }

        /// <summary>
        /// Opens the "more measuring options" screen of the mode
        /// </summary>
        public static void StartMMO(Activity activity, BravodexModes mode)
        {
            // The general menu is the default. Each family below replaces it with its own screen,
            // and the first match wins.
            Type screen = typeof(ActivityMMOMenu);
            if (PolygonModes.Contains(mode))
                screen = typeof(ActivityMMOPolygon);
            else if (Points3DModes.Contains(mode))
                screen = typeof(ActivityMMOPoints3D);
            else if (TrajectoryModes.Contains(mode))
                screen = typeof(ActivityMMOTraj3D);
            else if (IsOneOf(mode, BravodexModes.CIRCLE_CIRCLE2, BravodexModes.Circle, BravodexModes.DistanceCircle))
                screen = typeof(ActivityMMOCircle);
            else if (IsOneOf(mode, BravodexModes.CIRCLE_CIRCLE3))
                screen = typeof(ActivityMMOArc);
            else if (IsOneOf(mode, BravodexModes.DIGITAL_LEVEL, BravodexModes.DigitalLevel))
                screen = typeof(ActivityMMODigitalLevel);
            else if (IsOneOf(mode, BravodexModes.Area2D, BravodexModes.DistanceArea, BravodexModes.AREA_RECTANGULAR_3D))
                screen = typeof(ActivityMMOArea2D);
            else if (IsOneOf(mode, BravodexModes.Object, BravodexModes.OBJECT_LINE, BravodexModes.DistanceObject))
                screen = typeof(ActivityMMOObject);
            else if (IsOneOf(mode, BravodexModes.Space, BravodexModes.POINT_TO_POINT, BravodexModes.DistanceSpace))
                screen = typeof(ActivityMMOSpace);
            activity.StartActivity(screen);
        }

        #endregion

        #region Files/sharing

        /// <summary>
        /// Writes a support file to FilesDir/Support (the folder the support e-mail attaches from)
        /// </summary>
        public static void SaveData(string data, string fileName, Context context)
        {
            // Only the settings file toggles FlagDebugSettingsFileReady. It is false while writing
            // and set again in finally, so it comes back even when the write fails.
            bool settingsFile = fileName == MeasureSettingsFileName;
            if (settingsFile)
                GlobalItems.FlagDebugSettingsFileReady = false;
            try
            {
                // CreateDirectory does nothing if the folder exists. Null data writes an empty
                // file, and an existing file is overwritten.
                string folder = Path.Combine(context.FilesDir.AbsolutePath, "Support");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, fileName), data ?? string.Empty);
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("UtilityClass", "SaveData", ex);
            }
            finally
            {
                if (settingsFile)
                    GlobalItems.FlagDebugSettingsFileReady = true;
            }
        }

        /// <summary>
        /// Saves the engine's debug data (in the background) and lets the engine go
        /// </summary>
        public static void SaveDataAndDisposeMk3(BravodexEngine engine, string fileName, Context context)
        {
            if (engine == null)
                return;
            // The flag is cleared before the task starts, so it is already false when this method
            // returns. The finally sets it again whatever happens.
            GlobalItems.FlagDebugDataFileReady = false;
            Task.Run(() =>
            {
                try
                {
                    // SaveData catches its own failures, so this catch sees only errors from
                    // GetDebugData or Reset. If GetDebugData throws, Reset is skipped.
                    SaveData(engine.GetDebugData(), fileName, context);
                    engine.Reset();
                }
                catch (Exception ex)
                {
                    BravodexAnalytics.HandleException("UtilityClass", "SaveDataAndDisposeMk3", ex);
                }
                finally
                {
                    GlobalItems.FlagDebugDataFileReady = true;
                }
            });
        }

        /// <summary>
        /// Deletes exported files (FilesDir/Export) older than a day: they have been shared by then
        /// </summary>
        public static void RemoveOldExportFiles()
        {
            try
            {
                string folder = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
                if (!Directory.Exists(folder))
                    return;
                foreach (string file in Directory.GetFiles(folder))
                {
                    // Compares local write times with now minus 24 hours: a file written 25 hours
                    // ago is deleted, one written 23 hours ago stays. An exception ends the whole
                    // pass, and the remaining files wait for the next call.
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-1))
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                BravodexAnalytics.HandleException("UtilityClass", "RemoveOldExportFiles", ex);
            }
        }

        public static string RemoveIllegalsInFilename(string name)
        {
            if (name == null)
                return null;
            // The platform's invalid characters are joined with a fixed list, so the same
            // characters are removed on any system; control characters go too.
            char[] illegal = Path.GetInvalidFileNameChars().Concat("\"*/:<>?\\|".ToCharArray()).ToArray();
            string clean = new string(name.Where(c => !illegal.Contains(c) && !char.IsControl(c)).ToArray());
            // For example, " Plan: A/B. " loses the colon and slash, is trimmed, and loses its
            // trailing dot, giving "Plan AB". A name made only of removed characters gives an
            // empty string.
            return clean.Trim().TrimEnd('.');
        }

        public static void SharePNG(Activity activity, string file, string title)
        {
            ShareFile(activity, file, "image/png", title);
        }

        public static void SharePDF(Activity activity, string file, string title)
        {
            ShareFile(activity, file, "application/pdf", title);
        }

        public static void ShareCAD(AppCompatActivity activity, string path, string appName)
        {
            if (string.IsNullOrEmpty(path))
                return;
            // The extension check ignores case; any other extension is shared as DXF.
            string mime = path.EndsWith(".CSV", StringComparison.OrdinalIgnoreCase) ? "text/csv" : "application/dxf";
            ShareFile(activity, path, mime, appName);
        }

        private static void ShareFile(Activity activity, string path, string mime, string title)
        {
            Java.IO.File file = new Java.IO.File(path);
            // The file stays readable only by its owner. The receiving app reads it through the
            // content URI below.
            file.SetReadable(true, true);
            // FileProvider.GetUriForFile needs a provider with this exact authority whose paths
            // include the file; otherwise it throws.
            Android.Net.Uri uri = FileProvider.GetUriForFile(activity, activity.PackageName + ".fileprovider", file);

            Intent share = new Intent(Intent.ActionSend);
            share.SetType(mime);
            share.PutExtra(Intent.ExtraStream, uri);
            share.PutExtra(Intent.ExtraSubject, title);
            // The temporary read grant lets the chosen app open the content URI.
            share.AddFlags(ActivityFlags.GrantReadUriPermission);
            activity.StartActivity(Intent.CreateChooser(share, title));
        }

        #endregion

        #region Modes

        public static bool GetAutoJoin(BravodexModes mode)
        {
            // Trajectory modes also have a close-path setting. Modes outside the three families
            // never auto-join.
            if (PolygonModes.Contains(mode)) return GlobalItems.S.FlagPolygonClosePathEnds;
            if (Points3DModes.Contains(mode)) return GlobalItems.S.Flag3DPointsClosePathEnds;
            if (TrajectoryModes.Contains(mode)) return GlobalItems.S.Flag3DTrajClosePathEnds;
            return false;
        }

        public static bool GetShowLastLeg(BravodexModes mode)
        {
            if (PolygonModes.Contains(mode)) return GlobalItems.S.FlagPolygonLastLeg;
            if (Points3DModes.Contains(mode)) return GlobalItems.S.Flag3DPointsLastLeg;
            if (TrajectoryModes.Contains(mode)) return GlobalItems.S.Flag3DTrajLastLeg;
            // Modes outside the families always show the last leg.
            return true;
        }

        public static void ToggleShowLastLeg(BravodexModes mode)
        {
            if (PolygonModes.Contains(mode)) GlobalItems.S.FlagPolygonLastLeg = !GlobalItems.S.FlagPolygonLastLeg;
            else if (Points3DModes.Contains(mode)) GlobalItems.S.Flag3DPointsLastLeg = !GlobalItems.S.Flag3DPointsLastLeg;
            else if (TrajectoryModes.Contains(mode)) GlobalItems.S.Flag3DTrajLastLeg = !GlobalItems.S.Flag3DTrajLastLeg;
            // Settings are saved even when the mode is in no family and nothing was toggled.
            GlobalItems.S.Save();
        }

        public static bool GetShowError(BravodexModes mode)
        {
            if (PolygonModes.Contains(mode)) return GlobalItems.S.FlagPolygonShowError;
            if (Points3DModes.Contains(mode)) return GlobalItems.S.Flag3DPointsShowError;
            if (TrajectoryModes.Contains(mode)) return GlobalItems.S.Flag3DTrajShowError;
            return false;
        }

        public static bool GetAutoIgnore(BravodexModes mode)
        {
            // Only polygon and 3D-points modes have auto-ignore and square-up settings; trajectory
            // modes and the rest get false.
            if (PolygonModes.Contains(mode)) return GlobalItems.S.FlagPolygonAutoIgnore;
            if (Points3DModes.Contains(mode)) return GlobalItems.S.Flag3DPointsAutoIgnore;
            return false;
        }

        public static bool GetAutoSquareUp(BravodexModes mode)
        {
            if (PolygonModes.Contains(mode)) return GlobalItems.S.FlagPolygonSquareUp;
            if (Points3DModes.Contains(mode)) return GlobalItems.S.Flag3DPointsSquareUp;
            return false;
        }

        /// <summary>
        /// The mode's name from the strings (Mode_X, universalTextX, itemX), else the enum name
        /// </summary>
        public static string GetLocalizedMode(BravodexModes mode)
        {
            string name = mode.ToString();
            // Families and a few single modes share one string name. Other modes use their enum
            // name as it stands.
            if (PolygonModes.Contains(mode)) name = "Polygon";
            else if (Points3DModes.Contains(mode)) name = "Points3D";
            else if (TrajectoryModes.Contains(mode)) name = "Traj3D";
            else if (mode == BravodexModes.CIRCLE_CIRCLE2) name = "Circle";
            else if (mode == BravodexModes.CIRCLE_CIRCLE3) name = "Arc";
            else if (mode == BravodexModes.OBJECT_LINE) name = "Dist";
            else if (mode == BravodexModes.PhoneWidth) name = "Width";
            else if (mode == BravodexModes.Angle) name = "Angle";
            else if (mode == BravodexModes.Height) name = "Height";
            else if (mode == BravodexModes.Inclination) name = "Inclination";

            // Tries the three prefixes in order. For CIRCLE_CIRCLE3, it tries Mode_Arc, then
            // universalTextArc, then itemArc. If none exists, it returns "Arc", the mapped name,
            // not the enum name.
            foreach (string key in new[] { "Mode_" + name, "universalText" + name, "item" + name })
            {
                string text = GetStringByName(key);
                if (text != null)
                    return text;
            }
            return name;
        }

        public static int GetModeBackIconId(BravodexModes mode)
        {
            // The table is rebuilt on every call. Find returns the first pair whose mode matches,
            // and modes not listed get the small app icon.
            var icons = new List<Tuple<BravodexModes, int>>
            {
                Tuple.Create(BravodexModes.Distance, Resource.Drawable.item_icon_distance),
                Tuple.Create(BravodexModes.PhoneWidth, Resource.Drawable.item_icon_width),
                Tuple.Create(BravodexModes.Angle, Resource.Drawable.item_icon_angle),
                Tuple.Create(BravodexModes.FootingLevel, Resource.Drawable.item_icon_footinglevel),
                Tuple.Create(BravodexModes.Grade, Resource.Drawable.item_icon_grade),
                Tuple.Create(BravodexModes.ShootHeight, Resource.Drawable.item_icon_shootheight),
                Tuple.Create(BravodexModes.Direct, Resource.Drawable.icon_app_direct),
                Tuple.Create(BravodexModes.Continuous, Resource.Drawable.icon_app_continuous),
                Tuple.Create(BravodexModes.Indirect, Resource.Drawable.item_icon_indirectmmo),
                Tuple.Create(BravodexModes.Width, Resource.Drawable.item_icon_widthmmo),
                Tuple.Create(BravodexModes.Height, Resource.Drawable.item_icon_height),
                Tuple.Create(BravodexModes.Footing, Resource.Drawable.item_icon_footinglevelmmo),
                Tuple.Create(BravodexModes.Staked, Resource.Drawable.item_icon_staked),
                Tuple.Create(BravodexModes.Size, Resource.Drawable.item_icon_grademmo),
                Tuple.Create(BravodexModes.GradeLevel, Resource.Drawable.item_icon_gradelevelmmo),
                Tuple.Create(BravodexModes.Range, Resource.Drawable.item_icon_rangemode),
                Tuple.Create(BravodexModes.Length, Resource.Drawable.item_icon_length),
                Tuple.Create(BravodexModes.Minimum, Resource.Drawable.item_icon_minimum2),
                Tuple.Create(BravodexModes.Door, Resource.Drawable.item_icon_door2),
                Tuple.Create(BravodexModes.Inclination, Resource.Drawable.item_icon_inclination),
                Tuple.Create(BravodexModes.Pro, Resource.Drawable.item_icon_pro),
                Tuple.Create(BravodexModes.Avionics, Resource.Drawable.item_icon_footinglevelmmo_avionics),
                Tuple.Create(BravodexModes.Mapper, Resource.Drawable.item_icon_mapper),
                Tuple.Create(BravodexModes.Pitch, Resource.Drawable.item_icon_pitch),
            };
            var found = icons.Find(item => item.Item1 == mode);
            return found != null ? found.Item2 : Resource.Drawable.bravodex_icon_small;
        }

        public static string ProjectModeString(BravodexProjection2D.ProjectionModeEnum mode)
        {
            // These three cases return fixed text; any other value returns its enum name.
            if (mode == BravodexProjection2D.ProjectionModeEnum.PlanView) return "PlanView";
            if (mode == BravodexProjection2D.ProjectionModeEnum.BestFitPlane) return "BestFitPlane";
            if (mode == BravodexProjection2D.ProjectionModeEnum.Free3D) return "Free3D";
            return mode.ToString();
        }

        private static bool IsOneOf(BravodexModes mode, params BravodexModes[] modes)
        {
            return modes.Contains(mode);
        }

        #endregion

        #region Warnings

        /// <summary>
        /// One line for the warning banner; withCount adds how often it occurred
        /// </summary>
        public static string GetWarningShortMessage(BravodexWarning warning, bool withCount)
        {
            if (warning == null)
                return string.Empty;
            // A summary ignores withCount and lists its own counts. A user-guide tip uses the
            // cached summary if BuildSummaryString has run, and the banner string otherwise.
            if (warning.WarningType == BravodexWarning.BravodexWarningType.Summary)
                return SummaryText(warning.SummaryNumTips, warning.SummaryNumWarnings, warning.SummaryNumErrors);
            if (warning.WarningType == BravodexWarning.BravodexWarningType.TIP_USER_GUIDE)
                return _summaryString ?? GetStringByName("WarningBannerTip");

            // The string name is "Warn" plus the warning key, falling back to the enum name. With
            // Occurrences 3 and withCount, " (x3)" is added; one occurrence adds nothing.
            string s = GetStringByName("Warn" + WarningKey(warning)) ?? warning.WarningType.ToString();
            if (withCount && warning.Occurrences > 1)
                s += " (x" + warning.Occurrences.ToString(CultureInfo.InvariantCulture) + ")";
            return s;
        }

        /// <summary>
        /// The full explanation of a warning (WarnMsg strings), for the warning detail screen
        /// </summary>
        internal static string GetWarningMessage(BravodexWarning warning)
        {
            if (warning == null)
                return string.Empty;
            // Without a WarnMsg string, the short line is used, without the count.
            return GetStringByName("WarnMsg" + WarningKey(warning)) ?? GetWarningShortMessage(warning, false);
        }

        private static string WarningKey(BravodexWarning w)
        {
            // Only the first four types carry a level suffix: "2" for errors, "1" for anything
            // else. An error of type Time gives the key Time2, so the strings WarnTime2 and
            // WarnMsgTime2. Types not listed use their enum name.
            string n = w.Level == BravodexWarning.WarningLevel.Error ? "2" : "1";
            var t = w.WarningType;
            if (t == BravodexWarning.BravodexWarningType.CrashImpact) return "CrashImpact" + n;
            if (t == BravodexWarning.BravodexWarningType.Time) return "Time" + n;
            if (t == BravodexWarning.BravodexWarningType.LowSpeed) return "Speed" + n;
            if (t == BravodexWarning.BravodexWarningType.RotationTooFast) return "Rotate" + n;
            if (t == BravodexWarning.BravodexWarningType.ExcessPitchRoll) return "PitchRoll";
            if (t == BravodexWarning.BravodexWarningType.DitheringHorizontal) return "DitherH";
            if (t == BravodexWarning.BravodexWarningType.DitheringOther) return "DitherV";
            if (t == BravodexWarning.BravodexWarningType.ExcessBodyYaw) return "BodyYaw";
            if (t == BravodexWarning.BravodexWarningType.SmallErrorTip) return "SmallError";
            if (t == BravodexWarning.BravodexWarningType.LargeError) return "LargeError";
            if (t == BravodexWarning.BravodexWarningType.SquareUpTip) return "SquareUp";
            if (t == BravodexWarning.BravodexWarningType.Average || t == BravodexWarning.BravodexWarningType.GENERIC_INCONSISTENT_MEASUREMENT) return "Average";
            if (t == BravodexWarning.BravodexWarningType.ShapeCrossover) return "ShapeCrossover";
            if (t == BravodexWarning.BravodexWarningType.UnexpectedMovement) return "UnexpMov";
            if (t == BravodexWarning.BravodexWarningType.UnexpectedRotation) return "UnexpRot";
            if (t == BravodexWarning.BravodexWarningType.TIP_REPEATED_FLAGGED_ERRORS) return "ReqSupport";
            if (t == BravodexWarning.BravodexWarningType.TIP_VSLE) return "VLE";
            if (t == BravodexWarning.BravodexWarningType.GroundAccuracy || t == BravodexWarning.BravodexWarningType.excessDOP) return "IncAccuracy";
            return t.ToString();
        }

        private static string SummaryText(int tips, int warnings, int errors)
        {
            var parts = new List<string>();
            // Errors come first, then warnings, then tips, and zero counts are left out. All zero
            // gives an empty string.
            if (errors > 0) parts.Add(FillCount("WarningSummary3", errors));
            if (warnings > 0) parts.Add(FillCount("WarningSummary2", warnings));
            if (tips > 0) parts.Add(FillCount("WarningSummary1", tips));
            return string.Join(", ", parts);
        }

        private static string FillCount(string stringName, int n)
        {
            string template = GetStringByName(stringName) ?? stringName;
            string count = n.ToString(CultureInfo.InvariantCulture);
            // A template with %1 gets the number put in its place, so "%1 warnings" with 2 gives
            // "2 warnings". Otherwise the number is put in front, and a missing string gives, for
            // example, "2 WarningSummary2".
            return template.Contains("%1") ? template.Replace("%1", count) : count + " " + template;
        }

        /// <summary>
        /// The banner text of a measurement: its mode and its status (Good, Poor, Bad)
        /// </summary>
        public static string BuildHeaderString(Measurement m)
        {
            if (m == null)
                return string.Empty;
            // OK is shown as Good. Other statuses are looked up by their enum name, and the raw
            // name is used if there is no string.
            string status = m.Status == MeasurementStatus.OK ? "Good" : m.Status.ToString();
            return GetLocalizedMode(m.Mode) + ": " + (GetStringByName(status) ?? status);
        }

        /// <summary>
        /// Keeps the summary line of a user guide warning for the banner
        /// </summary>
        public static void BuildSummaryString(BravodexWarning warning)
        {
            // The warning must not be null. The result is kept for every later user-guide tip
            // banner.
            _summaryString = SummaryText(warning.SummaryNumTips, warning.SummaryNumWarnings, warning.SummaryNumErrors);
        }

        /// <summary>
        /// The summary line shown by the overlay guide when the measurement has no warnings of its own
        /// </summary>
        public static string BuildSummaryStringDemo()
        {
            // The demo shows one warning and one tip and no errors.
            return SummaryText(1, 1, 0);
        }

        /// <summary>
        /// Removes the tips the user switched off (or all of them), and the result tips while still measuring
        /// </summary>
        public static void FilterTips(List<BravodexWarning> warnings, bool measuring)
        {
            var s = GlobalItems.S;
            warnings.RemoveAll(w =>
            {
                // Only tips can be removed; warnings and errors always stay.
                if (w.Level != BravodexWarning.WarningLevel.Tip)
                    return false;
                // With measuring tips switched off, every tip goes.
                if (!s.FlagMeasuringTips)
                    return true;
                var t = w.WarningType;
                bool resultTip = t == BravodexWarning.BravodexWarningType.TIP_REPEATED_FLAGGED_ERRORS || t == BravodexWarning.BravodexWarningType.SmallErrorTip
                                 || t == BravodexWarning.BravodexWarningType.SquareUpTip || t == BravodexWarning.BravodexWarningType.TIP_VSLE;
                // While measuring, the four result tips are removed whatever their own settings
                // are.
                if (measuring && resultTip)
                    return true;
                // Otherwise, a tip is removed only if its own setting is off. Tip types not named
                // here are always kept: a RotationTooFast tip while measuring, with TipRotate on,
                // stays.
                return (t == BravodexWarning.BravodexWarningType.TIP_REPEATED_FLAGGED_ERRORS && !s.TipReqSupport)
                    || (t == BravodexWarning.BravodexWarningType.SquareUpTip && !s.TipSquareUp)
                    || (t == BravodexWarning.BravodexWarningType.SmallErrorTip && !s.TipSmallError)
                    || (t == BravodexWarning.BravodexWarningType.RotationTooFast && !s.TipRotate)
                    || ((t == BravodexWarning.BravodexWarningType.GroundAccuracy || t == BravodexWarning.BravodexWarningType.excessDOP) && !s.TipIncAccuracy)
                    || (t == BravodexWarning.BravodexWarningType.TIP_VSLE && !s.TipVLE);
            });
        }

        /// <summary>
        /// An error now, after errors in at least 3 of the last 10 measurements: time to suggest a support request
        /// </summary>
        public static bool ShouldTriggerSupportTip(List<BravodexWarning> warnings)
        {
            // There must be an error now. Then at least 3 stored past lists, null entries skipped,
            // must each hold an error: with 10 stored lists, 3 of them containing an error gives
            // true.
            if (!warnings.Any(w => w.Level == BravodexWarning.WarningLevel.Error))
                return false;
            var last = GlobalItems.S.LastTenConsolidatedWarnings;
            return last != null && last.Count(l => l != null && l.Any(w => w.Level == BravodexWarning.WarningLevel.Error)) >= 3;
        }

        public static bool DoesWarningApplyToPoint(BravodexPoint point, BravodexWarning warning, List<BravodexWarning> warnings)
        {
            if (point == null || warning == null)
                return false;
            // A summary applies to any point that has warnings. Other types need a warning of the
            // same type with this point's ID in the list.
            if (warning.WarningType == BravodexWarning.BravodexWarningType.Summary)
                return point.HasWarnings;
            return warnings != null && warnings.Any(w => w.PointID == point.ID && w.WarningType == warning.WarningType);
        }

        public static bool DoesWarningApplyToMeasurement(Measurement m, BravodexWarning warning)
        {
            if (m == null || warning == null || m.Warnings == null)
                return false;
            // A summary applies to a measurement with any warning at all. Other types need one of
            // the same type.
            if (warning.WarningType == BravodexWarning.BravodexWarningType.Summary)
                return m.Warnings.Count > 0;
            return m.Warnings.Any(w => w.WarningType == warning.WarningType);
        }

        #endregion

        #region Geometry

        public static double DistancePointToPoint(double x1, double y1, double x2, double y2)
        {
            // Plain Euclidean distance: (0,0) to (3,4) is 5.
            return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        public static double DistancePointToPoint(double[] a, double[] b)
        {
            // Only the first two coordinates are used; any third value is ignored.
            return DistancePointToPoint(a[0], a[1], b[0], b[1]);
        }

        /// <summary>
        /// Maps a point through the view matrix, into a canvas scaled by 'scale'
        /// </summary>
        public static void MapScalePoint(ref double[] p, SKMatrix matrix, double scale)
        {
            double x = p[0], y = p[1];
            MapScalePoint(ref x, ref y, matrix, scale);
            // A new array replaces the caller's, so other references to the old array keep the old
            // values.
            p = new double[] { x, y };
        }

        public static void MapScalePoint(ref double x, ref double y, SKMatrix matrix, double scale)
        {
            // SKMatrix works in floats, so the doubles lose precision here. Dividing by scale
            // turns the mapped point back into unscaled canvas units.
            SKPoint mapped = matrix.MapPoint((float)x, (float)y);
            x = mapped.X / scale;
            y = mapped.Y / scale;
        }

        /// <summary>
        /// Index of the point nearest to p, within maxDistance; -1 when none
        /// </summary>
        public static int MinDistance2D(List<double[]> points, double[] p, double maxDistance)
        {
            int best = -1;
            double bestDist = maxDistance;
            for (int i = 0; i < points.Count; i++)
            {
                double d = DistancePointToPoint(points[i], p);
                // Using <= means a point exactly at maxDistance is accepted, and on a tie the
                // later index wins. An empty list gives -1.
                if (d <= bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Index of the line nearest to p, within maxDistance: line i joins point i-1 to point i, line 0 is the last leg (last point to first).
        /// numberOfPoints limits the points used (-1: all). -1 when none
        /// </summary>
        public static int MinDistance2DLines(List<double[]> points, double[] p, double maxDistance, int numberOfPoints)
        {
            // A negative count, or one above the list size, means all points.
            int n = (numberOfPoints < 0 || numberOfPoints > points.Count) ? points.Count : numberOfPoints;
            int best = -1;
            double bestDist = maxDistance;
            for (int i = (n > 2 ? 0 : 1); i < n; i++)
            {
                double[] a = points[i == 0 ? n - 1 : i - 1];
                double[] b = points[i];
                double d = DistancePointToSegment(p, a, b);
                if (d <= bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }

        private static double DistancePointToSegment(double[] p, double[] a, double[] b)
        {
            double dx = b[0] - a[0], dy = b[1] - a[1];
            double len2 = dx * dx + dy * dy;
            // t is where the foot of the perpendicular falls along a to b. If a and b are the same
            // point, the length is zero and t is 0, so the distance to a is used.
            double t = len2 > 0 ? ((p[0] - a[0]) * dx + (p[1] - a[1]) * dy) / len2 : 0;
            // Clamping keeps the nearest point on the segment. With a=(0,0), b=(10,0) and
            // p=(15,3), t is 1.5, clamped to 1, giving the distance to (10,0), about 5.83.
            t = Math.Max(0, Math.Min(1, t));
            return DistancePointToPoint(p[0], p[1], a[0] + t * dx, a[1] + t * dy);
        }

        public static List<double[]> Round(List<double[]> points, int digits)
        {
            // Every coordinate goes into new arrays, and the input is not changed. Math.Round
            // rounds halves to even: 0.125 to 2 digits gives 0.12.
            return points.Select(pt => pt.Select(v => Math.Round(v, digits)).ToArray()).ToList();
        }

        #endregion

        #region Square-up

        public static double GetSquareUpAngle()
        {
            return GetSquareUpAngle(GlobalItems.S.SquareUpStrength);
        }

        public static double GetSquareUpAngle(int strength)
        {
            // A strength outside the table gets the entry at the index of
            // SquareUpStrengthEnum.Mild.
            return (strength >= 0 && strength < SquareUpAngles.Length) ? SquareUpAngles[strength] : SquareUpAngles[(int)SquareUpStrengthEnum.Mild];
        }

        /// <summary>
        /// The strength whose angle is nearest; without a square up, the strength set in the settings
        /// </summary>
        public static int GetSquareUpStrengthFromAngle(double? angle)
        {
            if (angle == null)
                return GlobalItems.S.SquareUpStrength;
            int best = 0;
            for (int i = 1; i < SquareUpAngles.Length; i++)
            {
                // Strict < keeps the lower index on a tie. An angle of 3.5 is 1.5 from both 5 and
                // 2, so strength 1 is returned; 7.5 ties between 10 and 5 and gives 0.
                if (Math.Abs(SquareUpAngles[i] - angle.Value) < Math.Abs(SquareUpAngles[best] - angle.Value))
                    best = i;
            }
            return best;
        }

        #endregion

        #region Misc

        public static string RandomPincode(int digits)
        {
            var random = new Random();
            var chars = new char[digits];
            for (int i = 0; i < digits; i++)
            {
                // Each character is '0' plus a value from 0 to 9. Zero digits gives an empty
                // string.
                chars[i] = (char)('0' + random.Next(10));
            }
            return new string(chars);
        }

        /// <summary>
        /// The module reports its address in the reverse byte order: AA:BB:CC:DD:EE:FF -> FF:EE:DD:CC:BB:AA
        /// </summary>
        public static string SwapBluetoothMAC(string mac)
        {
            if (string.IsNullOrEmpty(mac))
                return mac;
            // The colon-separated groups are reversed, not the characters inside them. A string
            // without colons comes back unchanged.
            return string.Join(":", mac.Split(':').Reverse());
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static double GetFlightPointsDistance(int option)
        {
            // An option outside the table gets the EveryMeter entry.
            return (option >= 0 && option < FlightPointDistances.Length) ? FlightPointDistances[option] : FlightPointDistances[(int)FlightPointMetricOption.EveryMeter];
        }

        public static string GetFlightPointsDistanceString(UnitLinear unit, int option)
        {
            double d = GetFlightPointsDistance(option);
            // Without a unit, the value is written in metres with invariant formatting: option 0
            // gives "0.5 m".
            return unit != null ? unit.ConvertPlainText(d, true) : d.ToString(CultureInfo.InvariantCulture) + " m";
        }

        public static string GetListString(List<VideoItem.VideoItemEnum> list)
        {
            return list == null ? string.Empty : string.Join(", ", list);
        }

        private static int GetStringId(string name)
        {
            // Reads the generated constant by name through reflection; an unknown name gives 0.
            FieldInfo field = typeof(Resource.String).GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field != null ? (int)field.GetValue(null) : 0;
        }

        private static string GetStringByName(string name)
        {
            // Both the generated id and the runtime identifier must exist. Otherwise the result is
            // null, and callers use their own fallback text.
            int id = GetStringId(name);
            // ids of the old designer files may have no string
            return id != 0 && Application.Context.Resources.GetIdentifier(name, "string", Application.Context.PackageName) != 0
                ? Application.Context.GetString(id) : null;
        }

        #endregion
    }
}
