namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SecureNoteType
    {
        MarkDown,
        RTF,
        PlainText,
        Note,
        RDMCustom,
        RichText = RTF,
        Plain = PlainText,
        RDMRtf = RTF
    }
}
