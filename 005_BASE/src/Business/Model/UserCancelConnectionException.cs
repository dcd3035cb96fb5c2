using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The user cancelled (a prompt, a sign-in): what was under way stops without an error shown.</summary>
    public class UserCancelConnectionException : Exception
    {
        public UserCancelConnectionException() : base("Cancelled by the user.")
        {
        }

        public UserCancelConnectionException(string message) : base(string.IsNullOrEmpty(message) ? "Cancelled by the user." : message)
        {
        }

        public UserCancelConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
