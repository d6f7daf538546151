/*
 * Works out a physical size for the Android device it runs on and checks that the device has the
 * motion sensors it needs. GetDeviceInfo is the entry point. It builds an instance with default
 * dimensions, names it from the Build fields, and picks at most one manufacturer table by a
 * case-insensitive prefix of Build.Manufacturer. When that table recognises Build.Model, Known is
 * set. All sizes live in the three-slot PhoneSize array, which Width, Length and Depth wrap by
 * index. CheckForMotionSensors and the two threshold methods stand apart from the size tables and
 * read no instance state.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Hardware;
using Java.Lang;

namespace Bravodex.Model
{
	public class DeviceInfo
	{
		/// <summary>
		/// Slot 0 is width, slot 1 is length and slot 2 is depth. The Width, Length and Depth
		/// properties read and write these slots directly, so the array and the properties are two
		/// views of the same storage.
		/// </summary>
		public double[] PhoneSize = new double[3];
		/// <summary>
		/// Set to true only by GetDeviceInfo, and only when a manufacturer table matched
		/// Build.Model. When it is false, PhoneSize still holds the defaults 50, 90 and 5.
		/// </summary>
		public bool Known;
		/// <summary>
		/// Filled by GetDeviceInfo from GetDeviceName, so it combines the manufacturer, model and
		/// product strings.
		/// </summary>
		public string Name;
		/// <summary>
		/// Set only in the last branch of GetDeviceInfo, which is reached only when no listed
		/// manufacturer prefix matched. Otherwise it stays at the default false.
		/// </summary>
		public bool Unsupported;

		/// <summary>
		/// Builds a multi-line report with each line ending in CRLF and two extra blank lines at
		/// the end. The first three lines come from this instance, while the Build lines are read
		/// live when the report is made, so they describe the current device even on an instance
		/// built by hand.
		/// </summary>
		public override string ToString()
		{
			string s = "";
			s = s + "Name: " + this.Name + "\r\n";
			s = s + "Known: " + this.Known.ToString() + "\r\n";
			// Prints width, length and depth in slot order with format N2. That gives two decimals
			// and the current culture's separators, so 73.5 prints as "73.50" under a culture that
			// uses a dot.
			s = s + "PhoneSize: " + this.PhoneSize[0].ToString("N2") + "; " + this.PhoneSize[1].ToString("N2") + "; " + this.PhoneSize[2].ToString("N2") + "\r\n";
			s = s + "Build.Manufacturer: " + Build.Manufacturer + "\r\n";
			s = s + "Build.Model: " + Build.Model + "\r\n";
			s = s + "Build.Product: " + Build.Product + "\r\n";
			s = s + "Build.Id: " + Build.Id + "\r\n";
			// SdkInt is an enum, so ToString gives its member name when one is defined and the raw
			// number otherwise. Release is the version string the platform reports.
			s = s + "Android Version: " + Build.VERSION.Release + " (" + Build.VERSION.SdkInt.ToString() + ")\r\n";
			s += "\r\n\r\n";
			return s;
		}

		/// <summary>
		/// Returns true only when both an accelerometer and a gyroscope are present. For each one
		/// the uncalibrated type is tried first and the calibrated type is the fallback. It only
		/// checks that the sensors exist: no listener is registered and the Sensor objects are not
		/// kept.
		/// </summary>
		public bool CheckForMotionSensors(Context context)
		{
			bool good = true;

			// The cast assumes the context hands back a SensorManager for Context.SensorService.
			// Any other result would throw here before any sensor is looked up.
			SensorManager sensorManager = (SensorManager)context.GetSystemService(Context.SensorService);
			// GetDefaultSensor returns null when the device has no sensor of the requested type.
			// That null is what sends the code on to the calibrated accelerometer.
			Sensor accellSensor = sensorManager.GetDefaultSensor(SensorType.AccelerometerUncalibrated); // Sensor.TYPE_ACCELEROMETER_UNCALIBRATED);
			if (accellSensor == null)
			{
				accellSensor = sensorManager.GetDefaultSensor(SensorType.Accelerometer);  // Sensor.TYPE_ACCELEROMETER);
			}
			// The gyroscope follows the same order as the accelerometer: uncalibrated first,
			// calibrated second.
			Sensor gyroSensor = sensorManager.GetDefaultSensor(SensorType.GyroscopeUncalibrated); // Sensor.TYPE_GYROSCOPE_UNCALIBRATED);
			if (gyroSensor == null)
			{
				gyroSensor = sensorManager.GetDefaultSensor(SensorType.Gyroscope); // Sensor.TYPE_GYROSCOPE);
			}
			// A device that lacks either kind of sensor, even in both its forms, fails the check.
			if (accellSensor == null || gyroSensor == null) good = false;
			// Releases the managed wrapper of the sensor manager obtained above. Nothing in this
			// method touches it afterwards, and the result is already held in good.
			sensorManager.Dispose(); sensorManager = null;
			return good;
		}

		/// <summary>
		/// Alias for slot 0 of PhoneSize. The tables in this class assign it the smaller face
		/// dimension.
		/// </summary>
		public double Width {
			get { return this.PhoneSize[0]; }
			set { this.PhoneSize[0] = value; }
		}
		/// <summary>
		/// Alias for slot 1 of PhoneSize. The tables assign it the larger face dimension.
		/// </summary>
		public double Length {
			get { return this.PhoneSize[1]; }
			set { this.PhoneSize[1] = value; }
		}
		/// <summary>
		/// Alias for slot 2 of PhoneSize, the thickness value in the tables.
		/// </summary>
		public double Depth {
			get { return this.PhoneSize[2]; }
			set { this.PhoneSize[2] = value; }
		}

		/// <summary>
		/// Scales the base threshold by one quarter of itself for each sensitivity level, then
		/// applies a floor of 0.05. With the default 0.1: level 0 gives 0.1, level 2 gives 0.15,
		/// level -2 gives 0.05, and level -3 works out to 0.025, which is clamped up to 0.05.
		/// Higher levels give larger thresholds. The method uses no instance fields.
		/// </summary>
		public double ThresholdAccel(int sensitivityLevel, double AccelStaticThreshold = 0.1)
		{
			double sensitivity = AccelStaticThreshold;
			// This equals base × (1 + 0.25 × level), so level -4 brings the value to exactly zero
			// and anything lower makes it negative before the floor applies.
			sensitivity = sensitivity + (sensitivity * sensitivityLevel * 0.25);
			// The floor also catches a negative result, so the returned value is never below 0.05
			// whatever level or base is passed.
			if (sensitivity < 0.05) sensitivity = 0.05;
			return sensitivity;
		}

		/// <summary>
		/// Uses the same quarter-step scaling as ThresholdAccel, but with a default base of 2.0 and
		/// a floor of 1. Level 1 gives 2.5, level -2 gives 1.0, and level -3 gives 0.5, which is
		/// clamped to 1.
		/// </summary>
		public double ThresholdGyro(int sensitivityLevel, double GyroStaticThreshold = 2.0)
		{
			double sensitivity = GyroStaticThreshold;
			sensitivity = sensitivity + (sensitivity * sensitivityLevel * 0.25);
			// For the default base, every level of -2 or below ends up at 1.
			if (sensitivity < 1) sensitivity = 1;
			return sensitivity;
		}

		/// <summary>
		/// Static factory that reads the Build fields at the moment it is called. Callers get
		/// either sizes from a table with Known set to true, the defaults with Known false, or, for
		/// an unlisted manufacturer caught by the last branch, the defaults with Unsupported true.
		/// </summary>
		public static DeviceInfo GetDeviceInfo()
		{
			DeviceInfo di = new DeviceInfo();
			// These defaults stay in place whenever no table matches. A setter that does match
			// overwrites all three values together.
			di.Length = 90; di.Width = 50; di.Depth = 5;//unknown, defaults
			di.Known = false;
			di.Name = DeviceInfo.GetDeviceName();
			// The prefix checks ignore case and the first manufacturer that matches wins. At most
			// one setter is called, and it receives Build.Model as the string to match. If that
			// setter returns false, Known stays false and Unsupported is not considered, because
			// the final else-if is never reached.
			if (Build.Manufacturer.StartsWith("samsung", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetSamsungSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("huawei", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetHuaweiSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("lge", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetLGESizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("sony", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetSonySizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("motorola", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetMotorolaSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("xiaomi", StringComparison.OrdinalIgnoreCase) || Build.Manufacturer.StartsWith("Redmi", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetXiaomiSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Google", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetGoogleSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("HTC", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetHTCSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Nokia", StringComparison.OrdinalIgnoreCase) || Build.Manufacturer.StartsWith("HMD Global", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetNokiaSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("OnePlus", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetOnePlusSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Oppo", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetOppoSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("ZTE", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetZTESizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Essential", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetEssentialSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Cat", StringComparison.OrdinalIgnoreCase))
			{
				if (DeviceInfo.SetCatSizes(di, Build.Model)) di.Known = true;
			}
			else if (Build.Manufacturer.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase) || Build.Model.StartsWith("Aosp", StringComparison.OrdinalIgnoreCase) || (Build.VERSION.SdkInt < (Android.OS.BuildVersionCodes.M)))//android 6.0 and above are supported
			{
				di.Unsupported = true;
			}
			return di;
		}

		/// <summary>
		/// Tries each Samsung branch in order and writes all three dimensions for the first match,
		/// then returns true. Most tests are Contains, so a code matches anywhere in the model
		/// string. The few StartsWith tests need the model to begin with the code. The tests are
		/// case-sensitive, and dev must be non-null because every branch calls a method on it.
		/// </summary>
		private static bool SetSamsungSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("SM-G900") || dev.Contains("SC-04F") || dev.Contains("SCL23"))
			{
				di.Width = 73; di.Length = 142; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G906"))
			{
				di.Width = 73; di.Length = 142; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G903"))
			{
				di.Width = 73; di.Length = 142; di.Depth = 8;//not in gsmarena
			}
			else if (dev.Contains("SM-G870"))
			{
				di.Width = 73.5; di.Length = 143.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("SM-G920") || dev.Contains("SC-05G"))
			{
				di.Width = 71; di.Length = 143.5; di.Depth = 7;//UK
			}
			else if (dev.Contains("G890A"))
			{
				di.Width = 73.5; di.Length = 147; di.Depth = 8.5;//US
			}
			else if (dev.Contains("SM-G925") || dev.Contains("404SC") || dev.Contains("SC-04G"))
			{
				di.Width = 70; di.Length = 142; di.Depth = 7;//UK
			}
			else if (dev.Contains("SM-G928"))
			{
				di.Width = 76; di.Length = 154.5; di.Depth = 7;//UK
			}
			else if (dev.Contains("SM-G930"))
			{
				di.Width = 69.5; di.Length = 142.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("G891A"))
			{
				di.Width = 75; di.Length = 149; di.Depth = 10;//US
			}
			else if (dev.Contains("SM-G935") || dev.Contains("SC-02H") || dev.Contains("SCV33"))
			{
				di.Width = 72.5; di.Length = 151; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("SM-G950") || dev.Contains("SC-02J") || dev.Contains("SCV36"))
			{
				di.Width = 68; di.Length = 149; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G955") || dev.Contains("SC-03J") || dev.Contains("SCV35"))
			{
				di.Width = 73.5; di.Length = 159.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G892"))
			{
				di.Width = 75; di.Length = 152; di.Depth = 10;////US
			}
			else if (dev.Contains("SM-G960") || dev.Contains("SC-02K") || dev.Contains("SCV38"))
			{
				di.Width = 68.5; di.Length = 147.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("SM-G965") || dev.Contains("SC-03K") || dev.Contains("SCV39"))
			{
				di.Width = 74; di.Length = 158; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("SM-G973"))
			{
				di.Width = 70.5; di.Length = 150; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G975"))
			{
				di.Width = 74; di.Length = 157.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G970"))
			{
				di.Width = 70; di.Length = 142; di.Depth = 8;//UK
			}
			else if (dev.StartsWith("SM-G977"))
			{
				di.Width = 77; di.Length = 162.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-N975"))
			{
				di.Width = 77; di.Length = 162.5; di.Depth = 8;//Country? - assuming same as G977
			}
			else if (dev.Contains("SM-N976"))
			{
				di.Width = 77; di.Length = 162.5; di.Depth = 8;//Country? - assuming same as G977
			}
			else if (dev.Contains("SM-N970"))
			{
				di.Width = 72; di.Length = 151; di.Depth = 8;//UK assuming same as G971
			}
			else if (dev.Contains("SM-N971"))
			{
				di.Width = 72; di.Length = 151; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G980") || dev.Contains("SC-51A") || dev.Contains("SCG01") || dev.Contains("SM-G981"))
			{
				di.Width = 69; di.Length = 151.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G985") || dev.Contains("SM-G986"))
			{
				di.Width = 74; di.Length = 162; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G988"))
			{
				di.Width = 76; di.Length = 167; di.Depth = 9;//UK
			}
			else if (dev.StartsWith("SM-M405"))
			{
				di.Width = 74; di.Length = 155.5; di.Depth = 8;//Europe
			}
			else if (dev.Contains("SM-M305"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 8.5;//India
			}
			else if (dev.Contains("SM-M307"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 9;//US
			}
			else if (dev.Contains("SM-M107"))
			{
				di.Width = 74.5; di.Length = 158.5; di.Depth = 8;//India
			}
			else if (dev.Contains("SM-M205"))
			{
				di.Width = 74.5; di.Length = 156.5; di.Depth = 9;//India
			}
			else if (dev.Contains("SM-A505"))
			{
				di.Width = 74.5; di.Length = 158.5; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("SM-A920"))
			{
				di.Width = 77; di.Length = 162.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G887"))
			{
				di.Width = 75; di.Length = 158.5; di.Depth = 7.5;//UK UK
			}
			else if (dev.Contains("SM-G800"))
			{
				di.Width = 65; di.Length = 131; di.Depth = 9;//UK
			}
			else if (dev.Contains("SM-A320"))
			{
				di.Width = 66; di.Length = 135.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-A520"))
			{
				di.Width = 71.5; di.Length = 146; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-A720"))
			{
				di.Width = 77.5; di.Length = 157; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-A530"))
			{
				di.Width = 70.5; di.Length = 149; di.Depth = 8.5;
			}
			else if (dev.StartsWith("SM-A507"))
			{
				di.Width = 74.5; di.Length = 158.5; di.Depth = 7.5;//UK
			}
			else if (dev.StartsWith("SM-A207"))
			{
				di.Width = 77.5; di.Length = 163.5; di.Depth = 8;//USA
			}
			else if (dev.StartsWith("SM-A908"))
			{
				di.Width = 76.5; di.Length = 165; di.Depth = 8.5;//Hong Kong
			}
			else if (dev.StartsWith("SM-A705") || dev.StartsWith("SM-A707"))
			{
				di.Width = 76.5; di.Length = 164.5; di.Depth = 8;//USA
			}
			else if (dev.StartsWith("SM-A805"))
			{
				di.Width = 76.5; di.Length = 165; di.Depth = 9.5;//Hong Kong
			}
			else if (dev.Contains("SM-J530"))
			{
				di.Width = 71.5; di.Length = 146; di.Depth = 8;//Hong Kong
			}
			else if (dev.Contains("SM-J730"))
			{
				di.Width = 75; di.Length = 152.5; di.Depth = 8;//India
			}
			else if (dev.Contains("SM-G615F"))
			{
				di.Width = 79; di.Length = 156.5; di.Depth = 8;//India
			}
			else if (dev.Contains("SM-N920"))
			{
				di.Width = 76; di.Length = 153; di.Depth = 7.5;//Europe
			}
			else if (dev.Contains("SM-N950") || dev.Contains("SCV37") || dev.Contains("SC-01K"))
			{
				di.Width = 75; di.Length = 162.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("SM-N960"))
			{
				di.Width = 76.5; di.Length = 162; di.Depth = 9;//UK
			}
			else if (dev.Contains("SM-C5010") || dev.Contains("SM-C5018"))
			{
				di.Width = 71.5; di.Length = 145.7; di.Depth = 7;//Malaysia/India
			}
			else if (dev.Contains("SM-C701F") || dev.Contains("SM-C7010") || dev.Contains("SM-C7018"))
			{
				di.Width = 77; di.Length = 156.5; di.Depth = 7;//Malaysia
			}
			else if (dev.Contains("SM-A515"))
			{
				di.Width = 73.5; di.Length = 158.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-A516"))
			{
				di.Width = 73.5; di.Length = 159; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("SM-A715"))
			{
				di.Width = 76; di.Length = 163.5; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("SM-A716"))
			{
				di.Width = 75.5; di.Length = 162.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G770"))
			{
				di.Width = 75.5; di.Length = 162.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("SM-G715"))
			{
				di.Width = 76.5; di.Length = 160; di.Depth = 10;//UK
			}
			else if (dev.Contains("SM-T866"))
			{
				di.Width = 159.5; di.Length = 244.5; di.Depth = 5.5;//UK/Wifi/Advertised 12.4"
			}
			else if (dev.Contains("SM-T865") || dev.Contains("SM-T867") || dev.Contains("SM-T860"))
			{
				di.Width = 159.5; di.Length = 244.5; di.Depth = 5.5;//UK Advertised 12.4" (NZ/LTE)
			}
			else if (dev.Contains("SM-P615") || dev.Contains("SM-P617") || dev.Contains("SM-P610"))
			{
				// Samsung Galaxy Tab S6 Lite (Advertised 10.4" - 1920×1200)
				di.Width = 154.5; di.Length = 244.5; di.Depth = 7; //UK
			}
			else if (dev.Contains("SM-M315"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 9;//India
			}
			else if (dev.Contains("SM-M215"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 9;//India
			}
			else if (dev.Contains("SM-A415"))
			{
				di.Width = 70; di.Length = 150; di.Depth = 8;//India
			}
			else if (dev.Contains("SM-A315"))
			{
				di.Width = 73; di.Length = 159.5; di.Depth = 8.5;//India
			}
			else
			{
				// When no branch matches, di keeps whatever dimensions it already had, which are
				// the defaults when called from GetDeviceInfo. The false result leaves Known
				// unset.
				ok = false;
			}
			return ok;
		}


		/// <summary>
		/// Huawei table with the same first-match-wins walk. It mixes Contains tests on model
		/// families with Equals tests, which require the whole model string to match exactly and
		/// case-sensitively, as in the PCT, HMA, SNE, ANE and MAR branches.
		/// </summary>
		private static bool SetHuaweiSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("VTR-"))
			{
				di.Width = 69.5; di.Length = 145.5; di.Depth = 7;//UK
			}
			else if (dev.Contains("VKY-AL00") || dev.Contains("VKY-L09") || dev.Contains("VKY-L29") || dev.Contains("VKY-TL00"))
			{
				di.Width = 74; di.Length = 153.5; di.Depth = 7;//? Hong Kong
			}
			else if (dev.Contains("WAS-L03T") || dev.Contains("WAS-LX1") || dev.Contains("WAS-LX2") || dev.Contains("WAS-LX3"))
			{
				di.Width = 72; di.Length = 146.5; di.Depth = 7;//UK
			}
			else if (dev.Contains("STK-L21"))
			{
				di.Width = 77.5; di.Length = 163.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("COR-L29") || dev.Contains("COR-AL10") || dev.Contains("COR-AL00") || dev.Contains("COR-L09"))
			{
				di.Width = 74.5; di.Length = 158; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("MHA-AL00") || dev.Contains("MHA-L09") || dev.Contains("MHA-L29") || dev.Contains("MHA-TL00"))
			{
				di.Width = 79; di.Length = 157; di.Depth = 8;
			}
			else if (dev.Contains("STF-AL00") || dev.Contains("STF-AL10") || dev.Contains("STF-L09") || dev.Contains("STF-TL10"))
			{
				di.Width = 71; di.Length = 147.5; di.Depth = 7.5;//US
			}
			else if (dev.Contains("FRD-AL00") || dev.Contains("FRD-AL10") || dev.Contains("FRD-DL00") || dev.Contains("FRD-L04") || dev.Contains("FRD-L09")
				|| dev.Contains("FRD-L14") || dev.Contains("FRD-L19") || dev.Contains("FRD-TL00"))
			{
				di.Width = 71; di.Length = 145.5; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("EVA-AL00") || dev.Contains("EVA-AL10") || dev.Contains("EVA-CL00") || dev.Contains("EVA-DL00")
				|| dev.Contains("EVA-L09") || dev.Contains("EVA-L19") || dev.Contains("EVA-L29") || dev.Contains("EVA-TL00"))
			{
				di.Width = 71; di.Length = 145; di.Depth = 7;//UK
			}
			else if (dev.Contains("HW-01K") || dev.Contains("CLT-AL00") || dev.Contains("CLT-AL01") || dev.Contains("CLT-L04") || dev.Contains("CLT-L09")
				|| dev.Contains("CLT-L29") || dev.Contains("CLT-TL00") || dev.Contains("CLT-TL01"))
			{
				di.Width = 74; di.Length = 155; di.Depth = 8;
			}
			else if (dev.Equals("PCT-AL10") || dev.Equals("PCT-L29") || dev.Equals("PCT-TL10"))
			{
				di.Width = 75.5; di.Length = 157; di.Depth = 8;//UK
			}
			else if (dev.Contains("LYA-L0C") || dev.Contains("LYA-L29"))
			{
				di.Width = 72.5; di.Length = 158; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("YAL-AL10") || dev.Contains("YAL-L41"))
			{
				di.Width = 74; di.Length = 154.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("YAL-AL00") || dev.Contains("YAL-L21") || dev.Contains("YAL-TL00"))
			{
				di.Width = 74; di.Length = 154.5; di.Depth = 8;
			}
			else if (dev.Equals("HMA-L29"))
			{
				di.Width = 72.5; di.Length = 158; di.Depth = 8.5;//UK
			}
			else if (dev.Equals("SNE-LX1"))
			{
				di.Width = 75.5; di.Length = 158.5; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("ANE-LX2J") || dev.Equals("HWV32"))
			{
				di.Width = 76; di.Length = 159; di.Depth = 8.5;//UK/Japan
			}
			else if (dev.Contains("ELE-AL00") || dev.Contains("ELE-L04") || dev.Contains("ELE-L09") || dev.Contains("ELE-L29") || dev.Contains("ELE-TL00"))
			{
				di.Width = 71.5; di.Length = 149; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("VOG-AL00") || dev.Contains("VOG-AL10") || dev.Contains("VOG-L04") || dev.Contains("VOG-L09") || dev.Contains("VOG-L29")
				|| dev.Contains("VOG-TL00") || dev.Equals("HW-02L"))
			{
				di.Width = 73.5; di.Length = 158; di.Depth = 8.5;//UK
			}
			else if (dev.Equals("MAR-LX1A") || dev.Equals("MAR-LX1M") || dev.Equals("MAR-LX2") || dev.Equals("MAR-LX3A")
				|| dev.Equals("MAR-AL00") || dev.Equals("MAR-TL00"))
			{
				di.Width = 72.5; di.Length = 153; di.Depth = 7.5;//UK?
			}
			else if (dev.Contains("BLA-A09") || dev.Contains("BLA-AL00") || dev.Contains("BLA-L09") || dev.Contains("BLA-L29") || dev.Contains("BLA-TL00"))
			{
				di.Width = 74.5; di.Length = 154; di.Depth = 8;
			}
			else if (dev.Contains("PIC-AL00") || dev.Contains("PIC-TL00"))
			{
				di.Width = 69; di.Length = 142; di.Depth = 7;
			}
			else if (dev.Contains("PRA-LA1") || dev.Contains("PRA-LX1"))
			{
				di.Width = 73; di.Length = 147; di.Depth = 7.5;
			}
			else if (dev.Contains("Nexus 6P"))
			{
				di.Width = 79; di.Length = 159.5; di.Depth = 7.5;
			}
			else if (dev.Contains("STK-L21") || dev.Contains("STK-LX1"))
			{
				di.Width = 77; di.Length = 163; di.Depth = 9;
			}
			else
			{
				// No Huawei pattern matched, so di is left unchanged and the caller keeps the
				// defaults.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// LG table. Several tests use short partial codes such as "LG-H83" or "LG-H91", which
		/// match every model containing that text, so one branch covers a whole family of suffixes.
		/// Earlier branches take precedence over these broad ones.
		/// </summary>
		private static bool SetLGESizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("LG-H870") || dev.Contains("LG-H871") || dev.Contains("LG-H872") || dev.Contains("LG-H873") || dev.Contains("LGM-G600"))//also known as: AS991, F850, F851S, H870DS, H870KR, H871, H871PR, H872, H872PR, H873DS, H873KR, LG-H873, LGH871, LGH872, LGM-G600L, LGM-G600S, LGM-G600V, LGV20, RS987
			{
				di.Width = 72; di.Length = 149; di.Depth = 8;//Europe
			}
			else if (dev.Contains("LM-G820"))//Also known as: G8, [G820N, L-51A, [G820TM], [G820UM]
			{
				di.Width = 72; di.Length = 152; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("LM-G810"))
			{
				di.Width = 76.5; di.Length = 155.5; di.Depth = 8;//Europe
			}
			else if (dev.Equals("LM-V405") || dev.Equals("LM-V409N"))
			{
				di.Width = 75.5; di.Length = 159; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("LM-V500") || dev.Contains("LM-V450"))
			{
				di.Width = 76; di.Length = 159; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("LM-V510"))
			{
				di.Width = 76; di.Length = 159.5; di.Depth = 8.5;
			}
			else if (dev.Contains("LM-V600"))
			{
				di.Width = 77.5; di.Length = 169.5; di.Depth = 9;
			}
			else if (dev.Contains("LG-G710") || dev.Contains("LM-G710"))
			{
				di.Width = 72; di.Length = 153; di.Depth = 8;//UK
			}
			else if (dev.Contains("LG-F700") || dev.Contains("LG-H820") || dev.Contains("LG-H83") || dev.Contains("LG-H85") || dev.Contains("LG-H86")
				|| dev.Contains("LGAS992") || dev.Contains("LGLS992") || dev.Contains("LGUS992") || dev.Contains("RS988") || dev.Contains("VS987"))
			{
				di.Width = 74; di.Length = 149.5; di.Depth = 7.5;
			}
			else if (dev.Contains("AS986") || dev.Contains("LG-AS811") || dev.Contains("LG-AS991") || dev.Contains("LG-F500K") || dev.Contains("LG-F500L")
				|| dev.Contains("LG-F500S") || dev.Contains("LG-H810") || dev.Contains("LG-H811") || dev.Contains("LG-H812") || dev.Contains("LG-H815")
				|| dev.Contains("LG-H818") || dev.Contains("LG-H819") || dev.Contains("LGLS991") || dev.Contains("LGUS991") || dev.Contains("LGV32") || dev.Contains("VS986"))
			{
				di.Width = 76; di.Length = 149; di.Depth = 10;
			}
			else if (dev.Contains("LG-M700") || dev.Contains("LG-M703") || dev.Contains("LG-US700") || dev.Contains("LGM-X600"))
			{
				di.Width = 69.5; di.Length = 142.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("LG-H970") || dev.Contains("LGM-X800K") || dev.Contains("LGM-X800L"))
			{
				di.Width = 72; di.Length = 149; di.Depth = 8;//UK //Hong Kong?
			}
			else if (dev.Contains("LG-F600") || dev.Contains("LG-H90") || dev.Contains("LG-H96") || dev.Contains("RS987") || dev.Contains("VS990"))
			{
				di.Width = 79.5; di.Length = 159.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("LG-F800") || dev.Contains("LG-H91") || dev.Contains("LG-H990") || dev.Contains("LG-LS997") || dev.Contains("LG-US996") || dev.Contains("LGV34") || dev.Contains("VS995"))
			{
				di.Width = 78; di.Length = 159.5; di.Depth = 7.5;
			}
			else if (dev.Contains("L-01J"))
			{
				di.Width = 72; di.Length = 149; di.Depth = 8;//Japan
			}
			else if (dev.Contains("LG-H93") || dev.Contains("LG-LS998") || dev.Contains("LG-US998") || dev.Contains("LGM-V300") || dev.Contains("VS996"))
			{
				di.Width = 75.5; di.Length = 151.5; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("LMX130IM"))
			{
				di.Width = 76; di.Length = 156; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("LM-X440"))
			{
				di.Width = 76.5; di.Length = 159; di.Depth = 8;//UK
			}
			else if (dev.Contains("LM-X600"))
			{
				di.Width = 80; di.Length = 157.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("901LG") || dev.Contains("LM-G850"))
			{
				di.Width = 76; di.Length = 159.5; di.Depth = 8.5;
			}
			else if (dev.Contains("LM-Q630"))
			{
				di.Width = 77.5; di.Length = 164.5; di.Depth = 8.5;
			}
			else if (dev.Contains("LM-Q925"))
			{
				di.Width = 72; di.Length = 153; di.Depth = 8;//UK
			}
			else
			{
				// No LG pattern matched, so the dimensions and Known are left as they were.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Sony table, where Contains tests on model codes are mixed with exact Equals lists.
		/// Because the first match wins, a Contains test appearing earlier catches any model
		/// containing its text before later branches are checked.
		/// </summary>
		private static bool SetSonySizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("G8141") || dev.Contains("G8142") || dev.Contains("SO-04"))
			{
				di.Width = 77; di.Length = 156; di.Depth = 8;
			}
			else if (dev.Contains("601SO") || dev.Contains("F8331") || dev.Contains("F8332") || dev.Contains("SO-01J") || dev.Contains("SOV34"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 8;//UK
			}
			else if (dev.Contains("602SO") || dev.Contains("G8231") || dev.Contains("G8232") || dev.Contains("SO-03J") || dev.Contains("SOV35"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 8;//UK
			}
			else if (dev.Contains("G8341") || dev.Contains("G8342") || dev.Contains("G8343") || dev.Contains("SO-01K"))
			{
				di.Width = 73.5; di.Length = 148; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("G8441") || dev.Contains("SO-02K"))
			{
				di.Width = 64; di.Length = 129; di.Depth = 9.5;//UK
			}
			else if (dev.Contains("E6833"))
			{
				di.Width = 76; di.Length = 154.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("E6633") || dev.Contains("E6683"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7.5;
			}
			else if (dev.Contains("E6853") || dev.Contains("E6883") || dev.Contains("SO-03H"))
			{
				di.Width = 76; di.Length = 154.5; di.Depth = 8;
			}
			else if (dev.Contains("E5803") || dev.Contains("E5823") || dev.Contains("SO-02H"))
			{
				di.Width = 65; di.Length = 127; di.Depth = 9;//UK
			}
			else if (dev.Contains("501SO") || dev.Contains("E6603") || dev.Contains("E6653") || dev.Contains("SO-01H") || dev.Contains("SOV32"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7.5;//UK
															   //2017 Xperia XZ: 72 x 146 x 7.5
															   //2016 Xperia X: 74 x 147 x 7.6	
			}
			else if (dev.Contains("402SO") || dev.Contains("SO-03G") || dev.Contains("SOV31"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7;//UK
															 //2016 Xperia X Performance: 72 x 146 x 7
			}
			else if (dev.Contains("E6508"))
			{
				di.Width = 72.5; di.Length = 144.5; di.Depth = 8.5;
			}
			else if (dev.Contains("401SO") || dev.Contains("D6603") || dev.Contains("D6616") || dev.Contains("D6643") || dev.Contains("D6646")
				|| dev.Contains("D6653") || dev.Contains("SO-01G") || dev.Contains("SOL26") || dev.Contains("D6603"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7.5;
			}
			else if (dev.Contains("E6553"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7;//UK
															 //2015 Xperia Z3+ is 72 x 146 x 7, whilst the Xperia X Performance is 72 x 146 x 7.2 according to wikipedia
			}
			else if (dev.Contains("D5803") || dev.Contains("D5833") || dev.Contains("SO-02G") || dev.Contains("D5803"))
			{
				di.Width = 65; di.Length = 127.5; di.Depth = 8.5;//UK
			}
			else if (dev.Equals("801SO") || dev.Equals("H8416") || dev.Equals("H9436") || dev.Equals("H9493") || dev.Equals("SO-01L") || dev.Equals("SOV39"))
			{
				di.Width = 73; di.Length = 158; di.Depth = 10;
			}
			else if (dev.Contains("D6633") || dev.Contains("D6683"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7.5;
			}
			else if (dev.Contains("E6533"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 7;//UK
			}
			else if (dev.Contains("J8210") || dev.Contains("J9210"))
			{
				di.Width = 68; di.Length = 158; di.Depth = 8;//UK
			}
			else if (dev.Equals("802SO") || dev.Equals("J8110") || dev.Equals("J8170") || dev.Equals("J9110") || dev.Equals("SO-03L") || dev.Equals("SOV40"))//SOV40 - might need closer check (is mmwave only supported?)
			{
				di.Width = 72; di.Length = 167; di.Depth = 8;//UK
			}
			else if (dev.Equals("SO-51A") || dev.Equals("SOG01"))
			{
				di.Width = 71; di.Length = 165; di.Depth = 7.5;//Japan
			}
			else if (dev.Contains("H8314") || dev.Contains("H8324") || dev.Contains("SO-05K"))
			{
				di.Width = 65; di.Length = 135; di.Depth = 12;
			}
			else if (dev.Equals("702SO") || dev.Equals("H8216") || dev.Equals("H8266") || dev.Equals("H8276") || dev.Equals("H8296") || dev.Equals("SO-03K") || dev.Equals("SOV37"))
			{
				di.Width = 72; di.Length = 153; di.Depth = 11;//UK
			}
			else if (dev.Equals("H8116") || dev.Equals("H8166") || dev.Equals("SO-04K") || dev.Equals("SOV38"))
			{
				di.Width = 80; di.Length = 158; di.Depth = 12;//UK
			}
			else
			{
				// No Sony pattern matched, so di is left untouched.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Motorola table matched on the marketing-style model names. Order matters here: each
		/// "Plus", "power" and "play" variant is tested before the bare "Moto G (7)" or "Moto G(7)"
		/// text, because the bare text would also match the variant. Many tests ignore case, with
		/// and without the space before the bracket.
		/// </summary>
		private static bool SetMotorolaSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			// Ignores case, so "moto g(7) plus" matches as well as "Moto G(7) Plus".
			if (dev.Contains("Moto G (7) Plus", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(7) Plus", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 75.5; di.Length = 157; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("Moto G (7) power", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(7) power", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 76; di.Length = 159.5; di.Depth = 9.5;//UK
			}
			else if (dev.Contains("Moto G (7) play", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(7) play", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 71.5; di.Length = 147.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("Moto G (7)", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(7)", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 75.5; di.Length = 157; di.Depth = 8;//UK
			}
			else if (dev.Contains("Moto G(8) play", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 75.5; di.Length = 157.5; di.Depth = 9;//US
			}
			else if (dev.Contains("Moto G(8) plus", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 76; di.Length = 158.5; di.Depth = 9;//US
			}
			else if (dev.Equals("Moto G(8) power", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 76; di.Length = 156; di.Depth = 9.5;//US
			}
			else if (dev.Equals("moto g(8)"))
			{
				di.Width = 76; di.Length = 161.5; di.Depth = 9;//moto g8
			}
			else if (dev.Equals("moto g(8) power lite") || dev.Equals("moto g8 power lite"))
			{
				di.Width = 76; di.Length = 165; di.Depth = 9;
			}
			else if (dev.Equals("moto g power"))
			{
				di.Width = 76; di.Length = 160; di.Depth = 9.5;
			}
			else if (dev.Equals("moto g stylus"))
			{
				di.Width = 76; di.Length = 158.5; di.Depth = 9;
			}
			else if (dev.Contains("Moto G (6) Plus", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(6) Plus", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 75.5; di.Length = 160; di.Depth = 8;//UK
			}
			else if (dev.Contains("Moto G (6) play", StringComparison.OrdinalIgnoreCase) || dev.Contains("Moto G(6) play", StringComparison.OrdinalIgnoreCase))
			{
				di.Width = 72; di.Length = 154.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("Moto G (6)") || dev.Contains("moto G (6)") || dev.Contains("XT1925") || dev.Contains("XT1790"))
			{
				di.Width = 72.5; di.Length = 154; di.Depth = 8.5;//UK //XT1925 = Amazon Prime Edition 3GB/32GB
			}
			else if (dev.Contains("Moto G (5) Plus"))
			{
				di.Width = 74; di.Length = 150; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("Moto G (5)"))
			{
				di.Width = 73; di.Length = 144.5; di.Depth = 9.5;//UK
															 //Moto G (5s): 144.1 x 73.4 x 8.99 mm (5.67 x 2.89 x 0.35 in)
			}
			else if (dev.Contains("Moto G (4)"))
			{
				di.Width = 76.5; di.Length = 153; di.Depth = 10;//UK
			}
			else if (dev.Contains("Nexus 6"))
			{
				di.Width = 83; di.Length = 159.5; di.Depth = 10;
			}
			else if (dev.Contains("XT1575") || dev.Contains("XT1572") || dev.Contains("XT1570"))
			{
				di.Width = 76; di.Length = 154; di.Depth = 11;
			}
			else if (dev.Contains("Moto Z (2)") || dev.Contains("XT1789-05"))
			{
				di.Width = 76; di.Length = 155.5; di.Depth = 6;//UK
			}
			else if (dev.Contains("XT1650"))
			{
				di.Width = 75.5; di.Length = 153.5; di.Depth = 5;//UK
			}
			else if (dev.Contains("XT1563") || dev.Contains("XT1635"))
			{
				di.Width = 76.5; di.Length = 156.5; di.Depth = 7;//UK
			}
			else if (dev.Contains("XT1710") || dev.Contains("Moto Z2 Play"))
			{
				di.Width = 76; di.Length = 156; di.Depth = 6;
			}
			else if (dev.Equals("motorola one vision"))
			{
				di.Width = 71; di.Length = 160; di.Depth = 8.5;//US
			}
			else if (dev.Equals("motorola one action"))
			{
				di.Width = 71; di.Length = 160; di.Depth = 9;//US
			}
			else if (dev.Equals("motorola one macro"))
			{
				di.Width = 75.5; di.Length = 157.5; di.Depth = 9;//US
			}
			else if (dev.Equals("motorola one hyper"))
			{
				di.Width = 76.5; di.Length = 162; di.Depth = 9;//US
			}
			else if (dev.Equals("motorola razr"))
			{
				di.Width = 72; di.Length = 172; di.Depth = 7;//US
			}
			else if (dev.Equals("motorola edge"))
			{
				di.Width = 71; di.Length = 161.5; di.Depth = 9.5;//US
			}
			else if (dev.Equals("motorola edge plus"))
			{
				di.Width = 71.5; di.Length = 161; di.Depth = 9.5;//US
			}
			else
			{
				// No Motorola pattern matched, so di keeps its previous values.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Xiaomi table, reached from either the xiaomi or the Redmi manufacturer prefix. It mixes
		/// Contains tests, such as "MI 6", which also catches longer names like "MI 6X", with exact
		/// Equals and == tests. All of them are case-sensitive.
		/// </summary>
		private static bool SetXiaomiSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("MI 6"))
			{
				di.Width = 70.5; di.Length = 145; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("MI 9"))
			{
				di.Width = 74.5; di.Length = 157.5; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("MI 9 SE"))
			{
				di.Width = 70.5; di.Length = 147.5; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("MI 8 Pro") || dev.Equals("MI 8 UD"))
			{
				di.Width = 75; di.Length = 155; di.Depth = 7.5;//UK - assuming same as the mi8
			}
			else if (dev.Equals("MI 8 Lite"))
			{
				di.Width = 76; di.Length = 156.5; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("MI 8 Explorer Edition") || dev.Equals("MI 8"))
			{
				di.Width = 75; di.Length = 155; di.Depth = 7.5;//UK
			}
			else if (dev == "MI 5")//UK
			{
				di.Width = 69; di.Length = 144.5; di.Depth = 7.5;
			}
			else if (dev == "MI 5X")
			{
				di.Width = 76; di.Length = 155.5; di.Depth = 7.5;
			}
			else if (dev.Contains("Redmi Note 4"))
			{
				di.Width = 76; di.Length = 151; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("Redmi Note 3"))
			{
				di.Width = 76; di.Length = 150; di.Depth = 8.5;
			}
			else if (dev.Contains("Redmi Note 5"))
			{
				di.Width = 75.5; di.Length = 158.5; di.Depth = 8;
			}
			else if (dev.Contains("Redmi Note 7 Pro"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 8;
			}
			else if (dev.Equals("Redmi Note 7"))
			{
				di.Width = 75; di.Length = 159; di.Depth = 8;
			}
			else if (dev.Equals("M2003J15SC"))
			{
				di.Width = 77; di.Length = 162.5; di.Depth = 9;
			}
			else if (dev.Equals("Redmi Note 9 Pro"))
			{
				di.Width = 76.5; di.Length = 166; di.Depth = 9;
			}
			else if (dev.Contains("Redmi K20 Pro"))//other name: 'Mi 9T Pro',
			{
				di.Width = 74.5; di.Length = 156.5; di.Depth = 9;
			}
			else if (dev.Contains("Redmi K30 Pro"))
			{
				di.Width = 75.5; di.Length = 163.5; di.Depth = 9;
			}
			else if (dev.Contains("POCO F2 Pro"))
			{
				di.Width = 75.5; di.Length = 163.5; di.Depth = 9;
			}
			else if (dev.Contains("Mi Note 10 Lite") || dev.Equals("toco"))
			{
				di.Width = 74; di.Length = 158; di.Depth = 9.5;
			}
			else if (dev.Equals("Mi A2"))
			{
				di.Width = 75.5; di.Length = 158.5; di.Depth = 7.5;//UK
			}
			else if (dev.Equals("Mi A2 Lite"))
			{
				di.Width = 71.5; di.Length = 149.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("POCOPHONE F1"))
			{
				di.Width = 75.5; di.Length = 155.5; di.Depth = 9;
			}
			else
			{
				// No Xiaomi pattern matched, so di is not modified.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Google table using only exact, case-sensitive Equals tests. Because of that, the order
		/// of branches does not matter: "Pixel 3" never catches "Pixel 3 XL".
		/// </summary>
		private static bool SetGoogleSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Equals("Pixel 3"))
			{
				di.Width = 68; di.Length = 145.5; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 3 XL"))
			{
				di.Width = 76.5; di.Length = 158; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 3a"))
			{
				di.Width = 70; di.Length = 151.5; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 3a XL"))
			{
				di.Width = 76; di.Length = 160; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 4"))
			{
				di.Width = 69; di.Length = 147; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 4 XL"))
			{
				di.Width = 75; di.Length = 160.5; di.Depth = 8;
			}
			else if (dev.Equals("Pixel 2"))
			{
				di.Width = 69.5; di.Length = 145.5; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel 2 XL"))
			{
				di.Width = 76.5; di.Length = 158; di.Depth = 8;//UK
			}
			else if (dev.Equals("Pixel XL"))
			{
				di.Width = 75.5; di.Length = 154.5; di.Depth = 8.5;//UK
			}
			else if (dev.Equals("Pixel"))
			{
				di.Width = 69.5; di.Length = 143.5; di.Depth = 8.5;//UK
			}
			else
			{
				// No Pixel name matched exactly, so di is left unchanged.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// HTC table where order matters for the Contains tests. "HTC U11 life" is checked before
		/// "HTC U11", and "HTC 10 evo" before "HTC 10", because the shorter text is part of the
		/// longer name.
		/// </summary>
		private static bool SetHTCSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("HTC U11 life") || dev.Contains("HTC U11 Life"))
			{
				di.Width = 73; di.Length = 149; di.Depth = 8;//Europe
			}
			else if (dev.Contains("HTC U11") || dev.Contains("HTC U-3w") || dev.Contains("HTC_U-3u") || dev.Contains("HTC 2PZC100") || dev.Contains("601HT") || dev.Contains("HTV33")
				|| dev.Contains("2PZC5"))
			{
				di.Width = 76; di.Length = 154; di.Depth = 8;//UK
			}
			else if (dev.Equals("EXODUS 1"))
			{
				di.Width = 74; di.Length = 156.5; di.Depth = 8.5;//UK
			}
			else if (dev.Equals("HTC 2Q7A100"))
			{
				di.Width = 74; di.Length = 156.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("HTC U12 life") || dev.Contains("HTC 2Q6E1"))
			{
				di.Width = 75.5; di.Length = 158.5; di.Depth = 8.5;
			}
			else if (dev.Contains("HTC 2Q55300") || dev.Contains("HTC 2Q551") || dev.Contains("HTC U12+") || dev.Contains("HTC 2Q552"))
			{
				di.Width = 74; di.Length = 156.5; di.Depth = 8.5;//UK
			}
			else if (dev.Contains("HTC 10 evo") || dev.Contains("HTC_M10f"))
			{
				di.Width = 77.5; di.Length = 153.5; di.Depth = 8;
			}
			else if (dev.Contains("HTC 10") || dev.Contains("HTC 2PS63") || dev.Contains("HTC M10u") || dev.Contains("HTC 2PS6200") || dev.Contains("HTC_M10h")
				|| dev.Contains("HTV32") || dev.Contains("2PS64") || dev.Contains("HTC6545LVW") || dev.Contains("MSM8996 for arm64"))
			{
				di.Width = 72; di.Length = 146; di.Depth = 9;//UK
			}
			else if (dev.Contains("HTC U-1w") || dev.Contains("HTC U Ultra") || dev.Contains("HTC_U-1u") || dev.Contains("HTC 2PZF1"))
			{
				di.Width = 80; di.Length = 162.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("HTC Wildfire X"))
			{
				di.Width = 75; di.Length = 156.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("2Q7A100"))
			{
				di.Width = 76; di.Length = 156.5; di.Depth = 8;//UK
			}
			else
			{
				// No HTC pattern matched, so di keeps its previous values.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Nokia table, shared by the Nokia and HMD Global prefixes. It matches TA- hardware codes
		/// with Contains and marketing names with a mix of exact and partial tests.
		/// </summary>
		private static bool SetNokiaSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("TA-1020") || dev.Contains("TA-1028") || dev.Contains("TA-1032") || dev.Contains("TA-1038"))
			{
				di.Width = 71.5; di.Length = 143.5; di.Depth = 8.5;
			}
			else if (dev.Contains("TA-1024") || dev.Contains("TA-1027") || dev.Contains("TA-1044") || dev.Contains("TA-1053"))
			{
				di.Width = 72.5; di.Length = 149.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("TA-1000") || dev.Contains("TA-1003") || dev.Contains("TA-1021") || dev.Contains("TA-1025") || dev.Contains("TA-1033") || dev.Contains("TA-1039"))
			{
				di.Width = 76; di.Length = 154; di.Depth = 8;//UK
			}
			else if (dev.Contains("TA-1004") || dev.Contains("TA-1012") || dev.Contains("TA-1052"))
			{
				di.Width = 73.5; di.Length = 151.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("TA-1041"))
			{
				di.Width = 71.5; di.Length = 141; di.Depth = 8;//UK
			}
			else if (dev.Equals("Nokia 6.1 Plus") || dev.Equals("Nokia X6"))
			{
				di.Width = 71; di.Length = 147; di.Depth = 8;//UK
			}
			else if (dev.Equals("Nokia 6.1"))
			{
				di.Width = 76; di.Length = 149; di.Depth = 8;//UK
			}
			else if (dev.Equals("Nokia X71"))
			{
				di.Width = 76.5; di.Length = 157; di.Depth = 8;//UK
			}
			else if (dev.Contains("Nokia 9"))
			{
				di.Width = 75; di.Length = 155; di.Depth = 8;//UK
			}
			else if (dev.Contains("Nokia 3.1 A") || dev.Contains("Nokia 3.1 C"))
			{
				di.Width = 72; di.Length = 152.5; di.Depth = 9.5;//UK
			}
			else if (dev.Contains("Nokia 7.2") || dev.Contains("Nokia 6.2"))
			{
				di.Width = 75; di.Length = 160; di.Depth = 8.5;//UK
			}
			else
			{
				// No Nokia pattern matched, so di is not modified.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// OnePlus table matched on model codes with Contains. Several codes share identical sizes
		/// but are kept as separate branches.
		/// </summary>
		private static bool SetOnePlusSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("A5010"))//UK
			{
				di.Width = 75; di.Length = 156; di.Depth = 7.5;
			}
			else if (dev.Contains("A6003"))
			{
				di.Width = 75.4; di.Length = 155.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("A6013"))
			{
				di.Width = 75; di.Length = 157.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("GM1905"))
			{
				di.Width = 75; di.Length = 157.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("GM1917") || dev.Contains("GM1915"))
			{
				di.Width = 76; di.Length = 162.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("GM1920"))
			{
				di.Width = 76; di.Length = 156.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("HD1905"))
			{
				di.Width = 75; di.Length = 157.5; di.Depth = 8;//UK
			}
			else if (dev.Contains("HD1913"))
			{
				di.Width = 76; di.Length = 162.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("HD1925"))
			{
				di.Width = 76; di.Length = 162.5; di.Depth = 9;//UK
			}
			else if (dev.Contains("IN2013"))
			{
				di.Width = 73; di.Length = 160; di.Depth = 8;//UK
			}
			else if (dev.Contains("IN2017"))
			{
				di.Width = 73; di.Length = 160; di.Depth = 8;//UK
			}
			else if (dev.Contains("IN2019"))
			{
				di.Width = 73; di.Length = 160; di.Depth = 8;//UK
			}
			else if (dev.Contains("IN2023"))//UK
			{
				di.Width = 74; di.Length = 165.5; di.Depth = 8.5;
			}
			else if (dev.Contains("A5000"))
			{
				di.Width = 74; di.Length = 154; di.Depth = 7.5;//UK
			}
			else if (dev.Contains("A3000"))
			{
				di.Width = 74.5; di.Length = 152.5; di.Depth = 7.5;
			}
			else
			{
				// No OnePlus code matched, so di keeps its previous values.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Oppo table. The "R9sPlus" and "R9s Plus" tests must come before the plain "R9s" Contains
		/// test at the end, because that test would also match the Plus names.
		/// </summary>
		private static bool SetOppoSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("R9sPlus") || dev.Contains("R9s Plus") || dev.Contains("CPH1611"))
			{
				di.Width = 81; di.Length = 163.5; di.Depth = 7.5;
			}
			else if (dev.Equals("RMX1801"))//??international and/or Realme 3
			{
				di.Width = 74; di.Length = 156.5; di.Depth = 8.5;
			}
			else if (dev.Equals("CPH2043"))//A9 2020
			{
				di.Width = 73.5; di.Length = 160; di.Depth = 8;
			}
			else if (dev.Equals("CPH2023"))
			{
				di.Width = 74.5; di.Length = 165; di.Depth = 8;
			}
			else if (dev.Equals("CPH2025") || dev.Equals("PDEM30"))
			{
				di.Width = 74.5; di.Length = 165; di.Depth = 9;
			}
			else if (dev.Contains("R9s") || dev.Contains("CPH1607"))
			{
				di.Width = 74.5; di.Length = 153; di.Depth = 6.5;//UK
			}
			else
			{
				// No Oppo pattern matched, so di is left unchanged.
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// ZTE table with two Contains tests.
		/// </summary>
		private static bool SetZTESizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("Z999"))
			{
				di.Width = 71.5; di.Length = 151; di.Depth = 12;//UK
			}
			else if (dev.Contains("ZTE A2021"))
			{
				di.Width = 73.5; di.Length = 159; di.Depth = 8;
			}
			else
			{
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Essential table with a single Contains test on "PH-1".
		/// </summary>
		private static bool SetEssentialSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Contains("PH-1"))
			{
				di.Width = 71; di.Length = 141.5; di.Depth = 8;
			}
			else
			{
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Cat table with two exact, case-sensitive model names.
		/// </summary>
		private static bool SetCatSizes(DeviceInfo di, string dev)
		{
			bool ok = true;
			if (dev.Equals("S52"))
			{
				di.Width = 76.5; di.Length = 158.1; di.Depth = 9.5;//Rugged Phone
			}
			else if (dev.Equals("S61"))
			{
				di.Width = 78; di.Length = 163; di.Depth = 13;//Rugged Phone
			}
			else
			{
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Capitalises the manufacturer and then joins model and product with a space. The
		/// manufacturer is put in front only when that joined text does not already start with it.
		/// The StartsWith test is case-sensitive, so for example manufacturer "google", model
		/// "Pixel 3" and product "p3" give "Google Pixel 3 p3". A model that already begins with
		/// "Google" is returned without a second prefix.
		/// </summary>
		public static string GetDeviceName()
		{
			string manufacturer = Capitalise(Build.Manufacturer);
			string bm = Build.Model + " " + Build.Product;
			// The one-argument StartsWith compares using the current culture and is
			// case-sensitive. This is why the capitalised form of the manufacturer is the one
			// tested.
			if (bm.StartsWith(manufacturer))
			{
				return bm;
			}
			else
			{
				return manufacturer + " " + bm;
			}
		}

		/// <summary>
		/// Upper-cases only the first character with the current culture and leaves the rest as it
		/// is: "lge" becomes "Lge", and "HTC" is unchanged. Null or empty input returns an empty
		/// string instead of throwing.
		/// </summary>
		public static string Capitalise(string s)
		{
			// This guard is what makes a[0] below safe, since an empty array has no first element.
			if (string.IsNullOrEmpty(s)) { return string.Empty; }
			char[] a = s.ToCharArray();
			a[0] = char.ToUpper(a[0]);
			return new string(a);
		}
	}
}
