namespace Daldevel.Protocols
{
    /// <summary>
    /// The user's answer when an SSH server presents an unknown or changed host key.
    /// </summary>
    public enum SshServerAuthenticationResponse
    {
        Cancel,
        Accept,
        AcceptAll,
        AcceptAlways,
        AcceptOnce,
        Continue,
        ContinueAndSave,
        Decline,
        Once,
        Persistent
    }
}
