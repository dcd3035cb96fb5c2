using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A client of the vendor's online service: signs in through the cloud identity provider (tokens), then calls
    /// the service's API (<see cref="WebClient"/>).
    /// </summary>
    public interface IRDMOClient
    {
        string BearerToken { get; }

        string Email { get; }

        bool IsLogged { get; set; }

        string RefreshToken { get; }

        bool UserCanceled { get; set; }

        RDMOWebClient WebClient { get; }

        /// <summary>Signs in (a browser window when needed); null when already signed in.</summary>
        RDMOLoginEntity Login(string userName, string password, bool forcePrompt, string application);

        void Logout();

        /// <summary>Keeps the session of a successful sign-in for the next calls.</summary>
        void PersistHeader(RDMOLoginEntity entity);

        /// <summary>Takes the tokens refreshed by another component.</summary>
        void UpdateTokens(LucidTokens tokens);
    }
}
