/*
 * Configures a hardware key factor and checks its one-time passwords at log on. Configure stores
 * the identity of the key read by the window. ValidateDataSourceMode loops until a password passes
 * or the user cancels. A factor that is pre-configured with no key adopts the first valid key it
 * sees.
 */
using System;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Yubikey: the key is recorded by its identity when configured; at log on it must produce a one-time password.</summary>
    public class YubikeyTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.Yubikey;

        public override string Name => "Yubikey";

        public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userId)
        {
            var window = new YubikeyFactorWindow(userId != Guid.Empty);
            try
            {
                if (window.Run() != (int)ResponseType.Accept)
                {
                    return false;
                }

                info.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
                info.Key = YubikeyManager.GetIdentity(window.Yubikey);
                // The flags cover three cases: a key read means configured; no key but deferral
                // allowed means pre-configured; no key and no deferral leaves both false.
                info.IsPreConfigured = window.CanConfigureLater && string.IsNullOrEmpty(info.Key);
                info.IsConfigured = !string.IsNullOrEmpty(info.Key);
                return true;
            }
            finally
            {
                window.Destroy();
            }
        }

        public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            while (true)
            {
                var window = new YubikeyLoginWindow();
                string otp;
                try
                {
                    if (window.Run() != (int)ResponseType.Ok)
                    {
                        return false;
                    }

                    otp = window.Yubikey;
                }
                finally
                {
                    // Destroyed before validation, so an error shows with no login window open.
                    window.Destroy();
                }

                // Checked before IsValid so that a pre-configured factor with an empty key can
                // still pass, using any key that ValidateKey accepts.
                if (info.IsPreConfigured && string.IsNullOrEmpty(info.Key) && YubikeyManager.ValidateKey(otp))
                {
                    // First log on of a factor set up by an administrator: the key used becomes the user's.
                    info.Key = YubikeyManager.GetIdentity(otp);
                    info.IsPreConfigured = false;
                    info.IsConfigured = true;
                    return true;
                }

                // Otherwise the password must match the stored identity; a failure shows an error
                // and the loop asks again.
                if (YubikeyManager.IsValid(info.Key, otp))
                {
                    return true;
                }

                Kernel.UIService.ShowErrorMessage(MsgResources.YubikeyIsInvalid);
            }
        }
    }
}
