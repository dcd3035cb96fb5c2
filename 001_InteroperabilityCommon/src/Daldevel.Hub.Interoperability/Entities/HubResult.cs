using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities
{
    /// <summary>
    /// Success, Data and Message can be set only inside this assembly; Result and DetailedMessage
    /// are public. Both messages start as empty strings, not null.
    /// </summary>
    public class HubRequestResult<T>
    {
        /// <summary>
        /// Indicate if the request was fulfilled
        /// </summary>
        public bool Success { get; internal set; }

        /// <summary>
        /// Returns data resulting from the process execution
        /// </summary>
        public T Data { get; internal set; }

        /// <summary>
        /// Returns the result of the save operation into the hub
        /// </summary>
        public SaveResult Result { get; set; }

        /// <summary>
        /// Returns a message that will be displayed to the user
        /// </summary>
        public string Message { get; internal set; } = string.Empty;

        /// <summary>
        /// Returns technical details about the results
        /// </summary>
        public string DetailedMessage { get; set; } = string.Empty;
    }
}
