/*
 * Defines the outcome codes and the result envelopes that every RestClient call returns. The
 * subclasses add Data, an ID or nothing at all.
 */
using System;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// Ok is an alias of Success, so IsSuccess is true for either. Error is 0, the default, so a
    /// new result counts as failed until Result is set.
    /// </summary>
    public enum SaveResult
    {
        Error = 0,
        Success = 1,
        Ok = Success,
        AccessDenied = 2,
        UnauthorizedAccess = 3,
        InvalidToken = 4,
        ValidationError = 5,
        NotFound = 6,
        NotImplemented = 7,
        InternalError = 8
    }

    /// <summary>
    /// Result of a Hub request: the outcome and, on failure, the server's messages.
    /// </summary>
    public class BaseResultEntity
    {
        public SaveResult Result { get; set; }

        public string ErrorMessage { get; set; }

        public string DetailedErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsSuccess => Result == SaveResult.Success;
    }

    public class InfoDataEntity<T> : BaseResultEntity
    {
        public T Data { get; set; }
    }

    public class InfoMultipleDataEntity<T> : BaseResultEntity
    {
        /// <summary>
        /// Data starts as an empty array, so a failed request still gives a list to iterate.
        /// </summary>
        public T[] Data { get; set; } = new T[0];
    }

    public class SaveInfoEntity : BaseResultEntity
    {
        public SaveInfoEntity()
        {
        }

        public SaveInfoEntity(SaveResult result)
        {
            this.Result = result;
        }

        public Guid ID { get; set; }
    }

    public class DeleteInfoEntity : BaseResultEntity
    {
    }
}
