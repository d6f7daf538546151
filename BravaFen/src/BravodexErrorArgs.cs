using System;

namespace BravaFen
{
	public class BravodexErrorArgs
		: EventArgs
	{

		public enum BravodexErrorType
		{
			// Warning: Acceleration values are too close to sensor saturation limits
			SaturationAccel = 0,
			// Warning: Gyroscope values are too close to sensor saturation limits
			SaturationGyro
		}

		/// <summary>
		/// ErrorType starts as SaturationAccel (0) until assigned, because fields default to zero.
		/// </summary>
		public BravodexErrorArgs.BravodexErrorType ErrorType;
	}

}
