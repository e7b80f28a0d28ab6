namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Second version of the data entry add-on contract.
    /// </summary>
    public interface IDataEntryAddOn2 : IDataEntryAddOn
    {
    }
}
