// Stand-in for OtpSharp (not served by NuGet): Totp and OtpHashMode as OtpHelper calls them. The
// codes themselves come from the served Otp.NET package (RFC 6238).
namespace OtpSharp
{
    public enum OtpHashMode
    {
        Sha1,
        Sha256,
        Sha512
    }

    public class Totp
    {
        private readonly OtpNet.Totp totp;

        public Totp(byte[] secretKey, int step = 30, OtpHashMode mode = OtpHashMode.Sha1, int totpSize = 6)
        {
            totp = new OtpNet.Totp(secretKey, step, (OtpNet.OtpHashMode)mode, totpSize);
        }

        public string ComputeTotp()
        {
            return totp.ComputeTotp();
        }

        public int RemainingSeconds()
        {
            return totp.RemainingSeconds();
        }
    }
}
