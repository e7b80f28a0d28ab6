namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The pdfviewer type values: Default (the one the PDF editor offers), Native, WebClient.
    /// </summary>
    public enum PDFViewerType
    {
        Default,
        Native,
        WebClient
    }
}
