namespace Daldevel.RemoteDesktopManager.Business
{
    // Comment (and ticket number) the user gives when opening an entry or viewing its password; logged with the event.
    public class OpenSessionComment
    {
        public OpenSessionComment()
            : this(string.Empty, string.Empty)
        {
        }

        public OpenSessionComment(string comment, string ticketNumber)
        {
            this.Comment = comment ?? string.Empty;
            this.TicketNumber = ticketNumber ?? string.Empty;
        }

        public string Comment { get; set; }

        public string TicketNumber { get; set; }
    }
}
