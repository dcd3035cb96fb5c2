namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// How a web entry is matched to the page being visited.
    /// </summary>
    public enum MatchDetectionType
    {
        Url = 0,
        Domain = 1
    }
}

// Entry classes of the commit (VNC, Wayk, Wifi, Website) import this namespace; nothing else of it is left.
namespace Daldevel.Hub.Interoperability.Entities.Core
{
}
