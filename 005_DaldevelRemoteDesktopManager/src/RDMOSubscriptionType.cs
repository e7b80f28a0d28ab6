namespace Daldevel.RemoteDesktopManager
{
    public enum RDMOSubscriptionType
    {
        None,
        Unknown,
        Undefined,
        Enterprise,
        EnterpriseOrXPlus,
        RDMenterprise,
        RDMprofessional,
        RDMteamenterprise,
        RDMteamprofessional,
        RDMfree,
        Pro,
        Basic,
        Personal,
        NoSubscriptionFound
    }
}
