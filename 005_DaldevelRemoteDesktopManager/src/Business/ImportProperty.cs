namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry property a CSV column is imported into. Title, Username, EntryType and EntrySubType
    /// are the names the generic login importer gives to Name, UserName, ConnectionType and
    /// ConnectionSubType.
    /// </summary>
    public enum ImportProperty
    {
        Name,
        Host,
        Port,
        Url,
        UserName,
        Domain,
        Password,
        Group,
        Description,
        Keywords,
        ConnectionType,
        ConnectionSubType,
        MetaData1,
        MetaData2,
        MetaData3,
        MetaData4,
        MetaData5,

        Title = Name,
        Username = UserName,
        EntryType = ConnectionType,
        EntrySubType = ConnectionSubType
    }
}
