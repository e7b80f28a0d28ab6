using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A validation failure sent to the server log as an action error, with the ID of the item
    /// it is about.
    /// </summary>
    public class ValidationLogMessage
    {
        public Guid? ID { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }

        public string GetMessage()
        {
            return this.Message;
        }

        public string GetTitle()
        {
            return this.Title;
        }
    }
}
