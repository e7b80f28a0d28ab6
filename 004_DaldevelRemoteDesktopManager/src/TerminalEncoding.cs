namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The character encoding of a terminal session.
    /// </summary>
    public enum TerminalEncoding
    {
        Default,
        Cp1250,
        Cp1251,
        Cp1252,
        Cp1253,
        Cp1254,
        Cp1255,
        Cp1256,
        Cp1257,
        Cp1258,
        Cp437,
        Cp620,
        Cp819,
        Cp852,
        Cp878,
        DecMcs,
        HpRoman8,
        Iso885910,
        Iso885911,
        Iso885913,
        Iso885914,
        Iso885915,
        Iso885916,
        Iso88591AsEnUs,
        Iso88592,
        Iso88593,
        Iso88594,
        Iso88595,
        Iso88596,
        Iso88597,
        Iso88598,
        Iso88599,
        KoiRus,
        KoiUkr,
        UseFontEncoding,
        Utf8,
        VSCII
    }
}
