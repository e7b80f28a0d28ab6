namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The descriptor of an entry type that an add-on provides.
    /// </summary>
    public interface IAddOnDescriptor
    {
        bool SupportCredentials { get; }
    }
}
