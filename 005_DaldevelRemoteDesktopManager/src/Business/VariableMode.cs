namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VariableMode
    {
        None,
        PrinterMacroTag,
        SoftwareMacroTag,
        SiteMacroTag,
        Identity,
        Customer,
        ComputerGroup,
        DatabaseGroup,
        DomainGroup,
        FolderGroup,
        Company,
        ServerMacroTag,
        WorkstationMacroTag
    }
}
