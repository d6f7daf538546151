// Stand-in for the IxMilia.Dxf package (not served here): only the types and members Bravodex calls.
// DxfFile.Save writes a real ASCII DXF drawing (AutoCAD 2004 layout: header, tables, blocks, entities, objects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using IxMilia.Dxf.Entities;

namespace IxMilia.Dxf
{
    /// <summary>
    /// Only R2004 is defined in this stub, whereas IxMilia.Dxf lists many AutoCAD versions. Save
    /// here writes an AC1018 header without reading Header.Version.
    /// </summary>
    public enum DxfAcadVersion
    {
        R2004
    }

    /// <summary>Measurement system of the drawing ($MEASUREMENT).</summary>
    public enum DxfDrawingUnits
    {
        English = 0,
        Metric = 1
    }

    /// <summary>Units of the drawing ($INSUNITS).</summary>
    public enum DxfUnits
    {
        Inches = 1,
        Feet = 2,
        Meters = 6,
        Yards = 10
    }

    public struct DxfPoint
    {
        /// <summary>
        /// X, Y and Z are internal in this stub, so code outside it cannot read them, unlike
        /// IxMilia.Dxf, where they are public.
        /// </summary>
        internal double X { get; }
        internal double Y { get; }
        internal double Z { get; }

        public DxfPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct DxfVector
    {
        /// <summary>
        /// As with DxfPoint, these components are internal here but public in IxMilia.Dxf.
        /// </summary>
        internal double X { get; }
        internal double Y { get; }
        internal double Z { get; }

        public DxfVector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class DxfHeader
    {
        public DxfAcadVersion Version { get; set; } = DxfAcadVersion.R2004;
        public DxfDrawingUnits DrawingUnits { get; set; } = DxfDrawingUnits.English;
        public DxfUnits DefaultDrawingUnits { get; set; } = DxfUnits.Inches;
        public DateTime CreationDateUniversal { get; set; } = DateTime.UtcNow;
    }

    /// <summary>The *ACTIVE viewport of the VPORT table.</summary>
    public class DxfViewPort
    {
        public DxfVector ViewDirection { get; set; } = new DxfVector(0, 0, 1);
    }

    public class DxfFile
    {
        // handles of the fixed drawing structure; entities are numbered from FirstEntityHandle on
        private const int BlockRecordTable = 0x1, LayerTable = 0x2, StyleTable = 0x3, LTypeTable = 0x5, ViewTable = 0x6,
            UcsTable = 0x7, VPortTable = 0x8, AppIdTable = 0x9, DimStyleTable = 0xA, RootDictionary = 0xC, GroupDictionary = 0xD,
            Layer0 = 0x10, StyleStandard = 0x11, AppIdAcad = 0x12, LTypeByBlock = 0x14, LTypeByLayer = 0x15, LTypeContinuous = 0x16,
            PaperSpaceRecord = 0x1B, PaperSpaceBlock = 0x1C, PaperSpaceEnd = 0x1D, ModelSpaceRecord = 0x1F, ModelSpaceBlock = 0x20,
            ModelSpaceEnd = 0x21, DimStyleStandard = 0x27, ActiveVPort = 0x29, FirstEntityHandle = 0x100;

        public DxfHeader Header { get; } = new DxfHeader();
        public DxfViewPort ActiveViewPort { get; } = new DxfViewPort();
        public IList<DxfEntity> Entities { get; } = new List<DxfEntity>();

        /// <summary>Writes the drawing to the stream (left open). Only ASCII DXF is written by this stand-in.</summary>
        public void Save(Stream stream, bool asText)
        {
            // Passing false throws NotSupportedException in this stub, unlike IxMilia.Dxf, which
            // writes a binary DXF file in that case.
            if (!asText)
                throw new NotSupportedException("The IxMilia.Dxf stand-in writes ASCII DXF only.");
            var w = new DxfWriter(new StreamWriter(stream, new UTF8Encoding(false), 4096, true));
            WriteHeader(w);
            w.Section("CLASSES");
            w.Pair(0, "ENDSEC");
            WriteTables(w);
            WriteBlocks(w);
            w.Section("ENTITIES");
            for (int i = 0; i < Entities.Count; i++)
                Entities[i].Write(w, FirstEntityHandle + i, ModelSpaceRecord);
            w.Pair(0, "ENDSEC");
            w.Section("OBJECTS");
            w.Record("DICTIONARY", RootDictionary, 0, "AcDbDictionary");
            w.Pair(281, 1);
            w.Pair(3, "ACAD_GROUP");
            w.Pair(350, Hex(GroupDictionary));
            w.Record("DICTIONARY", GroupDictionary, RootDictionary, "AcDbDictionary");
            w.Pair(281, 1);
            w.Pair(0, "ENDSEC");
            w.Pair(0, "EOF");
            w.Flush();
        }

        private void WriteHeader(DxfWriter w)
        {
            w.Section("HEADER");
            w.Pair(9, "$ACADVER");
            w.Pair(1, "AC1018");
            w.Pair(9, "$HANDSEED");
            w.Pair(5, Hex(FirstEntityHandle + Entities.Count));
            w.Pair(9, "$MEASUREMENT");
            w.Pair(70, (int)Header.DrawingUnits);
            w.Pair(9, "$INSUNITS");
            w.Pair(70, (int)Header.DefaultDrawingUnits);
            // Julian date: OLE automation dates count days from 1899-12-30, which is Julian day 2415018.5
            w.Pair(9, "$TDUCREATE");
            w.Pair(40, Header.CreationDateUniversal.ToOADate() + 2415018.5);
            w.Pair(0, "ENDSEC");
        }

        private void WriteTables(DxfWriter w)
        {
            w.Section("TABLES");

            w.Table("VPORT", VPortTable, 1);
            w.Record("VPORT", ActiveVPort, VPortTable, "AcDbViewportTableRecord");
            w.Pair(2, "*ACTIVE");
            w.Pair(70, 0);
            w.Pair(10, 0.0); w.Pair(20, 0.0); w.Pair(11, 1.0); w.Pair(21, 1.0);
            w.Pair(12, 0.0); w.Pair(22, 0.0);
            w.Pair(16, ActiveViewPort.ViewDirection.X); w.Pair(26, ActiveViewPort.ViewDirection.Y); w.Pair(36, ActiveViewPort.ViewDirection.Z);
            w.Pair(40, 10.0); w.Pair(41, 1.0);
            w.Pair(0, "ENDTAB");

            w.Table("LTYPE", LTypeTable, 3);
            foreach (var lt in new[] { (LTypeByBlock, "ByBlock", ""), (LTypeByLayer, "ByLayer", ""), (LTypeContinuous, "Continuous", "Solid line") })
            {
                w.Record("LTYPE", lt.Item1, LTypeTable, "AcDbLinetypeTableRecord");
                w.Pair(2, lt.Item2);
                w.Pair(70, 0);
                w.Pair(3, lt.Item3);
                w.Pair(72, 65);
                w.Pair(73, 0);
                w.Pair(40, 0.0);
            }
            w.Pair(0, "ENDTAB");

            w.Table("LAYER", LayerTable, 1);
            w.Record("LAYER", Layer0, LayerTable, "AcDbLayerTableRecord");
            w.Pair(2, "0");
            w.Pair(70, 0);
            w.Pair(62, 7);
            w.Pair(6, "Continuous");
            w.Pair(0, "ENDTAB");

            w.Table("STYLE", StyleTable, 1);
            w.Record("STYLE", StyleStandard, StyleTable, "AcDbTextStyleTableRecord");
            w.Pair(2, "Standard");
            w.Pair(70, 0);
            w.Pair(40, 0.0); w.Pair(41, 1.0); w.Pair(50, 0.0); w.Pair(71, 0); w.Pair(42, 2.5);
            w.Pair(3, "txt");
            w.Pair(4, "");
            w.Pair(0, "ENDTAB");

            w.Table("VIEW", ViewTable, 0);
            w.Pair(0, "ENDTAB");
            w.Table("UCS", UcsTable, 0);
            w.Pair(0, "ENDTAB");

            w.Table("APPID", AppIdTable, 1);
            w.Record("APPID", AppIdAcad, AppIdTable, "AcDbRegAppTableRecord");
            w.Pair(2, "ACAD");
            w.Pair(70, 0);
            w.Pair(0, "ENDTAB");

            w.Table("DIMSTYLE", DimStyleTable, 1);
            w.Pair(100, "AcDbDimStyleTable");
            w.Pair(0, "DIMSTYLE");
            w.Pair(105, Hex(DimStyleStandard));
            w.Pair(330, Hex(DimStyleTable));
            w.Pair(100, "AcDbSymbolTableRecord");
            w.Pair(100, "AcDbDimStyleTableRecord");
            w.Pair(2, "Standard");
            w.Pair(70, 0);
            w.Pair(0, "ENDTAB");

            w.Table("BLOCK_RECORD", BlockRecordTable, 2);
            w.Record("BLOCK_RECORD", ModelSpaceRecord, BlockRecordTable, "AcDbBlockTableRecord");
            w.Pair(2, "*Model_Space");
            w.Record("BLOCK_RECORD", PaperSpaceRecord, BlockRecordTable, "AcDbBlockTableRecord");
            w.Pair(2, "*Paper_Space");
            w.Pair(0, "ENDTAB");

            w.Pair(0, "ENDSEC");
        }

        private static void WriteBlocks(DxfWriter w)
        {
            w.Section("BLOCKS");
            foreach (var b in new[] { (ModelSpaceBlock, ModelSpaceEnd, ModelSpaceRecord, "*Model_Space"), (PaperSpaceBlock, PaperSpaceEnd, PaperSpaceRecord, "*Paper_Space") })
            {
                w.Entity("BLOCK", b.Item1, b.Item3);
                w.Pair(100, "AcDbBlockBegin");
                w.Pair(2, b.Item4);
                w.Pair(70, 0);
                w.Pair(10, 0.0); w.Pair(20, 0.0); w.Pair(30, 0.0);
                w.Pair(3, b.Item4);
                w.Pair(1, "");
                w.Entity("ENDBLK", b.Item2, b.Item3);
                w.Pair(100, "AcDbBlockEnd");
            }
            w.Pair(0, "ENDSEC");
        }

        internal static string Hex(int handle)
        {
            return handle.ToString("X", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Writes group code / value pairs, one per line, as ASCII DXF has them.</summary>
    internal class DxfWriter
    {
        private readonly TextWriter writer;

        internal DxfWriter(TextWriter writer)
        {
            this.writer = writer;
        }

        internal void Pair(int code, string value)
        {
            writer.Write(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            writer.Write("\r\n");
            writer.Write(value);
            writer.Write("\r\n");
        }

        internal void Pair(int code, int value)
        {
            Pair(code, value.ToString(CultureInfo.InvariantCulture).PadLeft(6));
        }

        internal void Pair(int code, double value)
        {
            Pair(code, value.ToString("0.0###############", CultureInfo.InvariantCulture));
        }

        internal void Section(string name)
        {
            Pair(0, "SECTION");
            Pair(2, name);
        }

        internal void Table(string name, int handle, int count)
        {
            Pair(0, "TABLE");
            Pair(2, name);
            Pair(5, DxfFile.Hex(handle));
            Pair(330, "0");
            Pair(100, "AcDbSymbolTable");
            Pair(70, count);
        }

        internal void Record(string type, int handle, int owner, string subclass)
        {
            Pair(0, type);
            Pair(5, DxfFile.Hex(handle));
            Pair(330, DxfFile.Hex(owner));
            if (type != "DICTIONARY")
                Pair(100, "AcDbSymbolTableRecord");
            Pair(100, subclass);
        }

        /// <summary>Starts an entity on layer 0 (AcDbEntity part).</summary>
        internal void Entity(string type, int handle, int owner)
        {
            Pair(0, type);
            Pair(5, DxfFile.Hex(handle));
            Pair(330, DxfFile.Hex(owner));
            Pair(100, "AcDbEntity");
            Pair(8, "0");
        }

        internal void Point(int code, DxfPoint p)
        {
            Pair(code, p.X);
            Pair(code + 10, p.Y);
            Pair(code + 20, p.Z);
        }

        internal void Flush()
        {
            writer.Flush();
        }
    }
}
