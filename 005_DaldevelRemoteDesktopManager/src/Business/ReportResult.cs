/*
 * Pairs generated HTML with the descriptor and parameters that produced it. Values are set once in
 * the constructor, and Title reads the descriptor's current Title each time.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ReportResult
    {
        public ReportResult(ReportDescriptor report, string content, ReportParameterInfo parameters)
        {
            this.Report = report;
            this.Content = content;
            this.Parameters = parameters;
        }

        public string Content { get; private set; }

        public ReportParameterInfo Parameters { get; private set; }

        public ReportDescriptor Report { get; private set; }

        public string Title => this.Report.Title;
    }
}
