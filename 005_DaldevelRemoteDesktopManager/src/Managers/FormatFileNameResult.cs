namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The file a session recording is written to, whether the name is usable, and whether the
    /// user cancelled while it was being chosen.
    /// </summary>
    public class FormatFileNameResult
    {
        public FormatFileNameResult()
        {
        }

        public FormatFileNameResult(string fileName, bool isValid, bool isCancelled)
        {
            FileName = fileName;
            IsValid = isValid;
            IsCancelled = isCancelled;
        }

        public string FileName { get; set; }

        public bool IsCancelled { get; set; }

        public bool IsValid { get; set; }
    }
}
