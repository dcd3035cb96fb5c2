using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What each Passportal call answers: whether it succeeded, and the server's message when not.</summary>
    public abstract class PassPortalResult
    {
        [JsonProperty("success")]
        public bool Response { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>The API key pair of a user, given for the user's e-mail, password and organization passphrase.</summary>
    public class PassPortalRequestUserResult : PassPortalResult
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }
    }

    /// <summary>A session token, given for an API key pair.</summary>
    public class PassPortalAuthenticationResult : PassPortalResult
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }
    }

    public class PassPortalClient
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class PassPortalClientsResult : PassPortalResult
    {
        [JsonProperty("results")]
        public PassPortalClient[] Clients { get; set; }
    }

    /// <summary>A folder of a client; ParentId is empty for a folder at the top of the client.</summary>
    public class PassPortalFolder
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }

    public class PassPortalFoldersResult : PassPortalResult
    {
        [JsonProperty("results")]
        public PassPortalFolder[] Folders { get; set; } = new PassPortalFolder[0];
    }

    /// <summary>A stored password of a client; FolderID is "0" at the top of the client.</summary>
    public class PassPortalPassword
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("credential")]
        public string CredentialName { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        [JsonProperty("folderId")]
        public string FolderID { get; set; } = "0";

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; } = string.Empty;
    }

    public class PassPortalPasswordsResult : PassPortalResult
    {
        [JsonProperty("results")]
        public PassPortalPassword[] Passwords { get; set; } = new PassPortalPassword[0];
    }
}
