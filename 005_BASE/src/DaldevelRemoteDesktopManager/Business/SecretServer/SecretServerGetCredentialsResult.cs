/*
 * Carries credentials fetched for a connection together with an error text; the constructor sets
 * every string to empty, so no property starts as null.
 */
namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public class SecretServerGetCredentialsResult
    {
        public SecretServerGetCredentialsResult()
        {
            ErrorMessage = string.Empty;
            Username = string.Empty;
            Domain = string.Empty;
            Password = string.Empty;
            PrivateKey = string.Empty;
            PrivateKeyPassword = string.Empty;
        }

        public string Domain { get; set; }
        public string ErrorMessage { get; set; }
        public string Password { get; set; }
        public string PrivateKey { get; set; }
        public string PrivateKeyPassword { get; set; }
        public string Username { get; set; }
    }
}
