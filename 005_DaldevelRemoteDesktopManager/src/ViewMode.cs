namespace Daldevel.RemoteDesktopManager
{
    public enum ViewMode
    {
        All,
        Favorite,
        OpenedSessions,
        PersonalVault,
        MRU,
        Wayk,
        Summary,
        Main,
        Connections = All,
        OpenConnections = OpenedSessions,
        FavoriteConnections = Favorite,
        RecentlyOpenedConnections = MRU,
        PrivateConnections = PersonalVault,
        Normal = All,
        Private = PersonalVault,
        PrivateVault = PersonalVault
    }
}
