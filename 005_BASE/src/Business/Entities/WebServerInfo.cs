using System;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What an RDMS server says about itself: its Azure AD sign-in settings and the features it offers. When the
    /// server could not be asked, Failed is set and Exception holds why.
    /// </summary>
    public class WebServerInfo
    {
        public string AzureADClientID { get; set; } = string.Empty;

        public string AzureADRedirectUri { get; set; } = string.Empty;

        public string AzureADResourceId { get; set; } = string.Empty;

        public string AzureADTenantID { get; set; } = string.Empty;

        [JsonIgnore]
        public Exception Exception { get; set; }

        [JsonIgnore]
        public bool Failed { get; set; }

        public bool PamEnabled { get; set; }

        public bool SupportsSearchHandbookPagesAPI { get; set; }

        public static WebServerInfo FromException(Exception exception)
        {
            return new WebServerInfo { Failed = true, Exception = exception };
        }
    }
}
