namespace Daldevel.RemoteDesktopManager
{
    public enum ViewMode
    {
        Connections,
        OpenConnections,
        FavoriteConnections,
        RecentlyOpenedConnections,
        PrivateConnections,
        All,
        Favorite,
        OpenedSessions,
        PersonalVault,
        Wayk,
        Summary,
        Normal,
        Private,
        MRU,
        PrivateVault,
        Main
    }
}
