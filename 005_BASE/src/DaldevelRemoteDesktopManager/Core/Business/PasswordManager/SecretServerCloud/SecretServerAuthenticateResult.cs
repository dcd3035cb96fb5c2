/*
 * Wraps the web-service AuthenticateResult so callers get non-null values: Errors defaults to an
 * empty array and Token to an empty string, and both stay that way when the source object or its
 * field is null.
 */
using Daldevel.RemoteDesktopManager.SSWebService101;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public class SecretServerAuthenticateResult
    {
        public SecretServerAuthenticateResult(AuthenticateResult authenticate)
        {
            Token = string.Empty;
            Errors = new string[0];

            if (authenticate == null)
                return;

            if (authenticate.Errors != null)
            {
                // Cloning the array keeps later changes to the service object's Errors array out
                // of this result.
                Errors = (string[])authenticate.Errors.Clone();
            }

            if (authenticate.Token != null)
            {
                Token = (string)authenticate.Token.Clone();
            }
        }

        public string[] Errors { get; set; }
        public string Token { get; set; }
    }
}
