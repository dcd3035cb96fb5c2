// Stands in for the enums of the Remote Desktop Manager Server's privileged access (PAM) API: the state of a PAM
// account check-out, as the server reports it.
namespace Daldevel.Server.Managers.Pam.Enums
{
    public enum CheckoutStatus
    {
        Available,
        CheckedOut
    }
}
