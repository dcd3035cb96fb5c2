// Stand-in for the Daldevel licence server (licence validation, trial requests, key issue and online registration).
// The real server is not part of this program; this stand-in answers every request with a refusal, so no serial is
// ever accepted, issued or extended.
namespace Daldevel.Licensing
{
    /// <summary>The answer of the licence server.</summary>
    public class LicenseServerResponse
    {
        public LicenseServerResponse(bool accepted, string message)
        {
            Accepted = accepted;
            Message = message;
        }

        public bool Accepted { get; }

        public string Message { get; }

        /// <summary>The serial issued by the server (empty when refused).</summary>
        public string Serial { get; set; } = string.Empty;
    }

    /// <summary>The calls the program makes to the licence server; the stand-in refuses them all.</summary>
    public static class LicenseServerClient
    {
        public const string RefusalMessage = "The licence server is not available: the request is refused.";

        public static LicenseServerResponse IssueDataSourceLicense(System.Guid dataSourceId, string productName)
        {
            return Refuse();
        }

        public static LicenseServerResponse IssueKey(string name, string productName, string productVersion)
        {
            return Refuse();
        }

        public static LicenseServerResponse RequestTrial(string name, string email, string productName)
        {
            return Refuse();
        }

        public static LicenseServerResponse Validate(string serial, string productName, string productVersion)
        {
            return Refuse();
        }

        private static LicenseServerResponse Refuse()
        {
            return new LicenseServerResponse(false, RefusalMessage);
        }
    }
}
