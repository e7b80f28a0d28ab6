namespace Daldevel.Protocols
{
    /// <summary>
    /// Why an SSH server's host key is put to the user.
    /// </summary>
    public enum SshServerAuthenticationCode
    {
    }
}
