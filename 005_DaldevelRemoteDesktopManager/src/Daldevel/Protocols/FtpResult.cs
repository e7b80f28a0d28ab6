namespace Daldevel.Protocols
{
    public class FtpResult : TransferResult
    {
    }
}
