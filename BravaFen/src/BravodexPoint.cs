namespace BravaFen
{
    using System.Collections.Generic;

    /// <summary>
    /// Bravodex point.
    /// </summary>
    public class BravodexPoint
    {
        /// <summary>
        /// ID auto assigning constant.
        /// </summary>
        public static int AUTO_ID = -1;

        /// <summary>
        /// Point type enum.
        /// </summary>
        public enum BravodexPointTypeEnum
        {
            /// <summary>
            /// Default.
            /// </summary>
            Default = 0,
            /// <summary>
            /// Ignore point.
            /// </summary>
            IgnorePoint = 1,
            /// <summary>
            /// Flight point.
            /// </summary>
            FlightPoint = 2,
            /// <summary>
            /// Only HIDDEN (3) and esu (4) are new values. main, PAUSE and OverridePoint cannot be
            /// told apart from Default, and IGNORED and trajectory cannot be told apart from
            /// IgnorePoint and FlightPoint.
            /// </summary>
            main = Default, PAUSE = Default, OverridePoint = Default, IGNORED = IgnorePoint, trajectory = FlightPoint, HIDDEN = 3, esu = 4
        }

        private BravodexPointTypeEnum pointType;
        private int id = 0;
        private double[] xyz;
        private double[] quat;
        private bool hasWarnings = false;
        private bool isExtrapolated = false;
        private bool isGroundPoint = false;
        private int toolID = 0;
        private double timestamp = 0.0;
        private int tag = 0;
        private double[] arc = null;

        /// <summary>
        /// Gets the bravodex point type.
        /// </summary>
        /// <value>The bravodex point type.</value>
        public BravodexPointTypeEnum BravodexPointType
        {
            get { return pointType; }
            internal set { pointType = value; }
        }

        /// <summary>
        /// Gets the bravodex point ID.
        /// </summary>
        /// <value>The bravodex point ID.</value>
        public int ID
        {
            get { return id; }
            internal set { id = value; }
        }

        /// <summary>
        /// Gets the bravodex point coordinate location.
        /// X,Y,Z format as double[].
        /// </summary>
        /// <value>The xyz.</value>
        public double[] XYZ
        {
            get { return xyz; }
            internal set { xyz = value; }
        }

        /// <summary>
        /// Gets the quat.
        /// </summary>
        /// <value>The quat.</value>
        public double[] Quat
        {
            get { return quat; }
            internal set { quat = value; }
        }

        /// <summary>
        /// Gets the Yaw-Pitch-Roll degree.
        /// </summary>
        /// <value>The ypr deg.</value>
        public double[] YprDeg
        {
            get
            {
                // The angles are converted from radians with 180/π, e.g. 1.5708 becomes 90. This
                // is recomputed from Quat on every read.
                double[] eulerAngle = RotationMath.QuaternionToEuler(Quat);

                for (int i = 0; i < 3; i++)
                    eulerAngle[i] *= 57.29577951308232;

                return eulerAngle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this point has warnings.
        /// </summary>
        /// <value><c>true</c> if this instance has warnings; otherwise, <c>false</c>.</value>
        public bool HasWarnings
        {
            get { return hasWarnings; }
            internal set { hasWarnings = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is extrapolated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is extrapolated; otherwise, <c>false</c>.
        /// </value>
        public bool IsExtrapolated
        {
            get { return isExtrapolated; }
            internal set { isExtrapolated = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a ground point.
        /// </summary>
        /// <value><c>true</c> if this instance is a ground point; otherwise, <c>false</c>.</value>
        public bool IsGroundPoint
        {
            get { return isGroundPoint; }
            internal set { isGroundPoint = value; }
        }

        /// <summary>
        /// Gets the tool ID.
        /// </summary>
        /// <value>The tool ID.</value>
        public int ToolID
        {
            get { return toolID; }
            internal set { toolID = value; }
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public double Timestamp
        {
            get { return timestamp; }
            internal set { timestamp = value; }
        }

        /// <summary>
        /// Gets the tag (associated value).
        /// </summary>
        /// <value>The tag.</value>
        public int Tag
        {
            get { return tag; }
            internal set { tag = value; }
        }

        /// <summary>
        /// Arc is not copied by any of the copying constructors.
        /// </summary>
        internal double[] Arc
        {
            get { return arc; }
            set { arc = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BravodexPoint" /> class.
        /// </summary>
        public BravodexPoint()
        {
            // A new point starts at the origin, so XYZ is not null.
            this.XYZ = new double[3];
            this.BravodexPointType = BravodexPointTypeEnum.Default;
        }

        internal static BravodexPoint CreateFromQuat(double[] q)
        {
            // The quaternion is stored as given, not copied.
            return new BravodexPoint()
            {
                BravodexPointType = BravodexPointTypeEnum.Default,
                ID = 0,
                XYZ = new double[3],
                Quat = q,
                Timestamp = 0
            };
        }

        internal BravodexPoint(BravodexInternalPoint ip)
        {
            this.ID = ip.ID;
            this.Tag = ip.Tag;

            // A flight point stays a flight point even when it is also marked ignored.
            if (ip.IsFlightPoint)
                this.BravodexPointType = BravodexPointTypeEnum.FlightPoint;
            else if (ip.IsIgnored)
                this.BravodexPointType = BravodexPointTypeEnum.IgnorePoint;
            else
                this.BravodexPointType = BravodexPointTypeEnum.Default;

            // Only whether warnings exist is kept, not the warnings themselves.
            this.HasWarnings = ip.Warnings.Count > 0;

            // The position is copied, so in-place edits by tools do not reach the internal point.
            // The quaternion below is shared.
            this.XYZ = new double[3];

            for (int i = 0; i < 3; i++)
                this.XYZ[i] = ip.XYZ_LF[i];

            this.Quat = ip.Quat;
            this.Timestamp = ip.Timestamp;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BravodexPoint"/> class.
        /// </summary>
        /// <param name="xyz">The xyz.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        public BravodexPoint(double[] xyz, BravodexPointTypeEnum type = BravodexPointTypeEnum.Default, int id = 0)
        {
            // A 3-element array is stored as given and is shared with the caller. A longer array
            // is cut to its first three values, and a shorter one throws IndexOutOfRangeException.
            if (xyz.Length == 3)
                this.XYZ = xyz;
            else
                this.XYZ = new double[3] { xyz[0], xyz[1], xyz[2] };

            this.BravodexPointType = type;

            // AUTO_ID (-1) takes the ID from a new TrackSample instead of the argument.
            if (id == AUTO_ID)
            {
                TrackSample sample = new TrackSample();
                this.ID = sample.SequenceId;
                return;
            }

            this.ID = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BravodexPoint"/> class.
        /// </summary>
        /// <param name="xyz">The xyz.</param>
        /// <param name="point">The point.</param>
        public BravodexPoint(double[] xyz, BravodexPoint point)
        {
            // The same array rules as the constructor above apply. Every other field except Arc
            // comes from point.
            if (xyz.Length == 3)
                this.XYZ = xyz;
            else
                this.XYZ = new double[3] { xyz[0], xyz[1], xyz[2] };

            this.Quat = point.Quat;
            this.BravodexPointType = point.BravodexPointType;
            this.ID = point.ID;
            this.Tag = point.Tag;
            this.HasWarnings = point.HasWarnings;
            this.IsExtrapolated = point.IsExtrapolated;
            this.IsGroundPoint = point.IsGroundPoint;
            this.ToolID = point.ToolID;
            this.Timestamp = point.Timestamp;
        }

        internal BravodexPoint(BravodexPoint xyz)
        {
            // The position gets a new array, but Quat still refers to the same array as the
            // source.
            this.XYZ = new double[3] { xyz.XYZ[0], xyz.XYZ[1], xyz.XYZ[2] };
            this.Quat = xyz.Quat;
            this.BravodexPointType = xyz.BravodexPointType;
            this.ID = xyz.ID;
            this.Tag = xyz.Tag;
            this.HasWarnings = xyz.HasWarnings;
            this.IsExtrapolated = xyz.IsExtrapolated;
            this.IsGroundPoint = xyz.IsGroundPoint;
            this.ToolID = xyz.ToolID;
            this.Timestamp = xyz.Timestamp;
        }
    }

    /// <summary>
    /// Bravodex point list extensions.
    /// </summary>
    public static class BravodexPointExtensions
    {
        /// <summary>
        /// Exports the XYZ coordinates.
        /// </summary>
        /// <returns>The XYZ coordinates.</returns>
        /// <param name="points">Points.</param>
        public static List<double[]> ExportXYZ(this List<BravodexPoint> points)
        {
            List<double[]> xyz = new List<double[]>();
            foreach (BravodexPoint point in points)
            {
                // The points' own arrays are returned, so changing an exported entry moves the
                // point.
                xyz.Add(point.XYZ);
            }
            return xyz;
        }
    }
}
