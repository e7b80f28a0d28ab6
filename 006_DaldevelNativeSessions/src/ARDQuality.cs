/*
 * Screen quality levels Low through Full, numbered 1 to 4.
 */
namespace Daldevel.NativeSessions
{
    public enum ARDQuality
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Full = 4
    }
}
