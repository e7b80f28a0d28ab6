namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ItemTypeEnum
    {
        Contact,
        Sync,
        Credential,
        Document,
        VPN,
        Template,
        Connection,
        Group,
        Import,
        Information,
        SessionTool,
        General,
        Misc,
        Unknown,
        Url,
        Macro = SessionTool,
        Session = Connection,
        Terminal = Connection,
        Folder = Group,
        DataEntry = Information,
        External = Information,
        Credentials = Credential,
        GoogleDrive = Sync,
        MacroScript = SessionTool,
        Tool = SessionTool
    }
}
