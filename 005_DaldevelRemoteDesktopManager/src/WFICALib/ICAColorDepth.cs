/*
 * ICA color depths, set to distinct powers of two: 1, 2, 4, 8.
 */
namespace WFICALib
{
    public enum ICAColorDepth
    {
        Color16 = 1,
        Color256 = 2,
        Color16Bit = 4,
        Color24Bit = 8
    }
}
