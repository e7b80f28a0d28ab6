namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of value a custom field holds.
    /// </summary>
    public enum CustomFieldType
    {
        GenericText,
        MemoryText
    }
}
