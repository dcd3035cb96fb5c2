/*
 * Holds the title and message of one validation failure, with nulls turned into empty strings and
 * a new random ID for each instance; GetTitle and GetMessage return the same values as the
 * properties.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A validation failure written to the server log (see <see cref="LogManager.LogValidationError"/>).</summary>
    public class ValidationLogMessage
    {
        public ValidationLogMessage(string title, string message)
        {
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
        }

        public Guid ID { get; } = Guid.NewGuid();

        public string Message { get; }

        public string Title { get; }

        public string GetMessage()
        {
            return Message;
        }

        public string GetTitle()
        {
            return Title;
        }
    }
}
