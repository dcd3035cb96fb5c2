/*
 * Holds process-wide policy values: a PolicyInformation set once by the static constructor and
 * replaceable through the setter, and an RDP local password policy flag that always returns true.
 */
using Daldevel.RemoteDesktopManager.Business;
using Microsoft.Win32;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PolicyManager
    {
        static PolicyManager()
        {
            // Gives Policy a value before first use, so readers see a non-null object unless it is
            // later set to null.
            Policy = new PolicyInformation();
        }

        public static bool AllowRDPLocalPasswordPolicy
        {
            get
            {
                return true;
            }
        }

        public static PolicyInformation Policy
        {
            get;
            set;
        }
    }
}
