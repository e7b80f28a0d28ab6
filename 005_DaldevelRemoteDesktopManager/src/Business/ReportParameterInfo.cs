/*
 * Passed from Configure to GetData and Generate; a null instance cancels Execute.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ReportParameterInfo
    {
        public ReportParameterInfo()
        {
        }
    }
}
