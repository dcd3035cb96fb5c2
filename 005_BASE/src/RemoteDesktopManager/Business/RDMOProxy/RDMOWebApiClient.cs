/*
 * Signs one account in to the online service through the identity provider's browser flow and
 * keeps the tokens it returns. The lazily built RDMOWebClient reads those tokens on every request.
 * Login fills BearerToken, RefreshToken, Email and UserId. PersistHeader then turns IsLogged on
 * only for a successful result that came with a token. UpdateTokens swaps the tokens in place, and
 * Logout clears them. The server address is read from the data source each time it is needed, so a
 * changed address produces a new web client.
 */
using System;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// Client of the online service for one account: signs in with the cloud identity provider (OpenID Connect,
    /// see WebAuthentication) and keeps the tokens; the service's calls go through <see cref="WebClient"/>.
    /// </summary>
    public class RDMOWebApiClient : IRDMOClient
    {
        /// <summary>
        /// Reads the data source's address on each use rather than once, so edits made to the data
        /// source after construction are seen. A null data source yields a null address.
        /// </summary>
        private readonly Func<string> server;
        private RDMOWebClient webClient;

        public RDMOWebApiClient(ICloudDataSource dataSource)
        {
            server = () => dataSource?.Server;
            InitialUserName = dataSource?.UserName;
        }

        public RDMOWebApiClient(RDMOConnectionDataSource dataSource)
        {
            server = () => dataSource?.Server;
        }

        public string BearerToken { get; private set; }

        public string Email { get; private set; }

        /// <summary>The account proposed in the sign-in page.</summary>
        public string InitialUserName { get; set; }

        public bool IsLogged { get; set; }

        public string RefreshToken { get; private set; }

        public bool UserCanceled { get; set; }

        public string UserId { get; private set; }

        public RDMOWebClient WebClient
        {
            get
            {
                string address = server();
                // The cached client is kept while its address matches the current one, compared
                // without a trailing '/' and ignoring case, the same trimming RDMOWebClient
                // applies. So an address that differs only by a final slash reuses the client.
                if (webClient == null || !string.Equals(webClient.Server, (address ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    // The token goes in as a delegate, so tokens set later by Login or
                    // UpdateTokens reach the existing client's requests without rebuilding it.
                    webClient = new RDMOWebClient(address, () => BearerToken);
                }

                return webClient;
            }
        }

        public RDMOLoginEntity Login(string userName, string password, bool forcePrompt, string application)
        {
            // Already signed in and no forced prompt: null here means nothing was done, not a
            // failure.
            if (IsLogged && !forcePrompt)
            {
                return null;
            }

            try
            {
                var context = CloudManager.CreateAuthenticationContext();
                context.ForcePrompt = forcePrompt;
                var authentication = new WebAuthentication(context);
                // An empty userName falls back to InitialUserName, which only the cloud data
                // source constructor sets.
                WebAuthenticationUser user = authentication.Authenticate(string.IsNullOrEmpty(userName) ? InitialUserName : userName);
                // A null user is taken as the user closing the sign-in.
                if (user == null)
                {
                    UserCanceled = true;
                    return new RDMOLoginEntity { Result = RDMOLoginResult.Canceled };
                }

                // IsLogged is not set here; PersistHeader must be called with the returned entity
                // for that.
                BearerToken = user.BearerToken;
                RefreshToken = user.RefreshToken;
                Email = user.Email;
                UserId = user.UserId;
                return new RDMOLoginEntity { Result = RDMOLoginResult.Success };
            }
            catch (Exception ex)
            {
                // Exceptions do not escape: they are logged and returned as Failed with their
                // message.
                LogManager.LogSilentError(ex);
                return new RDMOLoginEntity { Result = RDMOLoginResult.Failed, Message = ex.Message };
            }
        }

        public void Logout()
        {
            IsLogged = false;
            BearerToken = null;
            RefreshToken = null;
        }

        public void PersistHeader(RDMOLoginEntity entity)
        {
            IsLogged = entity != null && (entity.Result == RDMOLoginResult.Success || entity.Result == RDMOLoginResult.Authorized) && !string.IsNullOrEmpty(BearerToken);
        }

        public void UpdateTokens(LucidTokens tokens)
        {
            if (tokens == null)
            {
                return;
            }

            BearerToken = tokens.AccessToken;
            RefreshToken = tokens.RefreshToken;
        }
    }
}
