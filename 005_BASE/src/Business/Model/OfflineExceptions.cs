using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // The data source cannot be reached: the program goes offline (without asking when DisablePrompt is set).
    public class GoOfflineException : Exception
    {
        public GoOfflineException(string message) : base(message)
        {
        }

        public bool DisablePrompt { get; set; }
    }

    // The data source could not be reached: the program may offer to go offline.
    public class TryGoOfflineException : Exception
    {
        public TryGoOfflineException(string message) : base(message)
        {
        }

        public TryGoOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
