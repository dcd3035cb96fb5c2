namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A query to CyberArk's Central Credential Provider (AIM web service) for one account.</summary>
    public class CyberArkAimParameter
    {
        /// <summary>The AIM web service: its server ("https://host") or the full ".../AIMWebService/api/Accounts" URL.</summary>
        public string AimUrl { get; set; }

        public string AppID { get; set; }

        public CyberArkAimCertificateMode CertificateMode { get; set; }

        /// <summary>The thumbprint of the client certificate (in the user's or the machine's "My" store).</summary>
        public string CertificateThumbprint { get; set; }

        public string Folder { get; set; }

        public string Object { get; set; }

        public bool PromptForReason { get; set; }

        /// <summary>The reason given to CyberArk for reading the password; asked of the user when PromptForReason.</summary>
        public string Reason { get; set; }

        public string Safe { get; set; }
    }

    public class CyberArkAimPasswordResult
    {
        public CyberArkAimPasswordResult(string username, string password, string address)
        {
            this.Username = username;
            this.Password = password;
            this.Address = address;
        }

        public string Address { get; }

        public string Password { get; }

        public string Username { get; }
    }
}
