/*
 * Value-type outcome pairing a success flag with an integer error code.
 */
namespace Daldevel.NativeSessions
{
    public struct RDPConnectionResult
    {
        public int ErrorCode { get; set; }

        public bool Succesful { get; set; }
    }
}
