/*
 * Holds the comment and ticket number given when a session is opened. The parameterless
 * constructor leaves both null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class OpenSessionComment
    {
        public OpenSessionComment()
        {
        }
        public OpenSessionComment(string comment, string ticketNumber)
        {
            Comment = comment;
            TicketNumber = ticketNumber;
        }
        public string Comment { get; set; }

        public string TicketNumber { get; set; }
    }
}
