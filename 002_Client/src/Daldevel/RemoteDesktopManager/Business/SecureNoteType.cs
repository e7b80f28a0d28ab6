namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SecureNoteType
    {
        MarkDown,
        RTF,
        PlainText,
        RichText,
        Note,
        RDMCustom,
        Plain,
        RDMRtf
    }
}
