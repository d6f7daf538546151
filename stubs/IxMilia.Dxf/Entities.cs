// Stand-in for the IxMilia.Dxf package (not served here): the drawing entities Bravodex calls, written as ASCII DXF.
namespace IxMilia.Dxf.Entities
{
    public abstract class DxfEntity
    {
        /// <summary>True colour 0xRRGGBB (group 420); while unset (-1) the colour is ByLayer.</summary>
        public int Color24Bit { get; set; } = -1;

        internal void Write(DxfWriter w, int handle, int owner)
        {
            w.Entity(EntityType, handle, owner);
            if (Color24Bit >= 0)
                w.Pair(420, Color24Bit & 0xFFFFFF);
            WriteData(w);
        }

        internal abstract string EntityType { get; }

        internal abstract void WriteData(DxfWriter w);
    }

    public class DxfLine : DxfEntity
    {
        private readonly DxfPoint point1;
        private readonly DxfPoint point2;

        public DxfLine(DxfPoint p1, DxfPoint p2)
        {
            point1 = p1;
            point2 = p2;
        }

        internal override string EntityType => "LINE";

        internal override void WriteData(DxfWriter w)
        {
            w.Pair(100, "AcDbLine");
            w.Point(10, point1);
            w.Point(11, point2);
        }
    }

    /// <summary>An arc around the centre, counter-clockwise from the start to the end angle (degrees).</summary>
    public class DxfArc : DxfEntity
    {
        private readonly DxfPoint center;
        private readonly double radius;
        private readonly double startAngle;
        private readonly double endAngle;

        public DxfArc(DxfPoint center, double radius, double startAngle, double endAngle)
        {
            this.center = center;
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        internal override string EntityType => "ARC";

        internal override void WriteData(DxfWriter w)
        {
            w.Pair(100, "AcDbCircle");
            w.Point(10, center);
            w.Pair(40, radius);
            w.Pair(100, "AcDbArc");
            w.Pair(50, startAngle);
            w.Pair(51, endAngle);
        }
    }
}
