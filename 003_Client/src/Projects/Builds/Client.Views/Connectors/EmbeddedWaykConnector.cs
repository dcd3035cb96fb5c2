/*
 * Opens Wayk entries in an embedded view, first making sure the credentials that the entry's
 * preferred authentication type needs are present. Missing values are asked for and stored back on
 * the connection's Wayk settings before the view is built. A cancelled or incomplete prompt, or
 * any exception, yields null and no view.
 */
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Reflection;
using Daldevel.Wayk.Native;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [Obfuscation]
    [ConnectorForConnectionTypeDescriptor(typeof(WaykConnectionTypeDescriptor), true)]
    public class EmbeddedWaykConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                // The stored number is cast straight to NowAuthType; values other than the two
                // handled below reach the view without prompting.
                var authType = (NowAuthType)result.Connection.Wayk.PreferredAuthType;

                switch (authType)
                {
                    case NowAuthType.Password:
                        // Prompts only when no password is stored; an empty answer stops the
                        // connection.
                        if (string.IsNullOrEmpty(result.Connection.Wayk.Password))
                        {
                            string pwd = UIManager.ShowLoginPassword(string.Empty);
                            if (string.IsNullOrEmpty(pwd))
                            {
                                return null;
                            }
                            result.Connection.Wayk.Password = pwd;
                        }
                        break;
                    case NowAuthType.LogonCredentials:
                        // If either value is missing, both are asked for and both must be
                        // non-empty. For example, a stored username with an empty password still
                        // prompts for both, and the username is overwritten.
                        if (string.IsNullOrEmpty(result.Connection.Wayk.Username) || string.IsNullOrEmpty(result.Connection.Wayk.Password))
                        {
                            var newUserInfo = UIManager.ShowLoginUsernamePassword(string.Empty);
                            if (string.IsNullOrEmpty(newUserInfo.Item1) || string.IsNullOrEmpty(newUserInfo.Item2))
                            {
                                return null;
                            }
                            result.Connection.Wayk.Username = newUserInfo.Item1;
                            result.Connection.Wayk.Password = newUserInfo.Item2;
                        }
                        break;
                    default:
                        break;
                }

                return NewFrame(result);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        private static IEmbeddedView NewFrame(EmbeddedConnectionResult connectionResult)
        {
            var embeddedView = new EmbeddedWaykView(connectionResult);
            return embeddedView;
        }
    }
}
