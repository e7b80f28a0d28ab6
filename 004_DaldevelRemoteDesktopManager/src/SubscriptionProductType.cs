namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The subscription of an online data source. None (no subscription) is the free edition.
    /// </summary>
    public enum SubscriptionProductType
    {
        None,
        Basic,
        Professional,
        Enterprise,
        RDMprofessional,
        RDMenterprise,
        RDMteamprofessional,
        RDMteamenterprise
    }
}
