namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// File extensions (without the dot) offered by the open and save panels, one list per kind
    /// of file. The first extension of a list is the one added to a file name that has none.
    /// </summary>
    public static class FilterConsts
    {
        public static readonly string[] ALL_FILES_FILTER = { "*" };
        public static readonly string[] APPLESCRIPT_FILTER = { "scpt", "applescript" };
        public static readonly string[] BATCHSCRIPT_FILTER = { "bat", "cmd" };
        public static readonly string[] CERTIFICATE_FILTER = { "pfx", "p12", "cer", "crt", "pem" };
        public static readonly string[] CFG_FILTER = { "cfg" };
        public static readonly string[] CSV_FILTER = { "csv" };
        public static readonly string[] EMAIL_FILTER = { "eml", "msg" };
        public static readonly string[] EXCEL_FILTER = { "xlsx", "xls" };
        public static readonly string[] HTML_FILTER = { "html", "htm" };
        public static readonly string[] IMAGE_FILTER = { "png", "jpg", "jpeg", "gif", "bmp", "svg" };
        public static readonly string[] LOG_FILTER = { "log", "txt" };
        public static readonly string[] ONENOTE_FILTER = { "one" };
        public static readonly string[] OPEN_DOCUMENT_FILTER = { "odt", "ods", "odp" };
        public static readonly string[] PASSWORD_FILTER = { "txt" };
        public static readonly string[] PBK_FILTER = { "pbk" };
        public static readonly string[] PDF_FILTER = { "pdf" };
        public static readonly string[] POWERPOINT_FILTER = { "pptx", "ppt" };
        public static readonly string[] POWERSHELL_FILTER = { "ps1" };
        public static readonly string[] PRIVATE_KEY_FILTER_PRI_PPK_ALL = { "pri", "ppk", "*" };
        public static readonly string[] RDD_FILTER = { "rdd" };
        public static readonly string[] RDP_FILTER = { "rdp" };
        public static readonly string[] RTF_FILTER = { "rtf" };
        public static readonly string[] RTS_FILTER = { "rtsz", "rts" };
        public static readonly string[] SHELLSCRIPT_FILTER = { "sh" };
        public static readonly string[] TEXT_FILE_FILTER = { "txt" };
        public static readonly string[] VIDEO_FILTER = { "mp4", "webm", "avi", "mkv" };
        public static readonly string[] VISIO_FILTER = { "vsdx", "vsd" };
        public static readonly string[] WORD_FILTER = { "docx", "doc" };
        public static readonly string[] XML_CONNECTION_FILTER = { "xml" };
        public static readonly string[] XML_FILTER = { "xml" };
    }
}
