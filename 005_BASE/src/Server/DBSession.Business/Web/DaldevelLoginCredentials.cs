using Daldevel.IdentityModel;

namespace Daldevel.Cloud.ApiWrapper
{
    /// <summary>A signed-in Daldevel account: the tokens given by the account server and who the user is.</summary>
    public class DaldevelLoginCredentials
    {
        public DaldevelAuthenticationContext AuthenticationContext { get; set; }

        public string BearerToken { get; set; }

        public string Email { get; set; }

        public string GravatarImageUrl { get; set; }

        public string RefreshToken { get; set; }
    }
}
