/*
 * Replaces a run of measured points with extrapolated corner points along straight walls.
 * Calculate turns each point's quaternion into a direction (Arc) and groups consecutive points
 * whose horizontal direction stays within RangeAngle of a running mean into WallSegment objects.
 * It bridges near reversals and sets each interior segment's StartLine and EndLine from its
 * neighbours. ClassifyClosure then decides how the two ends of the chain meet, and for case 1
 * CorrectWallChain first spreads the net yaw and position offset along the points. All original
 * points then move to the ignore lists, and one new point per segment start plus the final end
 * becomes the result; any exception puts back the lists saved at the start.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    public class BravodexWallExtrapolationTool : BravodexTool
    {
        private const int ToolCode = 100;
        private const double DefaultRangeAngle = 5;
        private const double DefaultRangePerpDistance = 0.05;

        internal override int GetToolCode()
        {
            return ToolCode;
        }

        /// <summary>
        /// Largest angle, in degrees, between a point's horizontal direction and a segment's mean
        /// for the point to join that segment; ClassifyClosure doubles it as its angle tolerance.
        /// </summary>
        internal double RangeAngle = 5; //degree
        internal double RangePerpDistance = 0.05;

        public BravodexWallExtrapolationTool(double rangeAngle = 5, double rangePerpDistance = 0.05)
        {
            this.RangeAngle = rangeAngle;
            this.RangePerpDistance = rangePerpDistance;
        }
        internal override string GetDescription()
        {
            return String.Format("WallExtrapolationTool:{0},{1}", RangeAngle, RangePerpDistance);
        }
        /// <summary>
        /// Expects exactly three tokens: index 0 is not read, index 1 is the angle and index 2 the
        /// distance, both parsed with double.TryParse in the current culture. Any other count or a
        /// failed parse gives null, so callers must check the result.
        /// </summary>
        internal static BravodexWallExtrapolationTool ParseArgs(string[] dataString)
        {
            if (dataString.Length == 3)
            {
                if (double.TryParse(dataString[1], out double parseRangeAngle)
                 && double.TryParse(dataString[2], out double parseRangePerpDistance))
                {
                    return new BravodexWallExtrapolationTool(parseRangeAngle, parseRangePerpDistance);
                }
            }
            return null;
        }

        /// <summary>
        /// Works on result in place. Points are handled in list order and cumLength sums the
        /// distances between consecutive ones, so every segment is a contiguous run of that order.
        /// </summary>
        public override void Calculate(BravodexResult result)
        {
            // Results flagged as flight points are left untouched.
            if (result.FlagFlightPoints) return;

            // the points as they were, given back when the calculation fails
            List<BravodexPoint> points = result.Points.ConvertAll(p => new BravodexPoint(p));
            // The catch block puts these lists back. Points2D and IgnorePoints2D are copied as new
            // lists holding the same objects, so changes made to those objects before a failure
            // remain visible.
            List<BravodexPoint> ignorePoints = result.IgnorePoints.ConvertAll(p => new BravodexPoint(p));
            List<BravodexPoint> points2D = new List<BravodexPoint>(result.Points2D);
            List<BravodexPoint> ignorePoints2D = new List<BravodexPoint>(result.IgnorePoints2D);

            try
            {
                // Console trace only; nothing below reads what is printed.
                Console.WriteLine("points, ignorePoints, toRef");
                Console.WriteLine(StringDecryptor.GetString(14770), result.Points.Count);
                Console.WriteLine(StringDecryptor.GetString(14790), result.IgnorePoints.Count);
                Console.WriteLine(StringDecryptor.GetString(14800), result.Points2D.Count);
                Console.WriteLine(StringDecryptor.GetString(14822), result.IgnorePoints2D.Count);
                Console.WriteLine();
                // ReferenceQuat is only logged here.
                double[] wor = result.ReferenceQuat;
                Console.WriteLine("{0}, {1}, 0, {2}, {3}, 0", wor[0], wor[1], wor[2], wor[3]);
                Console.WriteLine();

                //各点クオータニオンの計算
                double[] up = new double[] { 0, 0, 1 };



                // lines holds the segments in path order; line is the segment currently being
                // grown.
                List<WallSegment> lines = new List<WallSegment>();
                WallSegment line = null;
                double cumLength = 0;
                BravodexPoint prevPoint = null;
                double[] prevQvec = null;

                foreach (BravodexPoint pt in result.Points)
                {
                    // Arc is the unit vector the point's rotation carries the vertical axis to;
                    // the segment tests below compare only its x and y parts.
                    double[] q2 = RotationMath.Normalize(RotationMath.RotateVector(up, pt.Quat, false));
                    pt.Arc = q2;
                    double deg = 0;
                    // prevQvec is set only for the first point, so deg is each point's yaw
                    // relative to the first point; it is used only in the log line.
                    if (prevQvec != null)
                    {
                        deg = RotationMath.YawDifference(q2, prevQvec);
                    }
                    else
                    {
                        prevQvec = q2;
                    }

                    Console.Write(StringDecryptor.GetString(14630),
                        pt.ID, pt.XYZ[0], pt.XYZ[1], pt.XYZ[2],
                        pt.Quat[0], pt.Quat[1], pt.Quat[2], pt.Quat[3],
                        q2[0], q2[1], q2[2], deg * 180 / Math.PI);

                    // cumLength starts at 0 on the first point and then adds each 3D step, e.g.
                    // steps of 1.0 and 0.5 give 1.5 at the third point.
                    if (prevPoint == null)
                    {
                        cumLength = 0;
                    }
                    else
                    {
                        cumLength += RotationMath.Norm(RotationMath.SubtractVectors(prevPoint.XYZ, pt.XYZ));
                    }
                    prevPoint = pt;
                    // An Arc with |z| above 0.7 points mostly up or down and gives no wall
                    // direction. Such a point is marked IgnorePoint and joins no segment, while
                    // the current segment stays open, so points on either side of it can still
                    // fall into one segment.
                    if (Math.Abs(q2[2]) > 0.7)
                    {
                        Console.WriteLine(",{0} is ignorePoint!", pt.ID);
                        pt.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
                    }
                    else if (line == null)
                    {
                        Console.WriteLine(StringDecryptor.GetString(14054));
                        line = new WallSegment();
                        line.AddPoint(pt);
                        // Only the first segment is IsFirst, which makes its MeanDirection the
                        // first point's Arc instead of an average.
                        line.IsFirst = true;
                        lines.Add(line);
                    }
                    else
                    {
                        // MatchesPoint runs with its default distance bound of double.MaxValue, so
                        // for any positive cumLength only the angle test can reject the point. A
                        // rejected point starts a new segment.
                        if (!line.MatchesPoint(pt, cumLength, RangeAngle))
                        {
                            Console.WriteLine(StringDecryptor.GetString(14059));
                            line = new WallSegment();
                            line.AddPoint(pt);
                            lines.Add(line);
                        }
                        else
                        {
                            Console.WriteLine(StringDecryptor.GetString(14076));
                            line.AddPoint(pt);
                        }
                    }
                }
                Console.WriteLine();
                Console.WriteLine("Construct lines!! Start Calculation~~~");
                Console.WriteLine();
                foreach (WallSegment wl in lines)
                {
                    Console.WriteLine("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                        wl.Centroid[0], wl.Centroid[1], wl.Centroid[2],
                        wl.MeanDirection[0], wl.MeanDirection[1], wl.MeanDirection[2],
                        wl.Heading[0], wl.Heading[1], wl.Heading[2]);
                }

                //点のつなぎ目で角度が170°を超えた場合の処置
                for (int i = 1; i < lines.Count; i++)
                {
                    // Consecutive segments whose mean directions differ by more than 170 degrees
                    // get a Bridge segment inserted between them, e.g. means (1,0,0) and
                    // (-1,0.05,0), about 177 degrees apart. The extra i++ steps past the inserted
                    // bridge so it is not compared with its own neighbours.
                    if (Math.Abs(lines[i].AngleTo(lines[i - 1])) > 170)
                    {
                        Console.WriteLine("--------over 170!! search using xalc");
                        WallSegment extraLocalLine = WallSegment.Bridge(lines[i - 1], lines[i]);
                        lines.Insert(i, extraLocalLine);
                        i++;
                    }
                }
                // Only interior segments get StartLine and EndLine here, since each needs a
                // neighbour on both sides. The first and last segments stay unset until the
                // closure case is handled, and until then their SegmentLength is 0.
                for (int i = 1; i < lines.Count - 1; i++)
                {
                    lines[i].LinkNeighbours(lines[i - 1], lines[i + 1]);
                }

                // With fewer than two segments ClassifyClosure indexes past the list; the
                // exception is caught below and the input is restored.
                int caseNumber = ClassifyClosure(lines);
                Console.WriteLine("judgeRoundOrLinear:{0}", caseNumber);

                // Case -1 means the first and last segments differ by 160 degrees or more. The
                // chain is closed with a bridge from the last segment back to the first, the old
                // last segment is relinked to it, and processing continues as case 0.
                if (caseNumber == -1)
                {
                    WallSegment tempLine = WallSegment.Bridge(lines.Last(), lines.First());
                    lines.Add(tempLine);
                    lines[lines.Count - 2].LinkNeighbours(lines[lines.Count - 3], tempLine);
                    caseNumber = 0;
                }

                //後処理の隅の方を拾って修正する。
                Console.WriteLine();
                // Cases 0 and 2 treat the chain as a loop by linking the first and last segments
                // to each other. Case 1 instead adjusts the points, sets the first segment's ends
                // and drops the last segment in CorrectWallChain.
                switch (caseNumber)
                {
                    case 0:
                        lines[0].LinkNeighbours(lines.Last(), lines[1]);
                        lines.Last().LinkNeighbours(lines[lines.Count - 2], lines[0]);
                        break;
                    case 1:
                        CorrectWallChain(lines, result);
                        break;
                    case 2:
                        lines[0].LinkNeighbours(lines.Last(), lines[1]);
                        lines.Last().LinkNeighbours(lines[lines.Count - 2], lines[0]);
                        break;
                }

                // From here the original points leave the result: each is marked IgnorePoint, and
                // all of them are placed ahead of the existing ignore entries in their current
                // order.
                foreach (BravodexPoint pt in result.Points)
                {
                    pt.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
                }
                result.IgnorePoints.InsertRange(0, result.Points);
                result.IgnorePoints2D.InsertRange(0, result.Points2D);
                result.Points.Clear();
                result.Points2D.Clear();

                // One extrapolated point is made per segment at its StartLine and stamped with
                // that segment's latest timestamp; with n segments the result holds n + 1 points,
                // counting the closing point below.
                for (int i = 0; i < lines.Count; i++)
                {
                    BravodexPoint pt = new BravodexPoint(lines[i].StartLine, BravodexPoint.BravodexPointTypeEnum.Default, BravodexPoint.AUTO_ID);
                    pt.IsExtrapolated = true;//外挿された点
                    pt.ToolID = InstanceId;
                    pt.Timestamp = lines[i].LatestTimestamp;

                    // YawDifference returns radians (other calls multiply by 180/PI before
                    // logging), so mean_deg holds radians, the same unit EulerToQuaternion
                    // receives in CorrectWallChain. The orientation is yaw only, relative to the
                    // first segment's mean direction.
                    double mean_deg = RotationMath.YawDifference(lines[0].MeanDirection, lines[i].MeanDirection);
                    pt.Quat = RotationMath.EulerToQuaternion(new double[] { mean_deg, 0, 0 });
                    result.Points.Add(pt);
                    result.Points2D.Add(pt);

                    Console.WriteLine("add extraPolatePoint Line{0},{1},{2}", pt.XYZ[0], pt.XYZ[1], pt.XYZ[2]);
                }

                // The last segment's EndLine ends the polyline; in cases 0 and 2 it was derived
                // from the last and first segments' centroids and headings.
                BravodexPoint ptLast = new BravodexPoint(lines[lines.Count - 1].EndLine, BravodexPoint.BravodexPointTypeEnum.Default, BravodexPoint.AUTO_ID);
                ptLast.IsExtrapolated = true;//外挿された点
                ptLast.ToolID = InstanceId;
                ptLast.Timestamp = lines[lines.Count - 1].LatestTimestamp; // ラインの終了時刻

                double lastMeanDeg = RotationMath.YawDifference(lines[0].MeanDirection, lines.Last().MeanDirection);
                ptLast.Quat = RotationMath.EulerToQuaternion(new double[] { lastMeanDeg, 0, 0 });
                result.Points.Add(ptLast);
                result.Points2D.Add(ptLast);

                Console.WriteLine("add extraPolatePoint Line{0},{1},{2}", ptLast.XYZ[0], ptLast.XYZ[1], ptLast.XYZ[2]);

                Console.WriteLine();
                Console.WriteLine(StringDecryptor.GetString(14770), result.Points.Count);
                Console.WriteLine(StringDecryptor.GetString(14790), result.IgnorePoints.Count);
                Console.WriteLine(StringDecryptor.GetString(14800), result.Points2D.Count);
                Console.WriteLine(StringDecryptor.GetString(14822), result.IgnorePoints2D.Count);
            }
            catch (Exception)
            {
                result.Points = points;
                result.IgnorePoints = ignorePoints;
                result.Points2D = points2D;
                result.IgnorePoints2D = ignorePoints2D;
            }
        }

        /// <summary>
        /// Returns 2 when the second segment runs like the last, the first runs like the
        /// second-to-last, and their ends are close. It returns 1 when the first and last segments
        /// are aligned, 0 when they differ by less than 160 degrees, and -1 otherwise. Angle
        /// tolerances are 2*RangeAngle and distance tolerances are 5% of the summed segment
        /// lengths.
        /// </summary>
        internal int ClassifyClosure(List<WallSegment> lines)
        {
            // Only segments with both StartLine and EndLine set add length, so at this point the
            // first and last add nothing. Example: interior lengths 4, 3 and 5 give 12, making the
            // distance tolerance 0.6.
            double totalLength = 0;
            foreach (WallSegment wl in lines)
            {
                totalLength += wl.SegmentLength;
            }

            // Case 2 reads StartLine of lines[1] and EndLine of lines[Count-2], so both must have
            // been linked as interior segments.
            double endAngle = lines[1].AngleTo(lines.Last());
            double closingAngle = lines[0].AngleTo(lines[lines.Count - 2]);
            double gapDist = RotationMath.Norm(RotationMath.SubtractVectors(lines[1].StartLine, lines[lines.Count - 2].EndLine));

            if (Math.Abs(endAngle) < RangeAngle * 2
                && Math.Abs(closingAngle) < RangeAngle * 2
                && gapDist < totalLength * 0.05)
            {
                return 2;
            }

            // Case 1: the Headings of the first and last segments agree within 2*RangeAngle and
            // their horizontal centroid offset, as measured by IsAligned, is below 5% of the total
            // length.
            if (lines[0].IsAligned(lines.Last(), RangeAngle * 2, totalLength * 0.05))
            {
                return 1;
            }
            // Below 160 degrees gives case 0; anything from 160 to 180 degrees falls through to
            // -1.
            if (Math.Abs(lines[0].AngleTo(lines.Last())) < 160)
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Logs next's position and Arc together with the yaw from prev.Arc to next.Arc in degrees;
        /// both Arcs must already be set.
        /// </summary>
        internal void LogAngle(BravodexPoint prev, BravodexPoint next, string Type)
        {
            double prev2last = RotationMath.YawDifference(prev.Arc, next.Arc) * 180 / Math.PI;
            Console.WriteLine(StringDecryptor.GetString(14334),
                Type, next.XYZ[0], next.XYZ[1], next.XYZ[2], next.Arc[0], next.Arc[1], next.Arc[2], prev2last);
        }

        /// <summary>
        /// 最後の方の処理
        /// </summary>
        /// <param name="lines">適用元のライン情報</param>
        /// <param name="prev">外挿元のライン情報</param>
        internal void CorrectWallChain(List<WallSegment> lines, BravodexResult prev)
        {
            // Runs in case 1 while result still holds the original points. It removes the net yaw
            // between the first segment's first point and the last segment's end, spreading it
            // over the points in proportion to each one's turn. It then shifts positions along the
            // path by a growing fraction of an offset, sets the first segment's ends, and drops
            // the last segment.
            Console.WriteLine(StringDecryptor.GetString(14144));
            BravodexPoint firstPoint = lines.First().Points.First();
            // endPoint belongs to no list; it only carries the last segment's centroid, mean
            // direction and final timestamp for the time window and the log lines.
            BravodexPoint endPoint = new BravodexPoint();
            endPoint.XYZ = lines.Last().Centroid;
            endPoint.Arc = lines.Last().MeanDirection;
            endPoint.Timestamp = lines.Last().Points.Last().Timestamp;
            this.LogAngle(firstPoint, firstPoint, "first");
            this.LogAngle(firstPoint, endPoint, "last");
            this.LogAngle(firstPoint, lines.Last().Points.Last(), "last - 1");

            List<BravodexPoint> ptAll = new List<BravodexPoint>();
            // ptAll holds the same objects as result and the segments, so every change below also
            // moves the segments' points and therefore their Centroid.
            ptAll.AddRange(prev.Points);
            ptAll.AddRange(prev.IgnorePoints);
            // Sorting by Timestamp puts points from both lists into time order. The filter keeps
            // only Default points inside the window, which drops those marked IgnorePoint in
            // Calculate.
            ptAll.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));

            List<BravodexPoint> balanceTargets = ptAll.FindAll(x => x.Timestamp >= firstPoint.Timestamp
                && x.Timestamp <= endPoint.Timestamp
                && x.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);

            // radius[i] is the absolute yaw step in degrees from target i-1 to target i, with
            // radius[0] = 0, and radiusTotal is their sum. radTotalDeg is the signed net yaw from
            // the first target to the last. If there are no targets, balanceTargets[0] throws and
            // Calculate's catch handles it.
            List<double> radius = new List<double>();

            double radiusTotal = 0;
            radius.Add(0);
            for (int i = 1; i < balanceTargets.Count; i++)
            {
                double diffRad = RotationMath.YawDifference(balanceTargets[i - 1].Arc, balanceTargets[i].Arc) * 180 / Math.PI;
                radiusTotal += Math.Abs(diffRad);
                radius.Add(Math.Abs(diffRad));
            }
            double radTotalDeg = RotationMath.YawDifference(balanceTargets[0].Arc, balanceTargets.Last().Arc) * 180 / Math.PI;
            Console.WriteLine("radTotalDeg_201D {0}", radTotalDeg);

            //回転させる
            for (int i = 1; i < balanceTargets.Count - 1; i++)
            {
                double[] start = balanceTargets[i].XYZ;

                // Each target's share of the net yaw is proportional to its own turn. Example:
                // steps of 92 and 88 degrees give radiusTotal 180; with a net yaw of 4, the middle
                // target gets 4*92/180 ≈ 2.04 and the last gets 4*88/180 ≈ 1.96, together the full
                // 4.
                double radRot = radTotalDeg * radius[i] / radiusTotal;
                double[] qrot = RotationMath.EulerToQuaternion(new double[] { radRot * Math.PI / 180, 0, 0 });
                double[] qrot_inv = RotationMath.Conjugate(qrot);
                // Pre-multiplying by the conjugate turns this target back by radRot. Every later
                // target is turned the same way and its position swung about this target's
                // position, so the path from here onward keeps its shape.
                balanceTargets[i].Quat = RotationMath.Multiply(qrot_inv, balanceTargets[i].Quat);
                for (int j = i + 1; j < balanceTargets.Count; j++)
                {
                    double[] rotated = RotationMath.AddVectors(RotationMath.RotateVector(RotationMath.SubtractVectors(balanceTargets[j].XYZ, start), qrot, true), start);
                    balanceTargets[j].XYZ = rotated;
                    balanceTargets[j].Quat = RotationMath.Multiply(qrot_inv, balanceTargets[j].Quat);
                }
            }

            // The last target has no later points to swing, so only its orientation takes its own
            // share here; added to the shares it received in the inner loop, its total equals
            // radTotalDeg.
            double radRot_last = radTotalDeg * radius.Last() / radiusTotal;
            double[] qrot_last = RotationMath.EulerToQuaternion(new double[] { radRot_last * Math.PI / 180, 0, 0 });
            double[] qrot_inv_last = RotationMath.Conjugate(qrot_last);
            balanceTargets.Last().Quat = RotationMath.Multiply(qrot_inv_last, balanceTargets.Last().Quat);

            // Arc is recomputed from the new quaternions, starting at index 1 because the first
            // target is never turned. RefreshSamples and UpdateHeading then carry the new Arcs
            // into each segment's Directions and Heading; without this, MeanDirection would still
            // use the old Arc arrays.
            for (int i = 1; i < balanceTargets.Count; i++)
            {
                balanceTargets[i].Arc = RotationMath.Normalize(RotationMath.RotateVector(WallSegment.UpVector, balanceTargets[i].Quat, false));
            }

            foreach (WallSegment wl in lines)
            {
                wl.RefreshSamples();
                wl.UpdateHeading();
            }

            Console.WriteLine(StringDecryptor.GetString(13449), lines[0].Centroid[0], lines[0].Centroid[1], lines[0].Centroid[2]);
            Console.WriteLine(StringDecryptor.GetString(13492), lines.Last().Centroid[0], lines.Last().Centroid[1], lines.Last().Centroid[2]);
            // axis is the offset to be removed: the horizontal centroid difference from the first
            // segment to the last, combined with the last segment's MeanDirection through
            // MultiplyElementwise.
            double[] deltaPos = RotationMath.SubtractVectors(lines.Last().Centroid, lines[0].Centroid);
            deltaPos[2] = 0;
            double[] axis = RotationMath.MultiplyElementwise(deltaPos, lines.Last().MeanDirection);
            Console.WriteLine(StringDecryptor.GetString(13523), axis[0], axis[1], axis[2]);

            // awayFromBody runs from the second segment's first point up to, but not including,
            // the last segment's first point; onBody is everything from there on. Both come from
            // ptAll without a type filter, so ignored points move too.
            List<BravodexPoint> awayFromBody = ptAll.FindAll(x => x.Timestamp >= lines[1].Points[0].Timestamp
            && x.Timestamp < lines.Last().Points[0].Timestamp);

            List<BravodexPoint> onBody = ptAll.FindAll(x => x.Timestamp >= lines.Last().Points[0].Timestamp);

            // deltaXYDist[i] is the 3D path length from the first segment's centroid through the
            // away points up to point i, and dist finally adds the step to the last segment's
            // centroid. With steps 0.5 and 0.5 and a closing step of 1.0, dist is 2.0, so the
            // first away point moves by a quarter of axis.
            List<double> deltaXYDist = new List<double>();
            double[] prev_ = lines[0].Centroid;
            double dist = 0;
            foreach (BravodexPoint p in awayFromBody)
            {
                dist += RotationMath.Norm(RotationMath.SubtractVectors(p.XYZ, prev_));
                deltaXYDist.Add(dist);
                prev_ = p.XYZ;
            }
            dist += RotationMath.Norm(RotationMath.SubtractVectors(lines.Last().Centroid, prev_));

            for (int i = 0; i < awayFromBody.Count; i++)
            {
                double distRate = deltaXYDist[i] / dist;
                for (int j = 0; j < 3; j++)
                {
                    awayFromBody[i].XYZ[j] -= axis[j] * distRate;
                }
            }

            // Points on and after the last segment take the whole offset, so that stretch moves
            // rigidly.
            foreach (BravodexPoint p in onBody)
            {
                for (int j = 0; j < 3; j++)
                {
                    p.XYZ[j] -= axis[j];
                }
            }

            Console.WriteLine(StringDecryptor.GetString(13449), lines[0].Centroid[0], lines[0].Centroid[1], lines[0].Centroid[2]);
            Console.WriteLine(StringDecryptor.GetString(13492), lines.Last().Centroid[0], lines.Last().Centroid[1], lines.Last().Centroid[2]);
            // The offset is measured again after the shift and only written to the console.
            double[] deltaPos_ = RotationMath.SubtractVectors(lines.Last().Centroid, lines[0].Centroid);
            deltaPos_[2] = 0;
            axis = RotationMath.MultiplyElementwise(deltaPos_, lines.Last().MeanDirection);
            Console.WriteLine(StringDecryptor.GetString(13564), axis[0], axis[1], axis[2]);

            // Positions changed, so the segments are refreshed again before their ends are
            // rebuilt.
            foreach (WallSegment wl in lines)
            {
                wl.RefreshSamples();
                wl.UpdateHeading();
            }

            //最終直線の位置補正
            for (int i = 1; i < lines.Count - 1; i++)
            {
                // Interior ends are rebuilt from the moved centroids, and lines[0] takes its
                // EndLine from lines[1]'s new StartLine.
                lines[i].LinkNeighbours(lines[i - 1], lines[i + 1]);
            }
            lines[0].EndLine = lines[1].StartLine;

            // The first segment's StartLine comes from the x and y values of its own centroid and
            // heading and those of the second-to-last segment, with z left at 0. The
            // second-to-last is used because the last segment is removed below.
            double[] firstCenter = new double[3];
            double[] lastCenter = new double[3];
            double[] firstHeading = new double[3];
            double[] lastHeading = new double[3];
            for (int i = 0; i < 2; i++)
            {
                firstCenter[i] = lines[0].Centroid[i];
                lastCenter[i] = lines[lines.Count - 2].Centroid[i];
                firstHeading[i] = lines[0].Heading[i];
                lastHeading[i] = lines[lines.Count - 2].Heading[i];
            }
            lines[0].StartLine = PointGeometry.ComputeSnapPoint(firstCenter, firstHeading, lastCenter, lastHeading);

            // Net yaw between the first and last segments after the adjustment, logged only.
            radTotalDeg = RotationMath.YawDifference(lines.First().MeanDirection, lines.Last().MeanDirection) * 180 / Math.PI;
            Console.WriteLine(StringDecryptor.GetString(13351), radTotalDeg);

            // Removing the last segment changes the caller's list, which Calculate then uses to
            // build the output points.
            lines.RemoveAt(lines.Count - 1);
        }

        /// <summary>
        /// Holds a run of points along one wall. AddPoint and RefreshSamples keep Points and
        /// Directions in step, but a Bridge segment holds two points and one averaged direction.
        /// Centroid, MeanDirection, LatestTimestamp and SegmentLength are recomputed on every read,
        /// while Heading is stored and must be refreshed with UpdateHeading.
        /// </summary>
        internal class WallSegment
        {
            /// <summary>
            /// Segment ends in the horizontal plane; they stay null until LinkNeighbours or
            /// CorrectWallChain sets them.
            /// </summary>
            public double[] StartLine;
            public double[] EndLine;

            public double[] Centroid
            {
                get
                {
                    // Mean XYZ of the points, rebuilt on each read; an empty segment gives
                    // (0,0,0).
                    double[] cp = new double[3];
                    if (Points.Count > 0)
                    {
                        foreach (BravodexPoint pt in Points)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                cp[i] += pt.XYZ[i] / Points.Count;
                            }
                        }
                    }
                    return cp;
                }
            }
            public double[] MeanDirection
            {
                get
                {
                    double[] qm = new double[3];
                    if (Directions.Count > 0)
                    {
                        // The first segment returns its first stored direction array itself rather
                        // than a new one.
                        if (IsFirst)
                        {
                            return Directions.First();
                        }
                        // Other segments average their directions component by component without
                        // normalising, so the result can be shorter than 1, e.g. (1,0,0) and
                        // (0,1,0) give (0.5,0.5,0).
                        int num = Directions.Count;
                        foreach (double[] y in Directions)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                qm[i] += y[i] / num;
                            }
                        }
                    }
                    return qm;
                }
            }
            /// <summary>
            /// Set only by UpdateHeading; it goes stale whenever Directions change until
            /// UpdateHeading runs again.
            /// </summary>
            public double[] Heading { get; private set; } = new double[3];
            /// <summary>
            /// Largest point timestamp. The running maximum starts at 0, so an empty segment or one
            /// with only non-positive timestamps reports 0.
            /// </summary>
            public double LatestTimestamp
            {
                get
                {
                    double maxTime = 0;
                    if (Points.Count > 0)
                    {
                        foreach (BravodexPoint p in Points)
                        {
                            if (p.Timestamp <= maxTime) continue;
                            maxTime = p.Timestamp;
                        }
                    }
                    return maxTime;
                }
            }
            /// <summary>
            /// Straight distance between StartLine and EndLine, or 0 while either is unset.
            /// </summary>
            public double SegmentLength
            {
                get
                {
                    double val = 0;
                    if (StartLine != null && EndLine != null)
                    {
                        val = RotationMath.Norm(RotationMath.SubtractVectors(StartLine, EndLine));
                    }
                    return val;
                }
            }
            public bool IsFirst { get; set; }
            /// <summary>
            /// pt.Arc must already be set, since it is stored as the new direction and Heading is
            /// recomputed from it.
            /// </summary>
            public void AddPoint(BravodexPoint pt)
            {
                Points.Add(pt);
                Directions.Add(pt.Arc);
                UpdateHeading();
            }
            /// <summary>
            /// Recomputes q's direction from its quaternion instead of reading Arc, then compares
            /// only x and y with MeanDirection. The dot product is clamped before Math.Acos because
            /// the vectors need not have unit length in the plane. The centroid gap may be at most
            /// dist*rangePerpDistance/100.
            /// </summary>
            public bool MatchesPoint(BravodexPoint q, double dist, double rangeAngle, double rangePerpDistance = double.MaxValue)
            {
                bool flag = false;
                double[] q2 = RotationMath.Normalize(RotationMath.RotateVector(UpVector, q.Quat, false));
                double[] meanVec = MeanDirection;

                double innerRes = meanVec[0] * q2[0] + meanVec[1] * q2[1];
                if (innerRes > 1)
                {
                    innerRes = 1;
                }
                else if (innerRes < -1)
                {
                    innerRes = -1;
                }
                // deltaDist is an angle in degrees, from 0 to 180.
                double deltaDist = Math.Acos(innerRes) * 180 / Math.PI;
                if (RotationMath.Norm(RotationMath.SubtractVectors(Centroid, q.XYZ)) > dist * rangePerpDistance / 100)
                {
                    return flag;
                }
                if (Math.Abs(deltaDist) > rangeAngle)
                {
                    return flag;
                }
                return true;
            }

            /// <summary>
            /// Passes when the horizontal angle between the two Headings is below rangeAngle
            /// degrees and the norm of MultiplyElementwise of the horizontal centroid offset and
            /// this segment's MeanDirection is below rangePerpDistance.
            /// </summary>
            public bool IsAligned(WallSegment cmp, double rangeAngle, double rangePerpDistance = double.MaxValue)
            {
                bool flag = false;
                double deltaDist = Math.Abs(Math.Acos(this.Heading[0] * cmp.Heading[0] + this.Heading[1] * cmp.Heading[1]) * 180 / Math.PI);
                if (!(deltaDist < rangeAngle))
                {
                    return flag;
                }
                double[] a = RotationMath.SubtractVectors(Centroid, cmp.Centroid);
                a[2] = 0;
                if (RotationMath.Norm(RotationMath.MultiplyElementwise(a, MeanDirection)) >= rangePerpDistance)
                {
                    return flag;
                }
                return true;
            }

            /// <summary>
            /// Unsigned angle in degrees, from 0 to 180, between the two mean directions projected
            /// on the horizontal plane. The projections are normalised, so shortened averages
            /// compare by direction only; e.g. (1,0,0) and (0,2,0) give 90.
            /// </summary>
            public double AngleTo(WallSegment cmp)
            {
                double norm_A = Math.Sqrt(MeanDirection[0] * MeanDirection[0] + MeanDirection[1] * MeanDirection[1]);
                double norm_B = Math.Sqrt(cmp.MeanDirection[0] * cmp.MeanDirection[0] + cmp.MeanDirection[1] * cmp.MeanDirection[1]);
                double cosTheta = (MeanDirection[0] * cmp.MeanDirection[0] + MeanDirection[1] * cmp.MeanDirection[1]) / (norm_A * norm_B);

                if (cosTheta > 1)
                {
                    cosTheta = 1;
                }
                else if (cosTheta < -1)
                {
                    cosTheta = -1;
                }

                return Math.Acos(cosTheta) * 180 / Math.PI;
            }

            /// <summary>
            /// Builds a connector from prev's last point and next's first point, which remain
            /// members of those segments as well. Its only direction is the average of the two
            /// means, so nearly opposite means give a short vector: (1,0,0) and (-1,0.05,0) give
            /// (0,0.025,0), which AngleTo, by normalising, treats as pointing along +y.
            /// </summary>
            public static WallSegment Bridge(WallSegment prev, WallSegment next)
            {
                WallSegment extraLocalLine = new WallSegment();

                BravodexPoint pt1 = prev.Points.Last();
                BravodexPoint pt2 = next.Points.First();
                double[] dir = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    dir[i] = (prev.MeanDirection[i] + next.MeanDirection[i]) / 2;
                }
                extraLocalLine.Points.Add(pt1);
                extraLocalLine.Points.Add(pt2);
                extraLocalLine.Directions.Add(dir);
                extraLocalLine.UpdateHeading();

                return extraLocalLine;
            }

            /// <summary>
            /// Heading is MeanDirection passed through RotateVector with the fixed four-entry
            /// ReflectionMatrix. LinkNeighbours and IsAligned use Heading, not MeanDirection, as
            /// the line direction.
            /// </summary>
            public void UpdateHeading()
            {
                Heading = RotationMath.RotateVector(MeanDirection, ReflectionMatrix, false);
            }

            /// <summary>
            /// Rebuilds Directions from the points' current Arc values but leaves Heading
            /// unchanged, so callers follow it with UpdateHeading. For a Bridge segment, this
            /// replaces the averaged direction with its two points' Arcs.
            /// </summary>
            public void RefreshSamples()
            {
                Directions.Clear();
                foreach (BravodexPoint pt in Points)
                {
                    Directions.Add(pt.Arc);
                }
            }

            /// <summary>
            /// Sets StartLine from the previous segment's and this segment's centroid and heading,
            /// and EndLine from this segment's and the next one's, all flattened to z = 0. The
            /// neighbours' Headings must be current, and each call overwrites both ends.
            /// </summary>
            public void LinkNeighbours(WallSegment prev_, WallSegment next_)
            {
                double[] prev1 = new double[] { prev_.Centroid[0], prev_.Centroid[1], 0 };
                double[] prev2 = new double[] { prev_.Heading[0], prev_.Heading[1], 0 };
                double[] now1 = new double[] { Centroid[0], Centroid[1], 0 };
                double[] now2 = new double[] { Heading[0], Heading[1], 0 };
                double[] next1 = new double[] { next_.Centroid[0], next_.Centroid[1], 0 };
                double[] next2 = new double[] { next_.Heading[0], next_.Heading[1], 0 };

                this.StartLine = PointGeometry.ComputeSnapPoint(prev1, prev2, now1, now2);
                this.EndLine = PointGeometry.ComputeSnapPoint(now1, now2, next1, next2);

                Console.WriteLine(StringDecryptor.GetString(13375), this.StartLine[0], this.StartLine[1], this.EndLine[0], this.EndLine[1]);
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public WallSegment()
            {
            }

            /// <summary>
            /// These static arrays are shared by every segment and by CorrectWallChain, so writing
            /// to an element changes every later Arc or Heading computed from them.
            /// </summary>
            public static double[] UpVector = { 0, 0, 1 };
            internal static double InvSqrt2 = 1 / Math.Sqrt(2);
            internal static double[] ReflectionMatrix = new double[] { InvSqrt2, 0, 0, -InvSqrt2 };
            public List<BravodexPoint> Points { get; set; } = new List<BravodexPoint>();
            public List<double[]> Directions { get; set; } = new List<double[]>();
        }
    }
}
