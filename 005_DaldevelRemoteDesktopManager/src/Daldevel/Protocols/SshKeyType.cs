namespace Daldevel.Protocols
{
    public enum SshKeyType
    {
        RSA,
        DSA,
        ECDSA,
        ED25519
    }
}
