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
        ZlibHex,
        Ultra,
        Adaptative,
        Zlib = ZlibRaw,
        Zrle = ZRLE
    }
}
