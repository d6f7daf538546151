/*
 * Two-state measurement quality flag with fixed values: OK is 0, Poor is 1.
 */
namespace Bravodex.Model
{
    public enum MeasurementStatus
    {
        OK = 0,
        Poor = 1
    }
}
