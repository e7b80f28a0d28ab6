namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The cyber ark domain field values: Address, Custom, CustomField, Domain, ....
    /// </summary>
    public enum CyberArkDomainField
    {
        Address,
        Custom,
        CustomField,
        Domain,
        DomainOrAddress,
        LogonDomain
    }
}
