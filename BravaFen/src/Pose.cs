/*
 * Holds one three-axis sample: a position with its raw reading and bias, several per-axis working
 * vectors, four four-element arrays that start as (1,0,0,0), a stationary status and timing.
 * Update loads a reading, with an optional axis swap and an optional offset-and-matrix transform.
 * Reset instead rebuilds Position and Bias from RawReading after swapping and negating its axes.
 * Offset and ApplyConverters then adjust Position and derive Scaled from it, Interpolate blends
 * two samples by timestamp, and Serialize writes the sample as one text row.
 */
using System;
using System.Globalization;
using System.Text;
namespace BravaFen
{
    internal class Pose {
        internal double[] Position = new double[3];
        internal double[] RawReading = new double[3];
        internal double[] Bias = new double[3];
        internal double[] Covariance = new double[3];
        internal double[] Scaled = new double[3];
        internal double[] Buffer = new double[3];
        /// <summary>
        /// Update sets this to true whenever no transform step ran, and Reset reads it to decide
        /// whether Bias copies the reading or becomes zero.
        /// </summary>
        internal bool IsUncorrected = new bool();
        internal StationaryEnum StationaryStatus = default(StationaryEnum);
        internal StationaryEnum PreviousStationaryStatus = default(StationaryEnum);
        internal bool IsValid = true;
        /// <summary>
        /// Element 0 of each four-element array is handled apart from elements 1 to 3. After Reset
        /// only Rotation keeps a leading 1, while RotationVelocity, RotationAcceleration and
        /// RotationJerk become all zero even though they start as (1,0,0,0).
        /// </summary>
        internal double[] Rotation = new double[] {
            1,
            0,
            0,
            0
        };
        internal double[] RotationVelocity = new double[] {
            1,
            0,
            0,
            0
        };
        internal double[] RotationAcceleration = new double[] {
            1,
            0,
            0,
            0
        };
        internal double[] RotationJerk = new double[] {
            1,
            0,
            0,
            0
        };
        internal double[] Variance = new double[3];
        internal double[] Noise = new double[3];
        internal double[] Innovation = new double[3];
        internal double[] Gain = new double[3];
        internal double Timestamp = new double();
        internal double Duration = new double();
        public Pose() {
        }
        /// <summary>
        /// RawReading is changed in place: X and Y swap and Z is negated, so (1,2,3) becomes
        /// (2,1,-3). Two Resets in a row therefore return RawReading to its first values, while
        /// Position and Bias take the swapped values each time.
        /// </summary>
        internal void Reset() {
            var _output_systemX = this.RawReading[0];
            this.RawReading[0] = this.RawReading[1];
            this.RawReading[1] = _output_systemX;
            this.RawReading[2] = -this.RawReading[2];

            this.Position[0] = this.RawReading[0];
            // Bias copies the already swapped reading only when the last Update ran the transform
            // step; an uncorrected sample gets zero bias.
            if (!this.IsUncorrected) {
                this.Bias[0] = this.RawReading[0];
            }
            else {
                this.Bias[0] = 0;
            }
            this.Covariance[0] = 0;
            this.Scaled[0] = 0;
            this.Variance[0] = 0;
            this.Noise[0] = 0;
            this.Innovation[0] = 0;
            this.Gain[0] = 0;
            // Indices are shifted by one because element 0 of these arrays is set separately once
            // all three axes are done.
            this.Rotation[1 + 0] = 0;
            this.RotationVelocity[1 + 0] = 0;
            this.RotationAcceleration[1 + 0] = 0;
            this.RotationJerk[1 + 0] = 0;
            this.Position[1] = this.RawReading[1];
            if (!this.IsUncorrected) {
                this.Bias[1] = this.RawReading[1];
            }
            else {
                this.Bias[1] = 0;
            }
            this.Covariance[1] = 0;
            this.Scaled[1] = 0;
            this.Variance[1] = 0;
            this.Noise[1] = 0;
            this.Innovation[1] = 0;
            this.Gain[1] = 0;
            this.Rotation[1 + 1] = 0;
            this.RotationVelocity[1 + 1] = 0;
            this.RotationAcceleration[1 + 1] = 0;
            this.RotationJerk[1 + 1] = 0;
            this.Position[2] = this.RawReading[2];
            if (!this.IsUncorrected) {
                this.Bias[2] = this.RawReading[2];
            }
            else {
                this.Bias[2] = 0;
            }
            this.Covariance[2] = 0;
            this.Scaled[2] = 0;
            this.Variance[2] = 0;
            this.Noise[2] = 0;
            this.Innovation[2] = 0;
            this.Gain[2] = 0;
            this.Rotation[1 + 2] = 0;
            this.RotationVelocity[1 + 2] = 0;
            this.RotationAcceleration[1 + 2] = 0;
            this.RotationJerk[1 + 2] = 0;
            // Both statuses go back to NA, the state from which UpdateStationaryStatus accepts any
            // new status.
            this.StationaryStatus = StationaryEnum.NA;
            this.PreviousStationaryStatus = StationaryEnum.NA;
            this.IsValid = true;
            this.Rotation[0] = 1;
            this.RotationVelocity[0] = 0;
            this.RotationAcceleration[0] = 0;
            this.RotationJerk[0] = 0;
        }
        /// <summary>
        /// The swap builds a new array, so the caller's array is never changed by it: (1,2,3)
        /// becomes (2,1,-3). With applyTransform true but a null transform, Transform hands back
        /// the same values, so Position, RawReading and Bias all end up equal to the reading.
        /// </summary>
        internal void Update(double[] reading, bool applyTransform = true, bool swapAxes = false, double[] transform = null) {
            if (swapAxes) {
                reading = new double[] {
                    reading[1],
                    reading[0],
                    -reading[2]
                };
            }

            if (applyTransform) {
                var _set_components_from_from_0 = Pose.Transform(reading, transform);
                this.Position[0] = _set_components_from_from_0[0];
                this.RawReading[0] = _set_components_from_from_0[0];
                // Bias keeps the reading before the transform, while Position and RawReading hold
                // the result after it.
                this.Bias[0] = reading[0];
                this.Position[1] = _set_components_from_from_0[1];
                this.RawReading[1] = _set_components_from_from_0[1];
                this.Bias[1] = reading[1];
                this.Position[2] = _set_components_from_from_0[2];
                this.RawReading[2] = _set_components_from_from_0[2];
                this.Bias[2] = reading[2];
            }
            else {
                this.Position[0] = reading[0];
                this.RawReading[0] = reading[0];
                this.Bias[0] = 0;
                this.Position[1] = reading[1];
                this.RawReading[1] = reading[1];
                this.Bias[1] = 0;
                this.Position[2] = reading[2];
                this.RawReading[2] = reading[2];
                this.Bias[2] = 0;
            }

            // This depends only on the applyTransform flag, not on whether a transform array was
            // given.
            this.IsUncorrected = !applyTransform;
        }
        /// <summary>
        /// The transform array needs at least twelve values: indices 0 to 8 form a 3x3 matrix read
        /// row by row, and 9 to 11 form an offset, so the result is the matrix times (vector minus
        /// offset). With the identity matrix and offset (1,1,1), the vector (3,4,5) gives (2,3,4).
        /// A null transform returns the input array itself rather than a copy.
        /// </summary>
        internal static double[] Transform(double[] vector, double[] transform) {
            if (transform == null) {
                return vector;
            }
            var _apply_transform_backwards_0 = new double[] {
                0,
                0,
                0
            };
            var _output_differenceVector = new double[] {
                0,
                0,
                0
            };

            var _foreach_counter_0 = 0;
            // The loop only drives three passes; the element values are unused and the counter
            // supplies the index.
            foreach (var components in _apply_transform_backwards_0) {
                _output_differenceVector[_foreach_counter_0] = vector[_foreach_counter_0] - transform[_foreach_counter_0 + 9];
                _foreach_counter_0++;
            }

            _foreach_counter_0 = 0;
            // Each pass takes the dot product of matrix row i with the whole difference vector, so
            // all three differences must be ready before this loop starts.
            foreach (var components in _output_differenceVector) {
                var _output_sum = 0d;
                for (int j = 0; j < 3; j++) {
                    _output_sum += (transform[(_foreach_counter_0 * 3) + j]) * (_output_differenceVector[j]);
                }
                _apply_transform_backwards_0[_foreach_counter_0] = _output_sum;
                _foreach_counter_0++;
            }

            return _apply_transform_backwards_0;
        }
        /// <summary>
        /// Only Position moves; RawReading, Bias and Scaled keep their values, and shift must hold
        /// at least three values.
        /// </summary>
        public void Offset(double[] shift) {
            var _apply_shift_0 = shift;

            var _for_counter_0 = 0;
            while (_for_counter_0 < 3) {
                this.Position[_for_counter_0] -= _apply_shift_0[_for_counter_0];
                _for_counter_0++;
            }
        }
        /// <summary>
        /// Filter i is applied to axis i of Position, so at least three filters are needed. Scaled
        /// reflects Position only at the time of this call and is not refreshed by a later Offset.
        /// </summary>
        public void ApplyConverters(FilterBase[] filters) {
            var _calculate_displacement_to_itself_0 = filters;

            var _for_counter_0 = 0;
            while (_for_counter_0 < 3) {
                this.Scaled[_for_counter_0] = _calculate_displacement_to_itself_0[_for_counter_0].Apply(this.Position[_for_counter_0]);
                _for_counter_0++;
            }
        }
        /// <summary>
        /// Statuses can only rise in rank, NA below Moving below Uncertain below Stationary:
        /// Stationary always overwrites, Uncertain overwrites anything but Stationary, and Moving
        /// replaces only NA. Any other value is ignored, and PreviousStationaryStatus is not
        /// touched here.
        /// </summary>
        internal void UpdateStationaryStatus(StationaryEnum status) {
            switch (status) {
                case StationaryEnum.Stationary:
                    this.StationaryStatus = status;
                    return;
                case StationaryEnum.Uncertain:
                    if (this.StationaryStatus == StationaryEnum.Stationary) {
                        return;
                    }
                    this.StationaryStatus = status;
                    return;
                case StationaryEnum.Moving:
                    if (this.StationaryStatus == StationaryEnum.NA) {
                        this.StationaryStatus = status;
                    }
                    return;
            }
        }
        /// <summary>
        /// The time is clamped to the two timestamps, so the division runs only when
        /// first.Timestamp &lt; time &lt; second.Timestamp and the span cannot be zero. With
        /// timestamps 10 and 20, time 12.5 gives weights 0.75 and 0.25, blending positions (0,0,0)
        /// and (4,8,0) into (1,2,0).
        /// </summary>
        public static Pose Interpolate(Pose first, Pose second, double time) {
            var _output_result = new double[3];
            double _output_weightOfNode1;
            double _output_weightOfNode2;
            if (time <= first.Timestamp) {
                _output_weightOfNode1 = 1D;
                _output_weightOfNode2 = 0D;
                time = first.Timestamp;
            }
            else if (time >= second.Timestamp) {
                _output_weightOfNode1 = 0D;
                _output_weightOfNode2 = 1D;
                time = second.Timestamp;
            }
            else {
                var _output_totalWeight = second.Timestamp - first.Timestamp;
                _output_weightOfNode2 = ((time - first.Timestamp)/_output_totalWeight);
                _output_weightOfNode1 = 1 - _output_weightOfNode2;
            }

            var _for_counter_0 = 0;
            while (_for_counter_0 < 3) {
                _output_result[_for_counter_0] = ((_output_weightOfNode1 * first.Position[_for_counter_0]) + (_output_weightOfNode2 * second.Position[_for_counter_0]));
                _for_counter_0++;
            }

            var _output_interpolatedNode = new Pose {
            };
            // Only Position is blended; loading it without a transform marks the new sample as
            // uncorrected with zero bias and leaves every other field at its default.
            _output_interpolatedNode.Update(_output_result, false, false, null);
            // The stored time is the clamped value, not the one requested when it fell outside the
            // two timestamps.
            _output_interpolatedNode.Timestamp = time;
            return _output_interpolatedNode;
        }
        /// <summary>
        /// Fields are written in a fixed order, with Timestamp and Duration in invariant-culture
        /// format so the decimal point does not depend on the machine's locale. The row ends with
        /// padding and a line break.
        /// </summary>
        internal void Serialize(ref StringBuilder builder) {
            var _append_0 = builder.Append(this.Timestamp.ToString(CultureInfo.InvariantCulture) + ",");
            var _append_1 = builder.Append(this.Duration.ToString(CultureInfo.InvariantCulture) + ",");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Position, "");
            builder.Append((this.IsUncorrected ? "1," : "0,"));
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Scaled, "");
            builder.Append(BravaFen.Utils.BravodexExtensions.GetStationaryLabel(this.PreviousStationaryStatus));
            builder.Append(BravaFen.Utils.BravodexExtensions.GetStationaryLabel(this.StationaryStatus));
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Covariance, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Rotation, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Variance, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.RotationVelocity, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Noise, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.RotationAcceleration, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Innovation, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Bias, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.RotationJerk, "");
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.Gain, "");
            builder.Append((this.IsValid ? "1," : "0,"));
            BravaFen.Utils.VectorFormatter.AppendVector(ref builder, this.RawReading, "");
            var _for_counter_0 = 0;
            // Twenty-four literal zero fields follow RawReading before the line break.
            while (_for_counter_0 < 24) {
                builder.Append("0,");
                _for_counter_0++;
            }

            builder.AppendLine();
        }
    }
}
