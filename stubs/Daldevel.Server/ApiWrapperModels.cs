// Stands in for data objects of the Remote Desktop Manager Server's API wrapper (Daldevel.Server.ApiWrapper.Models):
// remote commands run by the server, recordings, roaming settings, permissions and user templates.
using Daldevel.RemoteDesktopManager;

namespace Daldevel.Server.ApiWrapper.Models
{
    /// <summary>A remote command the server can run on a host.</summary>
    public class RemoteCommandDefinition : ApiModel
    {
    }

    public class RemoteCommandInput : ApiModel
    {
    }

    public class RemoteCommandResult : ApiModel
    {
    }

    public class RemoteCommandBatchInput : ApiModel
    {
    }

    public class RemoteCommandBatchResult : ApiModel
    {
    }

    /// <summary>The server's report on its own state.</summary>
    public class ServerDiagnostic : ApiModel
    {
    }

    /// <summary>A user template of the server (defaults for new users).</summary>
    public class UserInfoTemplate : ApiModel
    {
    }

    /// <summary>The data source permissions as the server keeps them.</summary>
    public class DataSourcePermissionModel : ApiModel
    {
    }

    /// <summary>A session recording: its bytes and the extension of its file.</summary>
    public class RecordingFile
    {
        public string Extension { get; set; }

        public byte[] FileBytes { get; set; }
    }

    /// <summary>One of the user's settings the server keeps for every computer (favorites, layout...).</summary>
    public class UserRoamingSettingModel
    {
        public string CacheID { get; set; }

        public string Data { get; set; }

        public UserRoamingSettingType SettingType { get; set; }
    }
}
