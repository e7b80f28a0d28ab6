/*
 * RFB encoding numbers, passed to the native preferred-encoding setting.
 */
namespace Daldevel.NativeSessions
{
    public enum Encoding
    {
        Raw = 0,
        Hextile = 5,
        ZLib = 6,
        Tight = 7,
        Trle = 15,
        Zrle = 16
    }
}
