namespace Daldevel.RemoteDesktopManager
{
    public enum RemoteRegistryKeyValueType
    {
        REG_SZ,
        REG_EXPAND_SZ,
        REG_BINARY,
        REG_DWORD,
        REG_MULTI_SZ,
        REG_QWORD
    }
}
