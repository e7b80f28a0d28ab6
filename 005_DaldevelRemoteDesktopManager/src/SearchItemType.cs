namespace Daldevel.RemoteDesktopManager
{
    public enum SearchItemType
    {
        ConnectionType,
        CreationDate,
        GroupName,
        ModificationDate,
        Name,
        Description,
        Version,
        SearchTerm,
        Status,
        OS,
        Host,
        PasswordStrength,
        SecurityGroup,
        IsFavorite,
        Username,
        Domain,
        CustomField,
        Keyword,
        ContactReference,
        ServerRole
    }
}
