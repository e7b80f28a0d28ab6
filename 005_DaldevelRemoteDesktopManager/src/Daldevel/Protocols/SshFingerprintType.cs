namespace Daldevel.Protocols
{
    public enum SshFingerprintType
    {
        SHA256,
        MD5
    }
}
