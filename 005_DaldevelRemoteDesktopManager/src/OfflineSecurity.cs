namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the offline cache is protected: by default (the file's permissions) under a key bound
    /// to this machine; enhanced, under the user's offline password as well.
    /// </summary>
    public enum OfflineSecurity
    {
        Default,
        NTFSPermission = Default,
        Machine = Default,
        Enhanced,
        UserPassword = Enhanced,
        Password = Enhanced
    }
}
