namespace Daldevel.Protocols
{
    public class SftpResult : TransferResult
    {
    }
}
