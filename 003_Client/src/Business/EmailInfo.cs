namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A message to the support team: who sends it (name, company, e-mail) and its text.</summary>
    public class EmailInfo
    {
        public string CompanyName { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;
    }
}
