namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// An embedded session that can serve as a jump host: the RDM agent running in the remote session opens other
    /// entries from there and can log the session off.
    /// </summary>
    public interface IJumpView
    {
        /// <summary>True when the agent in the remote session answers and can log the user off.</summary>
        bool IsAgentLogOffAvailable { get; }

        /// <summary>The agent's channel in this session; null when there is none.</summary>
        JumpClient JumpClient { get; }

        /// <summary>Asks the agent to log the remote session off.</summary>
        void LogOff();

        /// <summary>Asks the agent to open the entry from the remote session.</summary>
        void Jump(Business.Connection connection);

        void SendMessage(JumpMessage message);
    }

    /// <summary>The channel to the RDM agent of a remote session.</summary>
    public class JumpClient
    {
        public bool IsChannelOpened { get; set; }
    }

    public enum JumpMessageType
    {
        JumpChatControl = 0,
        LogInfo = 1,
    }

    /// <summary>A message sent to the RDM agent of a remote session.</summary>
    public partial class JumpMessage
    {
        public JumpMessageType Type { get; set; }

        public string Message { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class JumpManager
    {
        /// <summary>True when the agent channel is open.</summary>
        public static bool IsChannelOpened(JumpClient client) => client != null && client.IsChannelOpened;
    }
}
