namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Where password generator templates may be kept: the user's own (local) templates are
    /// allowed unless the data source settings say otherwise.
    /// </summary>
    public static class PasswordTemplateManager
    {
        public static bool CanEditLocal => ConnectionManager.DataSourceSettings?.AllowLocalPasswordTemplates ?? true;
    }
}
