using IdentityModel.Client;

namespace Daldevel.IdentityModel
{
    /// <summary>The addresses of a Daldevel account (OpenID Connect) server, read from its discovery document.</summary>
    public class Endpoints
    {
        public Endpoints(DiscoveryDocumentResponse discovery)
        {
            Discovery = discovery;
            AuthorizeEndpoint = discovery?.AuthorizeEndpoint;
            TokenEndpoint = discovery?.TokenEndpoint;
            UserInfoEndpoint = discovery?.UserInfoEndpoint;
            EndSessionEndpoint = discovery?.EndSessionEndpoint;
            Issuer = discovery?.Issuer;
        }

        public string AuthorizeEndpoint { get; }

        /// <summary>The discovery document (keys of the server, supported values).</summary>
        public DiscoveryDocumentResponse Discovery { get; }

        public string EndSessionEndpoint { get; }

        public string Issuer { get; }

        public string TokenEndpoint { get; }

        public string UserInfoEndpoint { get; }
    }
}
