/*
 * Exception types for hub operations. The base type carries a user message plus a detailed message
 * and a SaveResult, and it can be built straight from a server result entity. Two subclasses
 * represent an invalid master key and invalid tokens; each uses its message as both texts.
 */
using System;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Exceptions
{
    public class HubException : Exception
    {
        public HubException(string message) : base(message) { DetailedMessage = string.Empty; }
        public HubException(string message, string detailedMessage) : base(message) { DetailedMessage = detailedMessage; }
        public HubException(string message, string detailedMessage, SaveResult result) : base(message) { DetailedMessage = detailedMessage; Result = result; }
        /// <summary>
        /// Takes the message, details and result from the server entity; a null entity throws
        /// before the base constructor runs.
        /// </summary>
        public HubException(BaseResultEntity serverResult) : base(serverResult.ErrorMessage) { DetailedMessage = serverResult.DetailedErrorMessage; Result = serverResult.Result; }

        public string DetailedMessage { get; set; }
        public SaveResult Result { get; set; }

        /// <summary>
        /// Shows only the result and the detailed message; Message and the stack trace are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return $"{Result} : {DetailedMessage}";
        }
    }

    public class InvalidMasterKeyHubException : HubException
    {
        /// <summary>
        /// The same text becomes both Message and DetailedMessage, and Result stays at its default.
        /// </summary>
        public InvalidMasterKeyHubException(string message = "Invalid masterkey") : base(message) { DetailedMessage = message; }
    }

    public class LucidTokensIsInvalidHubException : HubException
    {
        /// <summary>
        /// Same pattern as InvalidMasterKeyHubException, with its own default text.
        /// </summary>
        public LucidTokensIsInvalidHubException(string message = "Invalid lucid tokens") : base(message) { DetailedMessage = message; }
    }
}
