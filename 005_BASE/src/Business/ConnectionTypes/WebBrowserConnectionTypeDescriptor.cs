/*
 * Describes the web-page entry kind to the rest of the program. The constructor declares what such
 * an entry supports, and the accessors map the generic host, domain, user name and password fields
 * onto the entry's URL and its Web form credentials, so code that only knows the base descriptor
 * can read and write them.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>Web page (http/https): the URL in <see cref="Connection.WebBrowserUrl"/>, the form credentials in <see cref="Connection.Web"/>.</summary>
    public class WebBrowserConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WebBrowserConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_WebBrowser, ConnectionType.WebBrowser, SvgNames.WebBrowser)
        {
            // Opens both in the embedded tab and in an outside browser and can be pinged, but
            // takes no connection overrides.
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportConnectionOverrides = false;
            this.SupportPing = true;
        }

        /// <summary>
        /// Words matched when entry kinds are looked up; a new array is built on each read.
        /// </summary>
        public override string[] Keywords => new[] { "Web", "Browser", "http", "https", "URL", "Website" };

        public override string GetHost(Connection connection) => connection?.WebBrowserUrl;

        public override string GetHostDomain(Connection connection) => connection?.Web.Domain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.Web.Password;

        public override string GetHostUserName(Connection connection) => connection?.Web.UserName;

        /// <summary>
        /// Unlike GetHost, which can return null, this gives an empty string when the entry or its
        /// URL is missing.
        /// </summary>
        public override string GetParameter(Connection connection) => connection?.WebBrowserUrl ?? string.Empty;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.WebBrowserUrl = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.Web.Domain = domain;
            }
        }

        /// <summary>
        /// Returns false only when there is no entry; otherwise the password is stored as given,
        /// null included.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Web.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.Web.UserName = userName;
            }
        }
    }
}
