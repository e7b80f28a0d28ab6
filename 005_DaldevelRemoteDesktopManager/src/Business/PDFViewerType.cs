namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The pdfviewer type values: Native, WebClient.
    /// </summary>
    public enum PDFViewerType
    {
        Native,
        WebClient
    }
}
