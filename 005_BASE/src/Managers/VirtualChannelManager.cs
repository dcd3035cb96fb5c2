namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Virtual channels of the remote desktop session the program runs in, through which it talks to the program of
    /// the jump host that opened it. This edition is never run as a jump target (its application descriptor does not
    /// support jump): there is no channel, and nothing is sent.
    /// </summary>
    public static class VirtualChannelManager
    {
        /// <summary>Sends the message on the named channel; false, as no channel is open here.</summary>
        public static bool SendMessage(string channelName, JumpMessage message)
        {
            LogManager.LogDebug("Virtual channel '" + channelName + "' is not available: " + (message?.Type.ToString() ?? "no") + " message not sent.");
            return false;
        }
    }
}
