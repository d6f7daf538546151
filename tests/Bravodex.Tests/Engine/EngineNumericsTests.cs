/*
 * Checks the engine's numbers directly, with no screen involved. Most tests build a result from
 * hand-placed pause points with MakeResult, which calls CalculatePoints. They then either read a
 * specific result through GetBravodexSpecificResult or change the points with AddTool, and compare
 * the outcome with geometry worked out in the test. The other tests use different inputs: a
 * synthetic recording fed through a Samples session for the filter, tagged raw readings for
 * calibration, and a bit stream built by the nested BitWriter for InflateHelper.Decompress. Small
 * helpers supply points, XY checks, corner cosines and orientations to several tests.
 */
using System.IO;
using BravaFen;
using Xunit;

namespace Bravodex.Tests.Engine
{
    public class EngineNumericsTests
    {
        /// <summary>
        /// A quaternion with no rotation, written with its scalar part first.
        /// </summary>
        private static readonly double[] NoRotation = { 1, 0, 0, 0 };

        // A finished result whose pause points sit at the given positions (one second apart)
        private static BravodexResult MakeResult(double[][] positions, double[][] quats = null)
        {
            // Results are made in polygon mode with the identity reference orientation. Every
            // point is a pause point with ID i + 1, and the merge test relies on those IDs.
            BravodexResult r = new BravodexResult();
            r.Mode = BravodexModes.Polygon;
            r.ReferenceQuat = NoRotation;
            for (int i = 0; i < positions.Length; i++)
            {
                r.InternalPoints.Add(new BravodexInternalPoint
                {
                    ID = i + 1,
                    Timestamp = i + 1,
                    IsPausePoint = true,
                    XYZ_LF = positions[i],
                    Quat = quats == null ? NoRotation : quats[i]
                });
            }
            // Points, Lengths and the other derived lists are only filled once CalculatePoints
            // runs.
            r.CalculatePoints();
            return r;
        }

        private static double[] P(double x, double y, double z = 0)
        {
            return new[] { x, y, z };
        }

        private static void AssertXY(double x, double y, BravodexPoint p, int precision = 6)
        {
            Assert.Equal(x, p.XYZ[0], precision);
            Assert.Equal(y, p.XYZ[1], precision);
        }

        [Fact]
        public void PolygonArea_IsTheOutlineArea_AndFlagsSelfCrossing()
        {
            BravodexResult square = MakeResult(new[] { P(0, 0), P(4, 0), P(4, 3), P(0, 3) });
            BravodexPolygonAreaResult area = (BravodexPolygonAreaResult)square.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
            // A 4 x 3 rectangle gives 12 with no warnings.
            Assert.Equal(12, area.Area, 9);
            Assert.Empty(area.Warnings);

            // a bow tie: segment 0-1 crosses segment 2-3
            BravodexResult bowTie = MakeResult(new[] { P(0, 0), P(2, 2), P(2, 0), P(0, 2) });
            BravodexPolygonAreaResult crossed = (BravodexPolygonAreaResult)bowTie.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
            // The crossing is reported on both segments it involves: once on the point ending
            // segment 0-1 and once on the point ending segment 2-3.
            Assert.Contains(crossed.Warnings, w => w.WarningType == BravodexWarning.BravodexWarningType.ShapeCrossover && w.PointID == bowTie.Points[1].ID);
            Assert.Contains(crossed.Warnings, w => w.WarningType == BravodexWarning.BravodexWarningType.ShapeCrossover && w.PointID == bowTie.Points[3].ID);
        }

        [Fact]
        public void PolygonArea_OnBestFitPlane_MeasuresATiltedOutlineAtFullSize()
        {
            // a 4 x 3 rectangle tilted by 30 degrees about X
            double c = System.Math.Cos(System.Math.PI / 6);
            double s = System.Math.Sin(System.Math.PI / 6);
            BravodexResult r = MakeResult(new[] { P(0, 0), P(4, 0), P(4, 3 * c, 3 * s), P(0, 3 * c, 3 * s) });
            BravodexPolygonAreaResult plan = (BravodexPolygonAreaResult)r.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
            // In the default view, the tilted side of length 3 shrinks to 3 cos 30°, so the area
            // is 12 cos 30°, about 10.39.
            Assert.Equal(12 * c, plan.Area, 6);

            r.ProjectionMode = BravodexProjection2D.ProjectionModeEnum.BestFitPlane;
            BravodexPolygonAreaResult fitted = (BravodexPolygonAreaResult)r.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
            // On the fitted plane the full 12 returns, and every point is given the same Z as the
            // first.
            Assert.Equal(12, fitted.Area, 6);
            Assert.All(r.Points, p => Assert.Equal(r.Points[0].XYZ[2], p.XYZ[2], 6));
        }

        [Fact]
        public void CircleResult_FitsTheCircleThroughTheStartPoint()
        {
            // circle of centre (2, 1) through the start point (the origin); arcs of 2.5 rad and of 3.5 rad (over half a turn)
            double radius = System.Math.Sqrt(5);
            // The start angle is the direction from the centre to the origin, so every generated
            // point lies on the circle of radius √5 through the origin.
            double start = System.Math.Atan2(-1, -2);
            foreach (int count in new[] { 6, 8 })
            {
                double[][] arc = new double[count][];
                for (int i = 0; i < arc.Length; i++)
                {
                    // The points are 0.5 rad apart, so 6 points sweep 2.5 rad and 8 points sweep
                    // 3.5 rad.
                    double a = start + i * 0.5;
                    arc[i] = P(2 + radius * System.Math.Cos(a), 1 + radius * System.Math.Sin(a));
                }
                BravodexResult r = MakeResult(arc);

                BravodexCircleResult circle = (BravodexCircleResult)r.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.Circle);

                Assert.Equal(2, circle.CentreX, 5);
                Assert.Equal(1, circle.CentreY, 5);
                Assert.Equal(radius, circle.Radius, 5);
                Assert.True(circle.Confidence > 99.9, "confidence " + circle.Confidence);
                // the arc from the first point to the last: the segment it cuts off and its height over the chord
                double sweep = (count - 1) * 0.5;
                Assert.Equal(sweep * 180 / System.Math.PI, circle.ArcAngle, 3);
                // The segment area is r²/2 (θ − sin θ) and the sagitta is r(1 − cos(θ/2)). For 6
                // points, θ = 2.5 rad, which is about 143.24°.
                Assert.Equal(radius * radius / 2 * (sweep - System.Math.Sin(sweep)), circle.SegmentArea, 3);
                Assert.Equal(radius * (1 - System.Math.Cos(sweep / 2)), circle.Sagitta, 3);
            }
        }

        [Fact]
        public void StandardFirFilter_FindsThePausePointsOfAMeasurement()
        {
            BravodexEngineOptions options = Samples.Options(BravodexModes.Polygon);
            options.FilterType = BravodexEngineOptions.FilterTypeEnum.Standard;
            // Three still spells separated by moves of 0.5 along X and 0.4 along Y.
            Samples.Recording recording = new Samples.Recording(0.02).Still(3).Move(0.5, 0, 0, 1.5).Still(3).Move(0, 0.4, 0, 1.5).Still(3);

            BravodexResult r = new Samples.Session(options).Feed(recording).Result;

            // Each still spell becomes one pause point, so there are three points and two legs,
            // whose lengths match the moves to 2 decimals.
            Assert.Equal(3, r.Points.Count);
            Assert.Equal(0.5, r.Lengths[0], 2);
            Assert.Equal(0.4, r.Lengths[1], 2);
        }

        // Bits are packed from the least significant bit of each byte; Huffman codes go most significant bit first
        private sealed class BitWriter
        {
            /// <summary>
            /// Bytes are written as soon as they fill, and also whenever raw bytes are appended
            /// straight to Stream, which must happen only right after Align.
            /// </summary>
            public readonly MemoryStream Stream = new MemoryStream();
            private int buffer;
            private int count;

            /// <summary>
            /// Writes the lowest n bits of value, lowest first.
            /// </summary>
            public void Bits(int value, int n)
            {
                for (int i = 0; i < n; i++)
                {
                    Bit((value >> i) & 1);
                }
            }

            /// <summary>
            /// Writes length bits of code, highest first.
            /// </summary>
            public void Code(int code, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    Bit((code >> i) & 1);
                }
            }

            /// <summary>
            /// Flushes a partly filled byte with zeros in its unused high bits. It does nothing
            /// when the writer is already on a byte boundary.
            /// </summary>
            public void Align()
            {
                if (count > 0)
                {
                    Stream.WriteByte((byte)buffer);
                    buffer = count = 0;
                }
            }

            private void Bit(int bit)
            {
                // count is the next free bit position in buffer, from 0 to 7.
                buffer |= bit << count;
                if (++count == 8)
                {
                    Align();
                }
            }
        }

        [Fact]
        public void Inflater_DecodesStoredFixedAndDynamicBlocks()
        {
            BitWriter w = new BitWriter();

            // stored block (type 4): length XOR 18788, then the bytes
            byte[] hello = System.Text.Encoding.ASCII.GetBytes("Hello, ");
            // Each block starts with a 1-bit final flag (0 here) followed by its 3-bit type.
            w.Bits(0, 1);
            w.Bits(4, 3);
            // The length field and the raw bytes must start on a byte boundary.
            w.Align();
            w.Bits(hello.Length ^ 18788, 16);
            w.Stream.Write(hello, 0, hello.Length);

            // fixed-code block (type 2): "abc" then a match of length 6 at distance 3
            w.Bits(0, 1);
            w.Bits(2, 3);
            foreach (char ch in "abc")
            {
                // Literals 0 to 143 have 8-bit fixed codes starting at 0x30.
                w.Code(0x30 + ch, 8);
            }
            w.Code(260 - 256, 7);   // length symbol 260 = length 6
            w.Code(2, 5);           // distance symbol 2 = distance 3
            // The match copies the last 3 bytes twice, so "abc" becomes "abcabcabc".
            w.Code(0, 7);           // end of block

            // dynamic block (type 6): 'x' has a 1-bit code, 'y' and end of block 2-bit codes
            w.Bits(1, 1);
            w.Bits(6, 3);
            w.Bits(0, 5);           // 257 literal/length codes
            w.Bits(0, 5);           // 1 distance code
            w.Bits(15, 4);          // 19 code length codes
            foreach (int symbol in new[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 })
            {
                // Each code-length code's own length is written in the fixed order above. Only 18
                // (1 bit), 1 (2 bits), 2 and 17 (3 bits each) get non-zero lengths.
                w.Bits(symbol == 18 ? 1 : symbol == 1 ? 2 : symbol == 2 || symbol == 17 ? 3 : 0, 3);
            }
            // code length codes: 18 -> 0, 1 -> 10, 2 -> 110, 17 -> 111 (unused)
            w.Code(0, 1); w.Bits(120 - 11, 7);  // symbols 0..119 unused
            w.Code(2, 2);                       // 'x' (120): length 1
            w.Code(6, 3);                       // 'y' (121): length 2
            // 123 + 11 = 134 zeros, which covers symbols 122 to 255.
            w.Code(0, 1); w.Bits(134 - 11, 7);  // 122..255 unused
            w.Code(6, 3);                       // end of block: length 2
            w.Code(2, 2);                       // distance 0: length 1
            // Literal codes: x (length 1) is 0; y and end of block (length 2) are 10 and 11 in
            // symbol order.
            w.Code(0, 1);                       // x
            w.Code(2, 2);                       // y
            w.Code(0, 1);                       // x
            w.Code(3, 2);                       // end of block
            w.Align();

            w.Stream.Position = 0;
            MemoryStream output = new MemoryStream();
            InflateHelper.Decompress(w.Stream, output);

            // Together the three blocks give "Hello, " + "abcabcabc" + "xyx".
            Assert.Equal("Hello, abcabcabcxyx", System.Text.Encoding.ASCII.GetString(output.ToArray()));
        }

        [Fact]
        public void CalibrationResult_FromSixFaces_GivesScaleAndBias()
        {
            double[] bias = { 0.1, -0.2, 0.3 };
            double[] scale = { 1.02, 0.98, 1.01 };
            BravodexResult r = new BravodexResult();
            r.AuxValueOne = 45;
            r.AuxValueTwo = 100;
            // The gravity magnitude used by the engine for these two aux values.
            double g = RotationMath.Norm(RotationMath.GravityAt(45, 100));
            for (int tag = 1; tag <= 6; tag++)
            {
                // Tags 1 and 2 load axis 0, tags 3 and 4 load axis 1, and tags 5 and 6 load axis
                // 2. Odd tags read +g and even tags read −g, each divided by that axis's scale and
                // added to the bias. For example, tag 1 reads x = 0.1 + g/1.02.
                int axis = (tag - 1) / 2;
                double[] raw = (double[])bias.Clone();
                raw[axis] += (tag % 2 == 1 ? g : -g) / scale[axis];
                r.InternalPoints.Add(new BravodexInternalPoint { ID = tag, Tag = tag, XYZ_RawPreHS = raw });
            }

            BravodexCalibrationResult cal = (BravodexCalibrationResult)r.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.Calibration);

            // The 12 values are a 3 x 3 matrix with the scales on its diagonal, followed by the
            // three biases.
            double[] expected = { scale[0], 0, 0, 0, scale[1], 0, 0, 0, scale[2], bias[0], bias[1], bias[2] };
            Assert.Equal(12, cal.CalAccel.Length);
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(expected[i], cal.CalAccel[i], 9);
            }
        }

        [Fact]
        public void MergePointsTool_JoinsTheEnds_AndSpreadsTheErrorAlongThePath()
        {
            BravodexResult r = MakeResult(new[] { P(0, 0), P(4, 0), P(4, 3), P(0, 3), P(0.1, 0.2) });
            // The path runs 4 + 3 + 4 + √(0.1² + 2.8²), which is about 13.80, ending 0.1 in X and
            // 0.2 in Y away from the start.
            double total = 4 + 3 + 4 + System.Math.Sqrt(0.1 * 0.1 + 2.8 * 2.8);
            BravodexMergePointsTool merge = new BravodexMergePointsTool(r.Points[0], r.Points[4]);

            r.AddTool(merge);

            AssertXY(0, 0, r.Points[4]);
            Assert.Equal(0, r.LastLegLength, 9);
            // Each point moves back by the end's offset times its share of the path walked so far:
            // 4/total at point 1 and 7/total at point 2.
            AssertXY(4 - 0.1 * 4 / total, -0.2 * 4 / total, r.Points[1]);
            AssertXY(4 - 0.1 * 7 / total, 3 - 0.2 * 7 / total, r.Points[2]);

            // The tool's text description must parse back to the same pair of point IDs and give
            // the same description again.
            BravodexMergePointsTool parsed = BravodexTool.ParseTool(merge.GetDescription(), r) as BravodexMergePointsTool;
            Assert.NotNull(parsed);
            Assert.Equal(1, parsed.PointPairs[0].Item1.ID);
            Assert.Equal(5, parsed.PointPairs[0].Item2.ID);
            Assert.Equal(merge.GetDescription(), parsed.GetDescription());
        }

        /// <summary>
        /// Cosine of the turn at point i, taken in plan with Z dropped. Zero means a right-angle
        /// corner.
        /// </summary>
        private static double CornerCosine(BravodexResult r, int i)
        {
            double[] a = RotationMath.SubtractVectors(r.Points[i].XYZ, r.Points[i - 1].XYZ);
            double[] b = RotationMath.SubtractVectors(r.Points[i + 1].XYZ, r.Points[i].XYZ);
            a[2] = 0;
            b[2] = 0;
            return RotationMath.DotProduct(a, b) / (RotationMath.Norm(a) * RotationMath.Norm(b));
        }

        // a 4 x 3 room walked with corners of 92 and 88 degrees, ending near the start
        private static double[][] SkewedRoom()
        {
            // t is tan 2°, so shifting the far wall by 3t in X tilts the side walls by 2°.
            double t = System.Math.Tan(2 * System.Math.PI / 180);
            return new[] { P(0, 0), P(4, 0), P(4 - 3 * t, 3), P(-3 * t, 3), P(0.05, 0.08) };
        }

        [Fact]
        public void SquareUpTool_MakesTheCornersRightAngles()
        {
            BravodexResult r = MakeResult(SkewedRoom());
            // At corner 1 the cosine is about −tan 2°, or −0.035, which is beyond the 0.03 used
            // here.
            Assert.True(System.Math.Abs(CornerCosine(r, 1)) > 0.03);

            r.AddTool(new BravodexSquareUpTool(5));

            for (int i = 1; i < r.Points.Count - 1; i++)
            {
                Assert.Equal(0, CornerCosine(r, i), 6);
            }
        }

        [Fact]
        public void SquareUpWithMerge_RunsAsSJS_SquareAndClosed()
        {
            BravodexResult r = MakeResult(SkewedRoom());

            r.AddTool(new BravodexMergePointsTool(r.Points[0], r.Points[4]));
            r.AddTool(new BravodexSquareUpTool(5));

            // With the ends joined and the corners squared, the closing leg must have no length,
            // and every corner must be right to 3 decimals.
            Assert.Equal(0, r.LastLegLength, 6);
            for (int i = 1; i < r.Points.Count - 1; i++)
            {
                Assert.Equal(0, CornerCosine(r, i), 3);
            }
        }

        // orientation whose Z axis points horizontally at the given heading (the normal of the wall touched)
        private static double[] Facing(double degrees)
        {
            double a = degrees * System.Math.PI / 180;
            double h = System.Math.Sqrt(0.5);
            // A unit quaternion, since h² + h²(sin² + cos²) = 1, turning 90° about the horizontal
            // axis (−sin a, cos a, 0).
            return new[] { h, -h * System.Math.Sin(a), h * System.Math.Cos(a), 0 };
        }

        [Fact]
        public void WallExtrapolationTool_ReplacesWallPointsByTheRoomCorners()
        {
            double[][] positions =
            {
                P(0.5, 0), P(2, 0), P(3.5, 0),
                P(4, 0.5), P(4, 1.5), P(4, 2.5),
                P(3.5, 3), P(2, 3), P(0.5, 3),
                P(0, 2.5), P(0, 1.5), P(0, 0.5)
            };
            double[][] quats = new double[positions.Length][];
            for (int i = 0; i < quats.Length; i++)
            {
                // Three touches per wall, at headings −90, 0, 90 and 180 for the walls y = 0, x =
                // 4, y = 3 and x = 0.
                quats[i] = Facing(new[] { -90, 0, 90, 180 }[i / 3]);
            }
            BravodexResult r = MakeResult(positions, quats);

            r.AddTool(new BravodexWallExtrapolationTool());

            // The four corners are closed back at the start, so there are five points.
            double[][] corners = { P(0, 0), P(4, 0), P(4, 3), P(0, 3), P(0, 0) };
            Assert.Equal(corners.Length, r.Points.Count);
            for (int i = 0; i < corners.Length; i++)
            {
                AssertXY(corners[i][0], corners[i][1], r.Points[i]);
                Assert.True(r.Points[i].IsExtrapolated);
            }
            // All 12 wall touches are kept only as ignored points.
            Assert.Equal(12, r.IgnorePoints.Count);

            // no wall touched (the module laid flat on the floor): the tool fails and leaves the points as they were
            BravodexResult floor = MakeResult(new[] { P(0, 0), P(4, 0), P(4, 3), P(0, 3) });
            floor.AddTool(new BravodexWallExtrapolationTool());
            Assert.Equal(4, floor.Points.Count);
            Assert.All(floor.Points, p => Assert.Equal(BravodexPoint.BravodexPointTypeEnum.Default, p.BravodexPointType));
        }

        [Fact]
        public void CornerExtrapolationTool_PutsTheCornerWhereTheNeighbouringLinesMeet()
        {
            // The chamfer from (3,0) to (4,1) sits between the lines y = 0 and x = 4.
            BravodexResult r = MakeResult(new[] { P(0, 0), P(3, 0), P(4, 1), P(4, 3), P(0, 3) });
            BravodexCornerExtrapolationTool corner = new BravodexCornerExtrapolationTool(r.Points[1], r.Points[2], r);

            r.AddTool(corner);

            // Its two points become the one corner (4,0), so five points become four, with the
            // tool's ID on the corner.
            Assert.Equal(4, r.Points.Count);
            AssertXY(4, 0, r.Points[1]);
            Assert.True(r.Points[1].IsExtrapolated);
            Assert.Equal(corner.InstanceId, r.Points[1].ToolID);
            BravodexPolygonAreaResult area = (BravodexPolygonAreaResult)r.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.PolygonArea);
            Assert.Equal(12, area.Area, 9);

            // Removing the tool by that ID brings back the five original points.
            r.RemoveToolWithID(r.Points[1].ToolID);
            Assert.Equal(5, r.Points.Count);
            AssertXY(3, 0, r.Points[1]);
        }

        [Fact]
        public void SnapXYTool_AlignsEveryLegWithTheAxes_KeepingItsLength()
        {
            BravodexResult r = MakeResult(new[] { P(0, 0), P(4, 0), P(4.1, 3, 0.5), P(0.2, 3.1, 0.5) });
            double[] lengths = r.Lengths.ToArray();

            r.AddTool(new BravodexSnapXYTool());

            AssertXY(4, 0, r.Points[1]);
            // Each leg is laid along an axis at its original 3D length: the second leg along +Y
            // and the third along −X. Z is not changed.
            AssertXY(4, lengths[1], r.Points[2]);
            AssertXY(4 - lengths[2], lengths[1], r.Points[3]);
            Assert.Equal(0.5, r.Points[2].XYZ[2], 9);
        }
    }
}
