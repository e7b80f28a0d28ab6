namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The all connection view values: OnlyPersonal, OnlyPublic, PrivateRepository.
    /// </summary>
    public enum AllConnectionView
    {
        OnlyPersonal,
        OnlyPublic,
        PrivateRepository
    }
}
