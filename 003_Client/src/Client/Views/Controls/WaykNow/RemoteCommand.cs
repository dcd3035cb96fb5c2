/*
 * Plain data holders: an error with a code and a message, and a remote command with its type,
 * text, name, output and session handle.
 */
using Daldevel.RemoteDesktopManager;
using System;

namespace Client.Views.Controls.WaykNow
{
    public class Error
    {
        public Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>
        /// A message-only error gets code 0; the code-only constructor leaves Message null.
        /// </summary>
        public Error(string message) : this(0, message)
        {
        }

        public Error(int code) : this(code, null)
        {
        }

        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class RemoteCommand
    {
        public WaykRemoteExecutionType Type { get; set; }

        public string Command { get; set; }

        public string CommandName { get; set; } = string.Empty;

        public string Output { get; set; } = string.Empty;

        public IntPtr Session { get; set; }
    }
}
