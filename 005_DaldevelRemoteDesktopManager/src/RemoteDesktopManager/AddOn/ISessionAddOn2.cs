namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Second version of the session add-on contract: pre-connection and the category of entry.
    /// </summary>
    public interface ISessionAddOn2 : ISessionAddOn
    {
        SessionAddOnConnectionCategory ConnectionCategory { get; }

        bool SupportPreConnect { get; }
    }
}
