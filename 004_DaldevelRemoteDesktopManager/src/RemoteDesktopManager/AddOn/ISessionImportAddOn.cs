namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that imports entries.
    /// </summary>
    public interface ISessionImportAddOn : IAddOn
    {
    }
}
