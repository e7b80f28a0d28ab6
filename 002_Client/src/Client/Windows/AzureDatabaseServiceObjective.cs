namespace Client.Windows
{
    public enum AzureDatabaseServiceObjective
    {
        Basic,
        S0,
        P1,
        S1,
        S2,
        S3,
        P2,
        P3
    }
}
