/*
 * A credentials-category type whose generic user name maps to the stored e-mail address and whose
 * password maps to the stored password, with overrides and the credential repository enabled.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoToAssistConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_GoToAssist, ConnectionType.GoToAssist, SvgNames.GoToAssist)
        {
            this.ConnectionCategory = ConnectionCategory.Credentials;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.GotoAssist.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            // The e-mail address is what callers receive as the user name.
            return connection.GotoAssist.Email;
        }

        /// <summary>
        /// Returns false for a null connection and true once the password is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.GotoAssist.Password = password;
            return true;
        }

        /// <summary>
        /// The value passed as the user name is stored as the e-mail address.
        /// </summary>
        public override void SetHostUserName(Connection connection, string email)
        {
            connection.GotoAssist.Email = email;
        }
    }
}
