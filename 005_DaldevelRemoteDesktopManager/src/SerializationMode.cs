namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The serialization mode values: Binary, Database, Default, File, ....
    /// </summary>
    public enum SerializationMode
    {
        Binary,
        Database,
        Default,
        File,
        ForceNoPassword,
        IncludeCommonFields,
        None,
        Normal,
        Offline,
        PreventEncryption,
        Standard,
        Xml
    }
}
