namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ReportType
    {
        MacroConnection,
        PasswordAnalyzer,
        ConnectionStatus,
        DuplicateEntry,
        ConnectionExpiredPassport,
        HtmlExportConnection,
        ConnectionExpiredEntry,
        ConnectionExpiredWarranty,
        CredentialEntryUsage,
        Log,
        VPNEntryUsage
    }
}
