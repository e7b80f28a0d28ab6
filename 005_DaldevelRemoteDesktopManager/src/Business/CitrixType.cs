namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The citrix type values: File, ICA, Url.
    /// </summary>
    public enum CitrixType
    {
        File,
        ICA,
        Url
    }
}
