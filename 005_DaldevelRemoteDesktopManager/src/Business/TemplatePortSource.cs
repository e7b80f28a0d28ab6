namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The template port source values: AcceptConnection, ApplyConnection, ApplyTemplate.
    /// </summary>
    public enum TemplatePortSource
    {
        AcceptConnection,
        ApplyConnection,
        ApplyTemplate
    }
}
