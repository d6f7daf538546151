/*
 * Static helpers for rotation math on plain double arrays: quaternions are four-element arrays
 * with the scalar part at index 0, vectors are usually three elements, and matrices are double[,].
 * Small primitives (Norm, Normalize, Multiply, Cross, the dot products) feed the builders:
 * Halfway, AxisRotation, RotateAboutAxis and OrientationFromAxis compose pitch, roll and z-spin
 * quaternions, Slerp interpolates, and IntegrateRotation applies an angular increment to a
 * reference orientation. The Euler, matrix and quaternion converters agree with one another. The
 * class keeps no state beyond constants, and none of its methods writes into its array arguments;
 * results are always newly allocated.
 */
using System;
using System.Linq;

namespace BravaFen
{
	static class RotationMath
	{
		/// <summary>
		/// Multiply radians by this to get degrees, e.g. π/2 × 57.2958 ≈ 90.
		/// </summary>
		public const double DegreesPerRadian = 180 / Math.PI;
		/// <summary>
		/// Lower bound on s = sqrt(1 − v[0]²) in AxisRotation and OrientationFromAxis, whose roll
		/// terms divide by s; s drops below it once |v[0]| exceeds sqrt(1 − 0.0256) ≈ 0.987.
		/// </summary>
		public const double SingularityThreshold = 0.16;
		/// <summary>
		/// 30° in radians, the tilt AxisRotation applies about y near the singular case.
		/// </summary>
		public const double PiOverSix = Math.PI / 6;
		/// <summary>
		/// Euclidean length over every element, of any array length; an empty array gives 0.
		/// </summary>
		public static double Norm(double[] v)
		{
			double sum = 0;
			for (int i = 0; i < v.Length; i++)
				sum += Math.Pow(v[i], 2);
			return Math.Sqrt(sum);
		}
		/// <summary>
		/// Returns a new array, so the caller's vector is untouched; a zero vector gives NaN
		/// components (0/0).
		/// </summary>
		public static double[] Normalize(double[] v)
		{
			double temp = Norm(v);
			double[] norm_vec = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
				norm_vec[i] = v[i] / temp;
			return norm_vec;
		}
		public static double[] Add(double[] q1, double[] q2)
		{
			double[] q = new double[4];
			for (int i = 0; i < 4; i++)
				q[i] = q1[i] + q2[i];
			return q;
		}
		/// <summary>
		/// For unit quaternions q and −q are the same rotation, so when the plain difference is
		/// longer than 1 the sign of q1 is flipped. Example: q1 = (1,0,0,0), q2 = (−1,0,0,0) gives
		/// (2,0,0,0) with norm 2, so the result becomes (0,0,0,0).
		/// </summary>
		public static double[] Subtract(double[] q1, double[] q2)
		{
			double[] dq = new double[4];
			for (int i = 0; i < 4; i++)
				dq[i] = q1[i] - q2[i];
			if (Norm(dq) > 1)
				for (int i = 0; i < 4; i++)
					dq[i] = -q1[i] - q2[i];
			return dq;
		}
		/// <summary>
		/// Hamilton product q1·q2 with the scalar first; the order matters, because swapping the
		/// arguments flips the sign of the cross terms.
		/// </summary>
		public static double[] Multiply(double[] q1, double[] q2)
		{
			return new double[]
			{
				q1[0]*q2[0] - q1[1]*q2[1] - q1[2]*q2[2] - q1[3]*q2[3],
				q1[0]*q2[1] + q1[1]*q2[0] + q1[2]*q2[3] - q1[3]*q2[2],
				q1[0]*q2[2] - q1[1]*q2[3] + q1[2]*q2[0] + q1[3]*q2[1],
				q1[0]*q2[3] + q1[1]*q2[2] - q1[2]*q2[1] + q1[3]*q2[0],
			};
		}
		public static double[] Conjugate(double[] q)
		{
			double[] inv_q = new double[4];
			inv_q[0] = q[0];
			for (int i = 1; i <= 3; i++)
				inv_q[i] = -q[i];
			return inv_q;
		}
		//Узнать угол
		public static double Angle(double[] q)
		{
			// The input is normalized first, so only its scalar part decides the angle, which lies
			// in 0..2π: w = 1 gives 0, and w = −1 gives 2π.
			double[] q_n = Normalize(q);
			return 2 * Math.Acos(q_n[0]);
		}
		public static double[] MultiplyNormalized(double[] q1, double[] q2)
		{
			// Computes conj(q1)·q2 / |q1|², i.e. the inverse of q1 times q2, so q1 need not be
			// unit length.
			double[] res = new double[4];
			double q_norm_2 = 0;
			for (int i = 0; i < 4; i++)
				q_norm_2 += Math.Pow(q1[i], 2);
			res[0] = q1[0] * q2[0] + q1[1] * q2[1] + q1[2] * q2[2] + q1[3] * q2[3];
			res[1] = q1[0] * q2[1] - q1[1] * q2[0] - q1[2] * q2[3] + q1[3] * q2[2];
			res[2] = q1[0] * q2[2] + q1[1] * q2[3] - q1[2] * q2[0] - q1[3] * q2[1];
			res[3] = q1[0] * q2[3] - q1[1] * q2[2] + q1[2] * q2[1] - q1[3] * q2[0];
			for (int i = 0; i < 4; i++)
				res[i] = res[i] / q_norm_2;
			return res;
		}
		public static double AngleBetween(double[] q, double[] q_theta)
		{
			// Abs makes q and −q count as zero apart, and Min clamps rounding just above 1 that
			// would turn Acos into NaN; the inputs are not normalized, so they should already be
			// unit quaternions.
			return Math.Acos(Math.Min(Math.Abs(Dot(q, q_theta)), 1)) * 2;
		}
		public static double[] Divide(double[] q, double a)
		{
			double[] q_res = new double[4];
			for (int i = 0; i < 4; i++)
				q_res[i] = q[i] / a;
			return q_res;
		}
		public static double Dot(double[] q1, double[] q2)
		{
			double res = 0;
			for (int i = 0; i < 4; i++)
				res += q1[i] * q2[i];
			return res;
		}
		/// <summary>
		/// Returns the shortest-arc unit quaternion that turns direction u onto direction v.
		/// </summary>
		public static double[] Halfway(double[] u, double[] v)
		{
			u = Normalize(u);
			v = Normalize(v);
			double k_cos_theta = DotProduct(u, v);
			// The vectors are nearly parallel, so there is no rotation and the identity is
			// returned.
			if (k_cos_theta > .999999)
				return new double[] { 1, 0, 0, 0 };
			else if (k_cos_theta < -.999999)
			{
				// The vectors are nearly opposite, and any axis perpendicular to u gives a
				// half-turn; subtracting u·u[2] strips u's component from +z, and if u lies close
				// to ±z that remainder is tiny, so u × x is used instead.
				double[] ortho = SubtractVectors(new double[] { 0, 0, 1 }, ScaleVector(u, u[2]));
				if (Norm(ortho) < .1)
					ortho = Cross(u, new double[] { 1, 0, 0 });
				ortho = Normalize(ortho);
				return new double[] { 0, ortho[0], ortho[1], ortho[2] };
			}
			// Half-angle trick: (1 + cosθ, u×v) normalized equals (cos θ/2, sin θ/2·axis).
			// Example: u = x, v = y gives (1,0,0,1)/√2, a 90° turn about z.
			double[] rotation_axis = Cross(u, v);
			double[] q = new double[4];
			for (int i = 0; i < 3; i++)
				q[1 + i] = rotation_axis[i];
			q[0] = 1 + k_cos_theta;
			q = Normalize(q);
			return q;
		}
		public static double DotProduct(double[] a, double[] b)
		{
			double res = 0;
			for (int i = 0; i < a.Length; i++)
				res += a[i] * b[i];
			return res;
		}
		public static double[] Cross(double[] a, double[] b)
		{
			return new double[]
			{
				a[1]*b[2] - a[2]*b[1],
				a[2]*b[0] - a[0]*b[2],
				a[0]*b[1] - a[1]*b[0]
			};
		}
		/// <summary>
		/// Spherical interpolation from qa at t = 0 to qb at t = 1; both inputs are normalized
		/// first.
		/// </summary>
		public static double[] Slerp(double[] qa, double[] qb, double t)
		{
			double[] qa_normalized = Normalize(qa);
			var qb_normalized = Normalize(qb);
			// Values of t within 1e-4 of either end return that endpoint directly, skipping the
			// trigonometry.
			if (t < .0001)
				return qa_normalized;
			else if (t > .9999)
				return qb_normalized;
			double cosHalfTheta = Dot(qa_normalized, qb_normalized);
			// A negative dot means the long way round, so qa is negated to take the shorter arc;
			// qa_normalized is a fresh copy, so the caller's qa is unchanged.
			if (cosHalfTheta < 0)
			{
				for (int i = 0; i < 4; i++)
					qa_normalized[i] = -qa_normalized[i];
				cosHalfTheta = -cosHalfTheta;
			}
			// For nearly equal inputs delta is close to zero, so a linear blend replaces the
			// division by it; this blend is not renormalized.
			if (cosHalfTheta > .99995)
			{
				double gamma1 = 1 - t;
				double gamma2 = t;
				return new double[]
				{
					gamma1*qa_normalized[0] + gamma2*qb_normalized[0],
					gamma1*qa_normalized[1] + gamma2*qb_normalized[1],
					gamma1*qa_normalized[2] + gamma2*qb_normalized[2],
					gamma1*qa_normalized[3] + gamma2*qb_normalized[3],
				};
			}
			// delta is the sine of the half angle between the inputs and phi is that half angle,
			// so the weights are sin((1−t)φ)/sinφ and sin(tφ)/sinφ.
			double delta = Math.Sqrt(1 - (cosHalfTheta * cosHalfTheta));
			double phi = Math.Atan2(delta, cosHalfTheta);
			double recipDistance = 1 / delta;
			double gamma11 = Math.Sin((1 - t) * phi) * recipDistance;
			double result1 = Math.Sin(t * phi) * recipDistance;
			return new double[]
				{
					gamma11*qa_normalized[0] + result1*qb_normalized[0],
					gamma11*qa_normalized[1] + result1*qb_normalized[1],
					gamma11*qa_normalized[2] + result1*qb_normalized[2],
					gamma11*qa_normalized[3] + result1*qb_normalized[3],
				};
		}
		public static double[] AddVectors(double[] a, double[] b)
		{
			// The length is taken from a, so b must have at least that many elements; the same
			// holds in SubtractVectors.
			int d = a.Length;
			double[] res = new double[d];
			for (int i = 0; i < d; i++)
				res[i] = a[i] + b[i];
			return res;
		}
		public static double[] SubtractVectors(double[] a, double[] b)
		{
			int d = a.Length;
			double[] res = new double[d];
			for (int i = 0; i < d; i++)
				res[i] = a[i] - b[i];
			return res;
		}
		public static double[] ScaleVector(double[] a, double b)
		{
			int d = a.Length;
			double[] res = new double[d];
			for (int i = 0; i < d; i++)
				res[i] = a[i] * b;
			return res;
		}
		public static double[] DivideVector(double[] a, double b)
		{
			int d = a.Length;
			double[] res = new double[d];
			for (int i = 0; i < d; i++)
				res[i] = a[i] / b;
			return res;
		}
		public static double[] RotateVector(double[] a, double[] b, bool inv = false)
		{
			// q_i becomes the conjugate of b, which equals its inverse only when b is unit length.
			// Without inv the product is b·a·b*, and with inv it is b*·a·b; the vector part of the
			// pure quaternion (0, a) is returned.
			double[] tmp = new double[4];
			double[] q_o ;
			double[] q_i = tmp;
			int i = 1;
			q_i[0] = b[0];
			while(i < 4)
			{
				q_i[i] = -b[i];
				i++;
			}
			double[] a_e = new double[] {0,a[0],a[1],a[2] };
			double[] a_i;
			double[] b_i;
			double[] a_b;
			if (!inv)
			{
				a_i = Multiply(a_e, q_i);
				a_b = Multiply(b, a_i);
			}
			else
			{
				b_i = Multiply(a_e, b);
				a_b = Multiply(q_i, b_i);
			}
			q_o = new double[3];
			for (int j = 0; j < 3; j++)
				q_o[j] = a_b[j + 1];
			return q_o ;
		}
		public static double[] MultiplyElementwise(double[] a, double[] b)
		{
			// Projects a onto the direction of b: (a·b̂)·b̂. Example: a = (2,3,0), b = (0,5,0)
			// gives b̂ = (0,1,0), c = 3, result (0,3,0).
			b = Normalize(b);
			double c = DotProduct(a, b);
			int length = a.Length;
			double[] d = new double[length];
			for (int i = 0; i < length; i++)
				d[i] = c * b[i];
			return d;
		}
		public static double AngleAtVertex(double[] a, double[] b, double[] c)
		{
			// Angle in radians at vertex a between the edges a→b and a→c.
			double[] d = SubtractVectors(b, a);
			double[] e = SubtractVectors(c, a);
			return Math.Acos(DotProduct(d,e) / (Norm(d) * Norm(e)));
		}
		public static double[] MultiplyMatrixVector(this double[,] a, double[] b)
		{
			// Extension method: a k×l matrix times a length-l vector gives a length-k vector, and
			// it throws on a size mismatch. res starts zeroed by the runtime, so the sums
			// accumulate from 0.
			int k = a.GetLength(0);
			int l = a.GetLength(1);
			int n = b.Length;
			int kl_biased;
			if (l != n)
				throw new Exception("Matrix sizes incompatible");
			{
				kl_biased = k;
				double[] res = new double[kl_biased];
				for (int i = 0; i < kl_biased; i++)
				{
					for (int j = 0; j < n; j++)
					{
						res[i] += a[i, j] * b[j];
					}
				}
				return res;
			}
		}
		public static double[,] MultiplyMatrices(this double[,] a, double[,] b)
		{
			// Standard a_x×a_y by a_y×b_y product, throwing unless a's column count equals b's row
			// count.
			var a_x = a.GetLength(0);
			var a_y = a.GetLength(1);
			var b_x = b.GetLength(0);
			var b_y = b.GetLength(1);
			double[,] res;
			if (a_y != b_x) throw new Exception("The number of columns of matrix A is not equal to the number of rows of matrix B");
			{
				res = ZeroMatrix(a_x, b_y);
				for (int i = 0; i < a_x; i++)
					for (int j = 0; j < b_y; j++)
						for (int k = 0; k < a_y; k++)
							res[i, j] += a[i, k] * b[k, j];
				return res;
			}
		}
		public static double[,] ZeroMatrix(int a, int b)
		{
			// New arrays are already zero, so the loop only restates that.
			double[,] res = new double[a, b];
			for (int i = 0; i < a; i++)
				for (int j = 0; j < b; j++)
					res[i, j] = 0;
			return res;
		}
		//Реализация сумматрица
		public static double[,] AddMatrices(double[,] a, double[,] b)
		{
			var a_x = a.GetLength(0);
			var a_y = a.GetLength(1);
			var b_x = b.GetLength(0);
			var b_y = b.GetLength(1);
			double[,] res;
			// Element-wise sum, which requires identical shapes.
			if (b_x != a_x || b_y != a_y) throw new Exception("Matrix sizes incompatible");
			{
				res = ZeroMatrix(a_x, a_y);
				for (int i = 0; i < a_x; i++)
					for (int j = 0; j < b_y; j++)
						res[i, j] = a[i, j] + b[i, j];
				return res;
			}
		}
		public static double[,] Transpose(double[,] a)
		{
			var a_x = a.GetLength(0);
			var a_y = a.GetLength(1);
			double[,] b;
			{
				// The result has the shape swapped, b[i,j] = a[j,i].
				b = ZeroMatrix(a_y, a_x);
				for (var i = 0; i < a_y; i++)
				{
					for (var j = 0; j < a_x; j++)
						b[i, j] = a[j, i];
				}
				return b;
			}
		}
		/// <summary>
		/// Gravity vector at latitude lat (in degrees) and altitude alt: r[0] is a small
		/// latitude-dependent term, r[1] is 0 and r[2] is the magnitude.
		/// </summary>
		public static double[] GravityAt(double lat, double alt)
		{
			double[] r = new double[3];
			double a = 6.378137E6;
			double b = 6.35675231425E6;
			double e = 0.0818191908425;
			double f = 0.0033528106647474805;
			double mu = 3.986004418E14;
			double Omega = 0.0000729211500;
			double RtD = 57.2958;
			lat = lat / RtD;
			double s2lat = Math.Pow(Math.Sin(lat), 2);
			// Surface gravity from latitude alone; at lat = 0 s2lat is 0, so grav = 9.7803253359
			// and, with alt = 0, r[2] equals it and r[0] is 0.
			double grav = 9.7803253359 * (1 + 0.001931853 * s2lat) / Math.Sqrt(1 - e * e * s2lat);
			r[0] = -8.08E-9 * alt * Math.Sin(2 * lat);
			r[1] = 0;
			// The altitude correction has a linear term in alt, scaled by 2/a with latitude and
			// rotation terms, plus a quadratic term 3·alt²/a².
			r[2] = grav * (1 - 2 / a * (1 + f * (1 - 2 * s2lat) + Math.Pow(Omega, 2) * Math.Pow(a, 2) * b / mu) * alt + 3 * Math.Pow(alt, 2) / Math.Pow(a, 2));
			return r;
		}
		/// <summary>
		/// Z-Y-X Euler to quaternion, where e[0] turns about z (q[3]), e[1] about y and e[2] about
		/// x (q[1]). Example: e = (0,0,θ) gives (cos θ/2, sin θ/2, 0, 0).
		/// </summary>
		public static double[] EulerToQuaternion(double[] e)
		{
			double[] q = new double[4];
			double roll = e[0] / 2;
			double pitch = e[1] / 2;
			double yaw = e[2] / 2;
			q[0] = Math.Cos(roll) * Math.Cos(pitch) * Math.Cos(yaw) + Math.Sin(roll) * Math.Sin(pitch) * Math.Sin(yaw);
			q[1] = Math.Cos(roll) * Math.Cos(pitch) * Math.Sin(yaw) - Math.Sin(roll) * Math.Sin(pitch) * Math.Cos(yaw);
			q[2] = Math.Cos(roll) * Math.Sin(pitch) * Math.Cos(yaw) + Math.Sin(roll) * Math.Cos(pitch) * Math.Sin(yaw);
			q[3] = Math.Sin(roll) * Math.Cos(pitch) * Math.Cos(yaw) - Math.Cos(roll) * Math.Sin(pitch) * Math.Sin(yaw);
			return q;
		}
		public static double[] QuaternionToEuler(double[] q)
		{
			// Inverse of EulerToQuaternion, returning [z angle, y angle, x angle]; it round-trips
			// while the y angle stays within ±π/2.
			return new double[]
			{
				Math.Atan2(2*(q[0]*q[3]+q[1]*q[2]),1-2*Math.Pow(q[2],2)-2*Math.Pow(q[3],2)),
				Math.Asin(2*(q[0]*q[2]-q[3]*q[1])),
				Math.Atan2(2*(q[0]*q[1]+q[2]*q[3]),1-2*Math.Pow(q[1],2)-2*Math.Pow(q[2],2))
			};
		}
		public static double[,] QuaternionToMatrix(double[] q)
		{
			// The transpose of the usual rotation matrix of q. Example: q = (cos θ/2, 0, 0, sin
			// θ/2) gives m[0,0] = cosθ and m[0,1] = sinθ.
			return new double[,]
			{
				{ Math.Pow(q[0],2)+Math.Pow(q[1],2)-Math.Pow(q[2],2)-Math.Pow(q[3],2),	2*(q[1]*q[2]+q[3]*q[0]),									2*(q[1]*q[3]-q[2]*q[0]) },
				{ 2*(q[1]*q[2]-q[3]*q[0]),												Math.Pow(q[0],2)-Math.Pow(q[1],2)+Math.Pow(q[2],2)-Math.Pow(q[3],2),	2*(q[2]*q[3]+q[1]*q[0]) },
				{ 2*(q[1]*q[3]+q[2]*q[0]),												2*(q[2]*q[3]-q[1]*q[0]),									Math.Pow(q[0],2)-Math.Pow(q[1],2)-Math.Pow(q[2],2)+Math.Pow(q[3],2) }
			};
		}
		public static double[] MatrixToEuler(double[,] m)
		{
			// For a unit q, MatrixToEuler(QuaternionToMatrix(q)) yields the same three angles as
			// QuaternionToEuler(q), since w²−x²−y²+z² = 1−2x²−2y².
			return new double[]
			{
				Math.Atan2(m[0,1],m[0,0]),
				- Math.Asin(m[0,2]),
				Math.Atan2(m[1,2],m[2,2])
			};
		}
		public static double[] AxisRotation(double[] axis, double angle)
		{
			// Builds a pitch quaternion about y from v[0] and a roll quaternion about x from v[1]
			// and v[2], then spins the product about z by angle.
			double[] v = Normalize(axis);
			double s = Math.Sqrt(1 - v[0] * v[0]);
			bool tilted = false;
			// Near ±x, s is too small to divide by, so v is first turned 30° about y. Example: v =
			// (1,0,0) becomes (0.866, 0, −0.5), giving s = 0.5.
			if (s < SingularityThreshold)
			{
				tilted = true;
				double[,] m = new double[3, 3];
				m[0, 0] = Math.Cos(PiOverSix);
				m[0, 1] = 0;
				m[0, 2] = Math.Sin(PiOverSix);
				m[1, 0] = 0;
				m[1, 1] = 1;
				m[1, 2] = 0;
				m[2, 0] = -m[0, 2];
				m[2, 1] = 0;
				m[2, 2] = m[0, 0];
				v = Normalize(MultiplyMatrixVector(m, v));
				s = Math.Sqrt(1 - v[0] * v[0]);
			}
			// Half-angle identities cos(p/2) = sqrt((1+s)/2) and sin(p/2) = sqrt((1−s)/2), with s
			// = cos p ≥ 0 and the sign taken from v[0].
			double q_y = Math.Sign(v[0]) * Math.Sqrt((1 - s) / 2);
			double q_w = Math.Sqrt((1 + s) / 2);
			double[] pitch_q = new double[] { q_w, 0, q_y, 0 };
			double sin_roll = -v[1] / s;
			double cos_roll = -v[2] / s;
			double r_x = 0;
			double r_w = 0;
			// These guards keep rounding that pushes cos_roll past ±1 out of Sqrt; SignNonZero
			// makes roll = π (sin 0, cos −1) yield (0,1,0,0) rather than a zero quaternion.
			if (cos_roll < 1)
				r_x = SignNonZero(sin_roll) * Math.Sqrt((1 - cos_roll) / 2);
			if (cos_roll > -1)
				r_w = Math.Sqrt((1 + cos_roll) / 2);
			double[] roll_q = new double[] { r_w, r_x, 0, 0 };
			double[] q = Normalize(Multiply(pitch_q, roll_q));
			if (tilted)
			{
				// A 30° y rotation matching the earlier tilt, applied as a right factor.
				double[] back = new double[] { Math.Cos(PiOverSix / 2), 0, Math.Sin(PiOverSix / 2), 0 };
				q = Normalize(Multiply(q, back));
			}
			double sin_half = Math.Sin(angle / 2);
			double cos_half = Math.Cos(angle / 2);
			// The z spin is applied as a left factor, after the pitch and roll.
			q = Normalize(Multiply(new double[] { cos_half, 0, 0, sin_half }, q));
			return q;
		}
		/// <summary>
		/// Like Math.Sign except that zero maps to +1; Math.Sign throws ArithmeticException on NaN.
		/// </summary>
		public static int SignNonZero(double a)
		{
			int temp = Math.Sign(a);
			if (temp == 0)
				temp = 1;
			return temp;
		}
		public static double[] SanitizeVector(double[] q, bool ignoreNaN = true)
		{
			// Null stays null. Any NaN gives null when ignoreNaN is set, otherwise an all-zero
			// array of the same length. Input without NaN returns a copy, so later edits never
			// reach q.
			if (q == null)
				return null;
			double[] v = q;
			foreach (var item in v)
			{
				if (double.IsNaN(item))
				{
					if (ignoreNaN)
						return null;
					int l = q.Length;
					double[] res = new double[l];
					for (int i = 0; i < l; i++)
						res[i] = 0;
					return res;
				}
			}
			return (double[])q.Clone();
		}
		public static double[] IntegrateRotation(double[] rawValues, double phi, double[] a_ref, double[] m_ref = null)
		{
			// The rates are optionally weighted per axis by m_ref (first three components), then
			// turned into an axis–angle increment of angle |d|·phi that right-multiplies a_ref.
			// Example: rawValues (0,0,π) with phi 0.5 gives (cos π/4, 0, 0, sin π/4).
			double[] d_vec = rawValues;
			if (m_ref != null)
			{
				d_vec = new double[3];
				for (int i = 0; i < 3; i++)
					d_vec[i] = rawValues[i] * m_ref[i];
			}
			double[] r = new double[3] { 0, 0, 0 };
			double d_norm = Norm(d_vec);
			// Below 1e-5 the axis stays zero instead of dividing by a near-zero norm, so d_q
			// reduces to (cos(small), 0, 0, 0), essentially the identity.
			if (Math.Abs(d_norm) > 1e-5)
				r = Normalize(d_vec);
			double[] d_q = new double[4];
			d_q[0] = Math.Cos(.5 * d_norm * phi);
			d_q[1] = r[0] * Math.Sin(.5 * d_norm * phi);
			d_q[2] = r[1] * Math.Sin(.5 * d_norm * phi);
			d_q[3] = r[2] * Math.Sin(.5 * d_norm * phi);
			d_q = Normalize(d_q);
			return Normalize(Multiply(a_ref, d_q));
		}
		public static double[] TransformOffset(double[] v, double[,] m, double rotation_angle)
		{
			double[] rotation = new double[3];
			// Adds the third column of m, scaled by rotation_angle, to v.
			for (int i = 0; i < 3; i++)
				rotation[i] = -m[i, 2] * rotation_angle;
			double[] temp = new double[3];
			for (int i = 0; i < 3; i++)
				temp[i] = v[i] - rotation[i];
			return temp;
		}
		public static double[] RowVectorTimesMatrix(double[] v, double[,] m)
		{
			double[] res = new double[3];
			// Row vector times a 3×3 matrix, equivalent to mᵀ·v.
			for (int i = 0; i < 3; i++)
				res[i] = v[0] * m[0, i] + v[1] * m[1, i] + v[2] * m[2, i];
			return res;
		}
		public static double[] AddScaled(double[] v, double k, double[] b)
		{
			double[] res = new double[3];
			// Returns b + k·v for three components.
			for (int i = 0; i < 3; i++)
				res[i] = b[i] + v[i] * k;
			return res;
		}
		public static double[] ExtendWithNorm(double[] v, double k, double[] b, double[] c)
		{
			double[] res = new double[4];
			for (int i = 0; i < 3; i++)
				res[i] = b[i] + v[i] * k;
			// res[3] is still 0 when Norm runs, so the fourth element is the length of the first
			// three.
			res[3] = Norm(res);
			return res;
		}
		public static double YawDifference(double[] a, double[] b)
		{
			// Each heading is atan2(x, y), measured from +y toward +x; the difference lies in
			// (−2π, 2π), so one correction wraps it to [−π, π]. For example, 170° − (−170°) = 340°
			// becomes −20°.
			double diff = Math.Atan2(a[0], a[1]) - Math.Atan2(b[0], b[1]);
			if (diff > Math.PI)
				diff -= 2 * Math.PI;
			if (diff < -Math.PI)
				diff += 2 * Math.PI;
			return diff;
		}
		public static bool IsLevel(double[] q, double min_w = 0.95, double max_xyz = 0.2)
		{
			// Abs lets q and −q both pass; the identity (1,0,0,0) passes with the defaults.
			if (Math.Abs(q[0]) < min_w)
				return false;
			if (Math.Sqrt(q[1] * q[1] + q[2] * q[2] + q[3] * q[3]) > max_xyz)
				return false;
			return true;
		}
		public static bool IsStable(double[] q, double min_xy = 0.95, double max_wz = 0.15)
		{
			// For a unit q, this checks for a near half-turn (w ≈ 0) about an axis close to the
			// x-y plane (z ≈ 0); (0,1,0,0) passes.
			double xy = Math.Sqrt(q[1] * q[1] + q[2] * q[2]);
			double wz = Math.Sqrt(q[0] * q[0] + q[3] * q[3]);
			if (xy < min_xy)
				return false;
			if (wz > max_wz)
				return false;
			return true;
		}
		public static double[] RotateAboutAxis(double[] axis, double angle)
		{
			// Shortest turn taking axis onto −z, optionally followed by a z spin; an exactly zero
			// angle skips the identity multiplication.
			double[] q = Halfway(axis, new double[] { 0, 0, -1 });
			if (angle == 0)
				return q;
			double sin_half = Math.Sin(angle / 2);
			double cos_half = Math.Cos(angle / 2);
			q = Normalize(Multiply(new double[] { cos_half, 0, 0, sin_half }, q));
			return q;
		}
		public static double[] OrientationFromAxis(double[] axis, double angle, int mode)
		{
			// Mode 0 goes through Euler angles, and any other mode repeats AxisRotation's
			// construction except near ±x.
			if (mode == 0)
			{
				double[] e = new double[3];
				double[] n = Normalize(axis);
				e[0] = angle;
				e[1] = Math.Asin(n[0]);
				double c = Math.Sqrt(1 - Math.Pow(n[0], 2));
				e[2] = c > 0 ? -Math.Asin(n[1] / c) : 0;
				// Maps the x angle into the side facing +z: positive values become π − e[2],
				// others −π − e[2]. For example, n = (0,0,1) gives e[2] = −0 and then −π.
				if (n[2] >= 0)
				{
					if (e[2] > 0)
						e[2] = Math.PI - e[2];
					else
						e[2] = -Math.PI - e[2];
				}
				return EulerToQuaternion(e);
			}
			double[] v = Normalize(axis);
			double s = Math.Sqrt(1 - v[0] * v[0]);
			// In place of AxisRotation's 30° tilt, the near-±x case falls back to the shortest-arc
			// construction.
			if (s < SingularityThreshold)
				return RotateAboutAxis(axis, angle);
			double q_y = Math.Sign(v[0]) * Math.Sqrt((1 - s) / 2);
			double q_w = Math.Sqrt((1 + s) / 2);
			double[] pitch_q = new double[] { q_w, 0, q_y, 0 };
			double sin_roll = -v[1] / s;
			double cos_roll = -v[2] / s;
			double r_x = 0;
			double r_w = 0;
			if (cos_roll < 1)
				r_x = SignNonZero(sin_roll) * Math.Sqrt((1 - cos_roll) / 2);
			if (cos_roll > -1)
				r_w = Math.Sqrt((1 + cos_roll) / 2);
			double[] roll_q = new double[] { r_w, r_x, 0, 0 };
			double[] q = Normalize(Multiply(pitch_q, roll_q));
			double sin_half = Math.Sin(angle / 2);
			double cos_half = Math.Cos(angle / 2);
			q = Normalize(Multiply(new double[] { cos_half, 0, 0, sin_half }, q));
			return q;
		}
	}
}
