namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VNCEncoding
    {
        Raw,
        Tight,
        Hextile,
        ZlibRaw,
        ZRLE,
        TRLE,
        Low,
        Medium,
        Lossless,
        Rre,
        CoRre,
        Zlib,
        ZlibHex,
        Zrle,
        Ultra,
        Adaptative
    }
}
