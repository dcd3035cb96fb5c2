namespace Daldevel.ADAL
{
    /// <summary>The signed-in user, as the ID token names them.</summary>
    public class UserInfo
    {
        /// <summary>The name to show for the account: its UPN, else its e-mail, else its display name.</summary>
        public string DisplayableId { get; set; }
    }

    /// <summary>The tokens Azure AD gave for a sign-in.</summary>
    public class AuthenticationResult
    {
        public string AccessToken { get; set; }

        public UserInfo UserInfo { get; set; }
    }
}
