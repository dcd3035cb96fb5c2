/*
 * Gets a username and password from an AIM endpoint for a credential entry. Execute checks the
 * license, then builds a CyberArkAimParameter from either the user's account settings or the entry
 * itself, and passes it to the AIM service. A null service result is shown to the user and turned
 * into a UserCancelConnectionException, which escapes the method. Any other exception is logged
 * silently and yields false.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialCyberArkAimResolver : CredentialResolver
    {
        public CredentialCyberArkAimResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                // A license below site level stops resolution with a message that offers a help
                // action. The failure is logged against the connection named by
                // owner.CredentialConnectionID, so owner must not be null here.
                if (!Kernel.RegistrationService.IsSiteOrBetter(Kernel.RegistrationService.Serial))
                {
                    Kernel.UIService.ShowMessageWithAction(UIResources.FrmCyberArkInvalidLicense_WizardTitle, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense, UIResources.butHelp, (sender, args) => System.Diagnostics.Process.Start("open", "https://api.vendor.example/Redirection/0bb2db38-23fe-46f8-8490-59368cacf186"));
                    CyberArkManager.LogInavalidLicenseError(Kernel.ConnectionService.FindConnection(owner.CredentialConnectionID));
                    return false;
                }
                CredentialsConnection cred = credConnection.Credentials;

                // This check comes after the license check, so a Never resolve mode still shows
                // the license message when the license is too low.
                if (this.CredentialResolveMode == CredentialResolveMode.Never)
                {
                    return false;
                }

                var aim = new CyberArkAimParameter();

                // With account settings, a missing application ID or thumbprint opens the settings
                // dialog, and cancelling it ends resolution with false. After the dialog, the
                // values are read again from the user settings.
                if (cred.CyberArkAimUseMyAccountSettings)
                {
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkAimApplicationID) ||
                        string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkAimCertificateThumbprint))
                    {
                        if (!Kernel.UIService.ShowCyberArkAimMyAccountSettings())
                        {
                            return false;
                        }
                    }

                    aim.AppID = Kernel.DataSourceService.UserSettings.CyberArkAimApplicationID;
                    aim.CertificateMode = Kernel.DataSourceService.UserSettings.CyberArkAimCertificateMode;
                    aim.CertificateThumbprint = Kernel.DataSourceService.UserSettings.CyberArkAimCertificateThumbprint;
                }
                else
                {
                    aim.AppID = cred.CyberArkAimApplicationId;
                    aim.CertificateMode = cred.CyberArkAimCertificateMode;
                    aim.CertificateThumbprint = cred.CyberArkAimCertificateThumbprint;
                }

                // The endpoint URL, safe, folder, object and reason prompt always come from the
                // entry, even when the application identity comes from account settings.
                aim.AimUrl = cred.CyberArkAimUrl;
                aim.Safe = cred.CyberArkAimSafeName;
                aim.Folder = cred.CyberArkAimFolder;
                aim.Object = cred.CyberArkAimObject;
                aim.PromptForReason = cred.CyberArkAimPromptForReason;
                
                var passwordResult = Kernel.CyberArkAimService.GetPassword(aim);
                if (passwordResult == null)
                {
                    LogManager.LogDebug("CyberArkAIM: GetPassword result is null.");
                    Kernel.UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetTheCredentialPleaseCheckYourSettings);
                    throw new UserCancelConnectionException();
                }

                this.UserName = passwordResult.Username;
                this.Password = passwordResult.Password;
                this.CanUseInsecure = false;
                return true;
            }
            catch (Exception error) when(!(error is UserCancelConnectionException))
            {
                LogManager.LogSilentErrorWithoutErrorHandling(error);
                return false;
            }
        }
    }
}
