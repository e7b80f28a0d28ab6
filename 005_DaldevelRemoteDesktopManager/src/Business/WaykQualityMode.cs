namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The picture quality of a Wayk session.
    /// </summary>
    public enum WaykQualityMode
    {
        Low,
        Medium,
        High
    }
}
