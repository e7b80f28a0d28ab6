namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the domain of an entry's credentials comes from when it is overridden.
    /// </summary>
    public enum DomainOverrideType
    {
        None,
        UseHostName,
        UseTemplatesDomain,
        FromUserName,
        Specific
    }
}
