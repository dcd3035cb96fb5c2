// Stands in for the Wayk Now native SDK (Daldevel.Wayk.Native), which is not available on Linux: only the kinds of
// authentication a Wayk entry can ask for, numbered as the entry model's WaykAuthType, plus the logon credentials kind.
namespace Daldevel.Wayk.Native
{
    public enum NowAuthType
    {
        Password = 0,
        HashPassword = 1,
        Guest = 2,
        LogonCredentials = 3
    }
}
