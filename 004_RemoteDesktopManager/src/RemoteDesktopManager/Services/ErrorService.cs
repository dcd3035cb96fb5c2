/*
 * Exposes exception classification and handling as an IErrorService. Each method forwards
 * unchanged to the static ErrorManager and returns that manager's bool.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;

    using Managers;

    #region

    #endregion

    public class ErrorService : IErrorService
    {
        #region Properties

        public string ServiceName => "ErrorService";

        #endregion

        #region Methods

        public bool HandleError(Exception exception)
        {
            return ErrorManager.HandleError(exception);
        }

        /// <summary>
        /// Because of the params arrays, callers can pass any number of messages or error codes,
        /// including none.
        /// </summary>
        public bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.IsException<T>(exception, messages);
        }

        public bool IsSqlConnectionTypeException(Exception exception)
        {
            return ErrorManager.IsSqlConnectionTypeException(exception);
        }

        public bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            return ErrorManager.IsSQLException(exception, errorCodes);
        }

        #endregion
    }
}
