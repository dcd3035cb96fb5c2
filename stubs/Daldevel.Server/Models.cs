// Stands in for the data objects of the Remote Desktop Manager Server's API (Daldevel.Server.Models): sign-in,
// what a client asks when reading the entries, the version of the server's entry cache, and user-side settings.
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Server.ApiWrapper;

namespace Daldevel.Server.Models
{
    /// <summary>The outcome of a sign-in on the server.</summary>
    public enum ServerLoginResult
    {
        Failed = 0,
        Successful = 1,
        PasswordExpired = 2,
        MasterPasswordExpired = 3,
    }

    /// <summary>What the client sends with a user name to sign in.</summary>
    public class LoginParameters
    {
        public string LocalMachineName { get; set; }

        public string LocalUserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>What the server answers to a sign-in: the session, the user, and why it failed when it did.</summary>
    public class LoginEntity
    {
        public int DatabaseVersion { get; set; }

        public string DebugInfo { get; set; }

        public string Message { get; set; }

        /// <summary>Set when the user must change the password before going on (the id the change is made with).</summary>
        public Guid? NeedToChangePasswordID { get; set; }

        public string[] ProfilerLogs { get; set; }

        public ServerLoginResult Result { get; set; }

        /// <summary>The server's version and name, as it reports them.</summary>
        public string ServerInfo { get; set; }

        public string SessionKey { get; set; }

        public TwoFactorEntity TwoFactorEntity { get; set; }

        public UserEntity UserEntity { get; set; }

        public string UserLicenceType { get; set; }
    }

    /// <summary>What the client already holds when it asks for the entries of a vault.</summary>
    public class DataOptionsEntity
    {
        public string ConnectionCacheID { get; set; }

        public string RepositoryID { get; set; }

        public byte[] Version { get; set; }
    }

    /// <summary>The id and version of the server's entry cache: the entries changed when either differs.</summary>
    public class CacheValues
    {
        public string ConnectionCacheID { get; set; }

        public byte[] Version { get; set; }
    }

    /// <summary>A device of a user registered with Duo, as the server lists it.</summary>
    public class DuoDevice : ApiModel
    {
    }

    /// <summary>The password rules the server sets for its users' own passwords.</summary>
    public class CustomUserPasswordPolicy : ApiModel
    {
    }
}
