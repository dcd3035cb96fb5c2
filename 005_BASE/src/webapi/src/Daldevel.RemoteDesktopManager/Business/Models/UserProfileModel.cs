using Daldevel.Server.ApiWrapper;

namespace Daldevel.RemoteDesktopManager.Business.Models
{
    /// <summary>The signed-in user's profile as a server saves it; fields it holds pass through unchanged.</summary>
    public class UserProfileModel : ApiModel
    {
    }
}
