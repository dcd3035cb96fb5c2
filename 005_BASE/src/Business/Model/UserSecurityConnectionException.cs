using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source was reached but refused the user (unknown user, wrong password, no rights): going offline
    /// would not help, unlike a connection failure.
    /// </summary>
    public class UserSecurityConnectionException : Exception
    {
        public UserSecurityConnectionException(string message) : base(message)
        {
        }

        public UserSecurityConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
