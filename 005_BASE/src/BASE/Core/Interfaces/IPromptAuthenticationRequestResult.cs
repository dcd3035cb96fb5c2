/*
 * Holds an SSH authentication prompt outcome: a cancel flag and the Rebex request items.
 */
using Rebex.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptAuthenticationRequestResult
    {
        bool Cancel { get; }
        SshAuthenticationRequestItemCollection Items { get; }
    }
}
