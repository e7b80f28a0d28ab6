namespace Client.Windows
{
    public enum AzureDatabaseMaxSize
    {
        _100MB,
        _500MB,
        _1GB,
        _2GB,
        _5GB,
        _10GB,
        _20GB,
        _30GB,
        _40GB,
        _50GB,
        _100GB,
        _150GB,
        _200GB,
        _250GB,
        _300GB,
        _400GB,
        _500GB
    }
}
