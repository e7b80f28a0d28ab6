namespace Client.Windows
{
    public enum NetworkAdapterDisplayName
    {
        Name,
        Description
    }
}
