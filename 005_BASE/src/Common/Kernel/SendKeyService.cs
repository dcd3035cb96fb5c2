/*
 * Sends keystrokes through the registered ISendKeyService, either as a bare key string or as a
 * timed sequence tied to an entry.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ISendKeyService (see ServiceContainer).
    public static class SendKeyService
    {
        public static ISendKeyService Instance => ServiceContainer.Resolve<ISendKeyService>();

        public static void Send(string keys) => Instance.Send(keys);

        /// <summary>
        /// The delays, the Connection and the includePassword flag are forwarded unchanged. The
        /// delay units are those of the implementation.
        /// </summary>
        public static void Send(string sequence, int delay, int commandDelay, Connection connection, bool includePassword) => Instance.Send(sequence, delay, commandDelay, connection, includePassword);
    }
}
