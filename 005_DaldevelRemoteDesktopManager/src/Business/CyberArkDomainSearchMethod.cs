namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The cyber ark domain search method values: DomainField, SpecificField.
    /// </summary>
    public enum CyberArkDomainSearchMethod
    {
        DomainField,
        SpecificField
    }
}
