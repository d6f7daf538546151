/*
 * Measurement status levels; Pass and Excellent share OK's value zero.
 */
namespace Bravodex.Model
{
	public enum MeasurementStatus
	{
		OK = 0,
		Poor = 1,
		Bad = 2,
		Search = 3,
		Pass = OK,
		Excellent = OK
	}
}
