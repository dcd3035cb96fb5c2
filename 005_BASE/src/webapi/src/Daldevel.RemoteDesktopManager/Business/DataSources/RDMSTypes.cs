using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Server.Models;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>How the client proves itself to the server with a certificate (TLS client authentication).</summary>
    public enum ClientCertificateAuthentication
    {
        None = 0,
        /// <summary>Any certificate of the user's store that fits.</summary>
        Auto = 1,
        /// <summary>The certificate of the user's store with the thumbprint given.</summary>
        Certificate = 2,
    }

    /// <summary>How a failed call to the server is logged.</summary>
    public enum ExecuteActionLogMode
    {
        None = 0,
        Error = 1,
        SilentError = 2,
    }

    /// <summary>A part of the server's cache that can be dropped so that the server reads it again.</summary>
    public enum ServerCacheElement
    {
        All = 0,
        Connections = 1,
        Users = 2,
        Security = 3,
    }

    /// <summary>Which to-do items to read from the server: those of one entry, or all when ConnectionID is null.</summary>
    public class RDMSTodoFilter
    {
        public Guid? ConnectionID { get; set; }
    }

    /// <summary>The server refused the sign-in (wrong name or password, locked or disabled user).</summary>
    public class RDMSLoginException : Exception
    {
        public RDMSLoginException(string message) : base(message)
        {
        }
    }

    /// <summary>A call to the server failed in a way that may work when tried again.</summary>
    public class ActionFailedRetryException : Exception
    {
        public ActionFailedRetryException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>The session opened on the server by a sign-in, and the user it belongs to.</summary>
    public class RDMSLoginInfo
    {
        public RDMSLoginInfo()
        {
        }

        public RDMSLoginInfo(string sessionKey, UserEntity user, string serverInfo, int databaseVersion)
        {
            this.SessionKey = sessionKey;
            this.User = user;
            this.ServerInfo = serverInfo;
            this.DatabaseVersion = databaseVersion;
        }

        public int DatabaseVersion { get; set; }

        public string DebugInfo { get; set; }

        public string ErrorMessage { get; set; }

        public Guid? NeedToChangePasswordID { get; set; }

        public string[] ProfilerLogs { get; set; }

        public ServerLoginResult Result { get; set; }

        public string ServerInfo { get; set; }

        public string SessionKey { get; set; }

        public TwoFactorEntity TwoFactorEntity { get; set; }

        public UserEntity User { get; set; }

        public string UserLicenseType { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public static class RDMSLogExtensions
    {
        /// <summary>The end of a session as the server's log line receives it (the line is the one ResultID names).</summary>
        public static ConnectionLogEntity ToEntity(this LogConnectionClosedInfo info)
        {
            if (info == null)
            {
                return null;
            }

            Guid.TryParse(info.ResultID, out Guid id);
            Guid.TryParse(info.RepositoryID, out Guid repositoryID);
            return new ConnectionLogEntity
            {
                ID = id,
                ConnectionID = info.Connection?.ID,
                ConnectionName = info.ConnectionName,
                RepositoryID = repositoryID == Guid.Empty ? (Guid?)null : repositoryID,
                EndDateTime = info.EndDateTime,
                EndDateTimeUTC = info.EndDateTimeUtc,
                ClosePrompt = info.ClosePrompt,
                IsEmbedded = info.IsEmbedded,
                ActiveTime = info.ActiveTime.HasValue ? TimeSpan.FromSeconds(info.ActiveTime.Value) : (TimeSpan?)null,
                Comment = info.Comment,
                TicketNumber = info.TicketNumber,
            };
        }
    }
}
