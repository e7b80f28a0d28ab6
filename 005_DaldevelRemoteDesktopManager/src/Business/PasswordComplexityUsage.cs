namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordComplexityUsage
    {
        None,
        Default,
        InheritFromParentOnly,
        UseSpecificComplexity,
        UseGlobalDataSourceSettings,
        PasswordValidation,
        PasswordValidationAndTemplateUsage,
        NoUsage
    }
}
