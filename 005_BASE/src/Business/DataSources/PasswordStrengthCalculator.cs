namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a data source rates password strength: zxcvbn (the default and "auto detect"), Google's rules, or the
    /// DPS server's. The other names are the same values as the views call them.
    /// </summary>
    public enum PasswordStrengthCalculator
    {
        Default = 0,
        Zxcvbn = 1,
        Google = 2,
        Dps = 3,

        AutoDetect = Default,
        ZxcvbnMethod = Zxcvbn,
        zxcvbn = Zxcvbn,
        GoogleMethod = Google,
        GooglePasswordValidator = Google,
        googlePasswordStrength = Google,
        dpsPasswordStrength = Dps,
    }
}
