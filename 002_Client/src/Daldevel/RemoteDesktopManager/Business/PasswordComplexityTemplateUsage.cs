namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordComplexityTemplateUsage
    {
        PasswordConfigurationTemplates,
        AdvancedCustomConstraints,
        None,
        SystemMinimumComplexity,
        Default,
        Inherited,
        Legacy
    }
}
