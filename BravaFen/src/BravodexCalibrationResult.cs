namespace BravaFen
{
    /// <summary>
    /// Six-face accelerometer calibration. CalAccel has the layout of <see cref="DeviceModel.ImuCalData_Accel"/>:
    /// [0..8] a row-major 3x3 scale matrix, [9..11] the bias, applied as M·(raw - bias).
    /// </summary>
    public class BravodexCalibrationResult : BravodexSpecificResult
    {
        public double[] CalAccel;

        public BravodexCalibrationResult() : base()
        {
            // Start as the identity matrix with zero bias, so an axis that is skipped below keeps
            // unit scale and no offset.
            CalAccel = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
        }

        internal BravodexCalibrationResult(BravodexResult r) : this()
        {
            // local gravity at the calibration place
            double g = RotationMath.Norm(RotationMath.GravityAt(r.AuxValueOne, r.AuxValueTwo));

            // point tags 1..6 are the faces +X, -X, +Y, -Y, +Z, -Z
            for (int axis = 0; axis < 3; axis++)
            {
                // The last tagged point with raw data wins, so a face measured again replaces the
                // earlier reading.
                BravodexInternalPoint plus = r.InternalPoints.FindLast(x => x.Tag == 2 * axis + 1 && x.XYZ_RawPreHS != null);
                BravodexInternalPoint minus = r.InternalPoints.FindLast(x => x.Tag == 2 * axis + 2 && x.XYZ_RawPreHS != null);
                if (plus == null || minus == null)
                {
                    continue;
                }
                double p = plus.XYZ_RawPreHS[axis];
                double m = minus.XYZ_RawPreHS[axis];
                double halfSpan = (p - m) / 2;
                // Faces that are equal or swapped give no usable span; skipping also avoids a
                // division by zero or a negative scale.
                if (halfSpan <= 0)
                {
                    continue;
                }
                // Example: p = 10.0 and m = -9.6 give a half span of 9.8, a bias of 0.2 and a
                // scale of g / 9.8.
                CalAccel[axis * 3 + axis] = g / halfSpan;
                CalAccel[9 + axis] = (p + m) / 2;
            }
        }
    }
}
