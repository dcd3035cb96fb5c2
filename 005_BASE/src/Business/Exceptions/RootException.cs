using System;

namespace Daldevel.RemoteDesktopManager.Business.Exceptions
{
    // The root entry of the data source is missing or cannot be read.
    public class RootException : Exception
    {
        public RootException(string message) : base(message)
        {
        }
    }
}
