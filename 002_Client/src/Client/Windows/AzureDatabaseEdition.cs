namespace Client.Windows
{
    public enum AzureDatabaseEdition
    {
        Basic,
        Standard,
        Premium
    }
}
