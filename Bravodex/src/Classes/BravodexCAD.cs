/*
 * Exports measured points to files in an "Export" folder under the app's private files directory.
 * The output is either a quoted CSV table or a DXF drawing built with IxMilia.Dxf. Each exporter
 * converts stored values through the given UnitLinear, creates the folder if it is missing,
 * overwrites any file with the same name and returns the full path. The two point-list DXF
 * exporters and the CSV exporter return an empty string and write nothing when given fewer than
 * two points; the arc exporter has no such check. All three DXF exporters build the same R2004
 * header and differ only in the entities they add and the view direction.
 */
using Android.App;
using Android.Content;
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using Bravodex.Model;
using ZalleVik;
using System;
using System.Collections.Generic;
using System.IO;

namespace Bravodex.Classes
{
    internal static class BravodexCAD
    {
        internal static string GenerateCSV(List<BravodexCADPoint> points, bool addYpr, UnitLinear unit, string filename)
        {
            // Fewer than two points yields "" before any folder or file is touched, so callers
            // must treat an empty path as "nothing exported".
            if (points.Count < 2)
                return "";

            string root = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);
            string exportFilePath = Path.Combine(root, filename);

            // Angles use this fixed degree unit regardless of the linear unit chosen for X, Y and
            // Z.
            UnitAngle deg = Units.FindDegreesOneDecimal();

            using (StreamWriter outputFile = new StreamWriter(exportFilePath))
            {
                // Header cells are quoted and carry the unit's Display text, so the numbers below
                // can be read without knowing the export settings.
                string topRow = "\"X:" + unit.Display + "\",";
                topRow += "\"Y:" + unit.Display + "\",";
                topRow += "\"Z:" + unit.Display + "\"";
                if (addYpr)
                {
                    // The column order is Yaw, Roll, Pitch, which the row writer below must
                    // follow.
                    topRow += ",\"Yaw:DEG\",\"Roll:DEG\",\"Pitch:DEG\"";
                }
                outputFile.WriteLine(topRow);

                for (int i = 0; i < points.Count; i++)
                {
                    BravodexCADPoint cadPoint = points[i];
                    if (!addYpr)
                    {
                        // Each coordinate is converted to text with ConvertPlainText (flag false)
                        // and wrapped in quotes, giving one row of three cells per point.
                        string line = "\"" + unit.ConvertPlainText(cadPoint.xyz[0], false) + "\",\"" + unit.ConvertPlainText(cadPoint.xyz[1], false) + "\",\"" + unit.ConvertPlainText(cadPoint.xyz[2], false) + "\"";
                        outputFile.WriteLine(line);
                    }
                    else
                    {
                        string line = "\"" + unit.ConvertPlainText(cadPoint.xyz[0], false) + "\",\"" + unit.ConvertPlainText(cadPoint.xyz[1], false) + "\",\"" + unit.ConvertPlainText(cadPoint.xyz[2], false) + "\"";
                        // Index 0 goes under Yaw, index 2 under Roll and index 1 under Pitch; keep
                        // this index order and the header order in step when changing either.
                        line += ",\"" + deg.ConvertPlainText(cadPoint.ypr[0], false) + "\",\"" + deg.ConvertPlainText(cadPoint.ypr[2], false) + "\",\"" + deg.ConvertPlainText(cadPoint.ypr[1], false) + "\"";
                        outputFile.WriteLine(line);
                    }
                    // Each row is flushed as soon as it is written; disposing the writer at the
                    // end of the using block flushes again.
                    outputFile.Flush();
                }
            }
            return exportFilePath;
        }
        /// <summary>
        /// Draws one arc centred on the origin. Only the radius goes through the unit conversion;
        /// the start and end angles are written unchanged, and DXF arc angles are read as degrees.
        /// </summary>
        internal static string GenerateDXF(double radius, double angleStart, double angleEnd, UnitLinear unit, string filename)
        {
            var dxfFile = new DxfFile();
            dxfFile.Header.Version = DxfAcadVersion.R2004;
            dxfFile.Header.DrawingUnits = unit.IsImperial ? DxfDrawingUnits.English : DxfDrawingUnits.Metric;
            dxfFile.Header.CreationDateUniversal = DateTime.UtcNow;

            // Meters is the fallback, so any UnitForDXF text other than an exact "feet", "inch" or
            // "yard" match leaves the drawing in meters.
            dxfFile.Header.DefaultDrawingUnits = DxfUnits.Meters;
            if (unit.UnitForDXF == "feet")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Feet;
            else if (unit.UnitForDXF == "inch")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Inches;
            else if (unit.UnitForDXF == "yard")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Yards;
            // A view direction of +Z looks straight down onto the XY plane in which the arc lies.
            dxfFile.ActiveViewPort.ViewDirection = new DxfVector(0, 0, 1);

            var mycircle = new DxfArc(new DxfPoint(0, 0, 0), unit.ConvertDouble(radius), angleStart, angleEnd);
            mycircle.Color24Bit = 0x0DD7B5;
            dxfFile.Entities.Add(mycircle);

            string root = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);
            string exportFilePath = Path.Combine(root, filename);

            // FileMode.Create replaces any existing file with the same name.
            using (var fileStream = new FileStream(exportFilePath, FileMode.Create))
                dxfFile.Save(fileStream, true);

            return exportFilePath;
        }
        /// <summary>
        /// Joins consecutive points with separate DxfLine segments, so n points give n-1 lines; for
        /// example, 3 points give two lines, 0→1 and 1→2.
        /// </summary>
        internal static string GenerateDXF(List<BravodexCADPoint> points, UnitLinear unit, string filename)
        {
            if (points.Count < 2)
                return "";

            var dxfFile = new DxfFile();
            dxfFile.Header.Version = DxfAcadVersion.R2004;
            dxfFile.Header.DrawingUnits = unit.IsImperial ? DxfDrawingUnits.English : DxfDrawingUnits.Metric;
            dxfFile.Header.CreationDateUniversal = DateTime.UtcNow;

            dxfFile.Header.DefaultDrawingUnits = DxfUnits.Meters;
            if (unit.UnitForDXF == "feet")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Feet;
            else if (unit.UnitForDXF == "inch")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Inches;
            else if (unit.UnitForDXF == "yard")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Yards;
            // The (-1,-1,1) direction gives an angled view, so segments that vary in Z are
            // visible.
            dxfFile.ActiveViewPort.ViewDirection = new DxfVector(-1, -1, 1);

            int i = 1;
            // Only the first point is converted before the loop; every later point is converted
            // once, as p2.
            var p1 = new DxfPoint(unit.ConvertDouble(points[0].xyz[0]), unit.ConvertDouble(points[0].xyz[1]), unit.ConvertDouble(points[0].xyz[2]));
            while (i < points.Count)
            {
                var p2 = new DxfPoint(unit.ConvertDouble(points[i].xyz[0]), unit.ConvertDouble(points[i].xyz[1]), unit.ConvertDouble(points[i].xyz[2]));
                var line = new DxfLine(p1, p2);
                line.Color24Bit = 0x0DD7B5;
                dxfFile.Entities.Add(line);
                // Reusing p2 as the next start makes neighbouring segments share their endpoint
                // exactly.
                p1 = p2;
                i++;
            }

            string root = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);
            string exportFilePath = Path.Combine(root, filename);

            using (var fileStream = new FileStream(exportFilePath, FileMode.Create))
                dxfFile.Save(fileStream, true);

            return exportFilePath;
        }
        /// <summary>
        /// Same polyline export as the 3D version, but the drawing is flattened.
        /// </summary>
        internal static string GenerateDXF2D(List<BravodexCADPoint> points, UnitLinear unit, string filename)
        {
            if (points.Count < 2)
                return "";

            var dxfFile = new DxfFile();
            dxfFile.Header.Version = DxfAcadVersion.R2004;
            dxfFile.Header.DrawingUnits = unit.IsImperial ? DxfDrawingUnits.English : DxfDrawingUnits.Metric;
            dxfFile.Header.CreationDateUniversal = DateTime.UtcNow;

            dxfFile.Header.DefaultDrawingUnits = DxfUnits.Meters;
            if (unit.UnitForDXF == "feet")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Feet;
            else if (unit.UnitForDXF == "inch")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Inches;
            else if (unit.UnitForDXF == "yard")
                dxfFile.Header.DefaultDrawingUnits = DxfUnits.Yards;
            // A top-down view suits the flattened drawing.
            dxfFile.ActiveViewPort.ViewDirection = new DxfVector(0, 0, 1);

            int i = 1;
            // Z comes from converting 0.0 rather than from the point's own Z, so every segment
            // lies in one plane whatever height was measured.
            var p1 = new DxfPoint(unit.ConvertDouble(points[0].xyz[0]), unit.ConvertDouble(points[0].xyz[1]), unit.ConvertDouble(0.0));
            while (i < points.Count)
            {
                var p2 = new DxfPoint(unit.ConvertDouble(points[i].xyz[0]), unit.ConvertDouble(points[i].xyz[1]), unit.ConvertDouble(0.0));
                var line = new DxfLine(p1, p2);
                line.Color24Bit = 0x0DD7B5;
                dxfFile.Entities.Add(line);
                p1 = p2;
                i++;
            }

            string root = Path.Combine(Application.Context.FilesDir.AbsolutePath, "Export");
            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);
            string exportFilePath = Path.Combine(root, filename);

            using (var fileStream = new FileStream(exportFilePath, FileMode.Create))
                dxfFile.Save(fileStream, true);

            return exportFilePath;
        }
    }
}
