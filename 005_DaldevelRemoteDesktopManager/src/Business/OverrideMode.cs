namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OverrideMode
    {
        User,
        Local,
        Auto,
        All,
        Process,
        Credential,
        DataSource,
        Always,
        ResolveCredentialRepository,
        Resolve,
        Both,
        SessionExecutionOnly,
        Password,
        Host
    }
}
