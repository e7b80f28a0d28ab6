namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Sender and text of a message sent to support (error report, schema, support request).
    /// LockedEmail keeps the address of the logged-in account from being edited.
    /// </summary>
    public class EmailInfo
    {
        public string CompanyName { get; set; }

        public string Email { get; set; }

        public bool LockedEmail { get; set; }

        public string Message { get; set; }

        public string Name { get; set; }

        public string Subject { get; set; }
    }
}
