namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The second factor an external password manager (LastPass, ...) asks for.</summary>
    public enum PasswordManagerAccessTwoFactorMode
    {
        GoogleAuthenticator = 0,
        MicrosoftAuthenticator = 1,
        YubikeyOTP = 2,
        LastPassAuthenticator = 3,
        DuoMobile = 4,
        Email = 5,
    }

    /// <summary>Whether a LastPass two-factor login marks this device as trusted.</summary>
    public enum LastPassTwoFactorAuthenticationTrustMode
    {
        None = 0,
        TrustDevice = 1,
    }

    /// <summary>The code a Dashlane login from a new device asks for.</summary>
    public enum DashlanePasscodeType
    {
        EmailToken = 0,
        OtpToken = 1,
    }
}
