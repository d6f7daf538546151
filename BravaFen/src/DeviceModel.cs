namespace BravaFen
{
	/// Device model
	public class DeviceModel
	{
		/// <summary>
		/// length in meter
		/// </summary>
		public double Length { get; set; }

		/// <summary>
		/// width in meter
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// depth in meter
		/// </summary>
		public double Depth { get; set; }

		public string DeviceModelThatGaveTheModel { get; set; }

		/// <summary>
		/// acceleration threshold value for static detectrion
		/// </summary>
		public double accelStaticThresh { get; set; }

		/// <summary>
		/// gyroscope threshold value for static detection
		/// </summary>
		public double gyroStaticThresh { get; set; }

		/// <summary>
		/// acceleration threshold for near-static detection
		/// </summary>
		public double accelNearStaticThresh { get; set; }

		/// <summary>
		/// gyroscope threshold for near-static detection
		/// </summary>
		public double gyroNearStaticThresh { get; set; }


		/// <summary>
		/// With 0.5, GyroProcessor accepts sample gaps between 0.5 and 1.5 sample periods as
		/// regular; at 100 Hz that is 5 ms to 15 ms.
		/// </summary>
		double _gyroDtTolerance = 0.5;
		/// <summary>
		/// gyroscope Dt (time delta) tolerance
		/// </summary>
		public double gyroDtTolerance { get { return _gyroDtTolerance; } set { _gyroDtTolerance = value; } }

		double _accelDtTolerance = 0.5;
		/// <summary>
		/// accel Dt (time delta) tolerance
		/// </summary>
		public double accelDtTolerance { get { return _accelDtTolerance; } set { _accelDtTolerance = value; } }

		/// <summary>
		/// gyroscope sample frequence
		/// </summary>
		public double SampleFreq_Gyro { get; set; }

		/// <summary>
		/// accelerometer sampling frequency
		/// </summary>
		public double SampleFreq_Accel { get; set; }

		/// <summary>
		/// maximum angular velocity
		/// </summary>
		public double MaxGyroDPS { get; set; } = 10000.0;

		/// <summary>
		/// maximum acceleration
		/// </summary>
		public double MaxAccelMS2 { get; set; } = 10000.0;

		/// <summary>
		/// translation of the measurement point from the IMU origin
		/// </summary>
		public double[] ImuToMeasPoint { get; set; } = new double[3];

		/// <summary>
		/// correction quarternion from IMU orientation to device model orientation
		/// </summary>
		public double[] ImuBFCorrectQ { get; set; } = { 1, 0, 0, 0};

		bool useGyroCal;
		public bool UseGyroCal { get { return useGyroCal; } set { useGyroCal = value; } }

		bool isCalibrated;
		internal bool IsCalibrated { get { return isCalibrated; } private set { isCalibrated = value; } }

		bool useStick;
		internal bool UseStick { get { return useStick; } private set { useStick = value; } }

		/// <summary>
		/// Twelve values; the setter copies into the existing array, so references obtained from
		/// the getter stay live and the value passed in must hold at least 12 entries.
		/// </summary>
		double[] _ImuCalData_Accel = new double[12];
		public double[] ImuCalData_Accel
		{
			get { return _ImuCalData_Accel; }
			set { for (int i = 0; i < 12; i++) _ImuCalData_Accel[i] = value[i]; }
		}

		double[] _ImuCalData_Gyro = new double[12];
		public double[] ImuCalData_Gyro
		{
			get { return _ImuCalData_Gyro; }
			set { for (int i = 0; i < 12; i++) _ImuCalData_Gyro[i] = value[i]; }
		}

		double[] _ImuCalData_Mag = new double[12];
		public double[] ImuCalData_Mag
		{
			get { return _ImuCalData_Mag; }
			set { for (int i = 0; i < 12; i++) _ImuCalData_Mag[i] = value[i]; }
		}

		/// <summary>
		/// Shared by every model; CreateBravodexONE hands out clones so edits to one model's point
		/// leave these intact.
		/// </summary>
		static double[] bodyMeasPoint = new double[] { -0.005900000000000001, -0.0395, 0.0125 };
		static double[] stickMeasPoint = new double[] { -0.005900000000000001, -0.0455, 0.0225 };

		/// <summary>
		/// Used by CreateBravodexONE, which fills the values itself.
		/// </summary>
		DeviceModel()
		{

		}

		/// <summary>
		/// Near-static thresholds and sample frequencies stay 0 here; GyroProcessor takes 1 /
		/// SampleFreq_Gyro as its sample period, which is infinite at 0.
		/// </summary>
		public DeviceModel(double length, double width, double depth, double statThreshAccel, double statThreshGyro)
		{
			Length = length;
			Width = width;
			Depth = depth;
			accelStaticThresh = statThreshAccel;
			gyroStaticThresh = statThreshGyro;
		}

		public DeviceModel(DeviceModel model)
		{
			// The arrays created by the field initializers receive copies of the values, so the
			// two models share no array.
			CopyFrom(model);
		}

		public void CopyFrom(DeviceModel model)
		{
			Length = model.Length;
			Width = model.Width;
			Depth = model.Depth;
			accelStaticThresh = model.accelStaticThresh;
			gyroStaticThresh = model.gyroStaticThresh;
			accelNearStaticThresh = model.accelNearStaticThresh;
			gyroNearStaticThresh = model.gyroNearStaticThresh;
			gyroDtTolerance = model.gyroDtTolerance;
			accelDtTolerance = model.accelDtTolerance;
			SampleFreq_Gyro = model.SampleFreq_Gyro;
			SampleFreq_Accel = model.SampleFreq_Accel;
			UseGyroCal = model.UseGyroCal;
			IsCalibrated = model.IsCalibrated;
			// The private setters are reachable here because this is the same class.
			UseStick = model.UseStick;
			{
				int i;
				// ImuBFCorrectQ and ImuToMeasPoint are written in place, so the arrays this model
				// holds must have at least 4 and 3 entries.
				for (i = 0; i < 4; i++) ImuBFCorrectQ[i] = model.ImuBFCorrectQ[i];

				for (i = 0; i < 3; i++) ImuToMeasPoint[i] = model.ImuToMeasPoint[i];
				for (i = 0; i < 12; i++)
				{
					_ImuCalData_Accel[i] = model._ImuCalData_Accel[i];
					_ImuCalData_Gyro[i] = model._ImuCalData_Gyro[i];
					_ImuCalData_Mag[i] = model._ImuCalData_Mag[i];
				}
			}
		}

		public static DeviceModel CreateBravodexONE(bool useStick = false)
		{
			DeviceModel model = new DeviceModel();
			model.Length = 0.06;
			model.Width = 0.06;
			model.Depth = 0.018;
			model.accelStaticThresh = 0.05;
			model.gyroStaticThresh = 0.5;
			// Unit quaternion: 0.923879532511² + 0.382683432365² = 1.
			model.ImuBFCorrectQ = new double[] { 0.923879532511, 0, 0, 0.382683432365 };
			// Cloned so later writes into this model's point do not change the shared static
			// array.
			model.ImuToMeasPoint = (double[])(useStick ? stickMeasPoint : bodyMeasPoint).Clone();
			// Nine values in the 3x3 identity pattern followed by three zeros.
			model.ImuCalData_Accel = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
			model.ImuCalData_Gyro = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
			model.ImuCalData_Mag = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
			model.SampleFreq_Accel = 100;
			model.SampleFreq_Gyro = 100;
			model.IsCalibrated = true;
			model.UseStick = useStick;
			return model;
		}

		/// <summary>
		/// length, width and depth as CSV data
		/// </summary>
		/// <returns></returns>
		public string SizeToCSV()
		{
			// Invariant culture keeps '.' as the decimal point whatever the current culture; a
			// separator follows every value, the last one too.
			return Length.ToString(System.Globalization.CultureInfo.InvariantCulture) +
				StringDecryptor.GetString(15915) +
				Width.ToString(System.Globalization.CultureInfo.InvariantCulture) +
				StringDecryptor.GetString(15915) +
				Depth.ToString(System.Globalization.CultureInfo.InvariantCulture) +
				StringDecryptor.GetString(15915);
		}

	}

}
