/*
 * Holds whether recording can start, with an error message.
 */
namespace Daldevel.RemoteDesktopManager.Business.Recording
{
    public class StartRecordingResult
    {
        public bool CanStartRecording { get; set; }
        public string ErrorMessage { get; set; }
    }
}
