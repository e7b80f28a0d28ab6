namespace Daldevel.RemoteDesktopManager.Business
{
    public enum GenericCsvImportMode
    {
        Template,
        Standard,
        Password,
        Entry
    }
}
