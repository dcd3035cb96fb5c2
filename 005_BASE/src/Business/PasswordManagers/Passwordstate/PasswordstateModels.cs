using System;
using System.Security;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A password of a Passwordstate password list (ID -1: none chosen).</summary>
    public class RDMPassword
    {
        [JsonProperty("GenericField1")]
        public string GenericField1 { get; set; } = string.Empty;

        [JsonProperty("Title")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("Password")]
        public string Password { get; set; } = string.Empty;

        [JsonProperty("PasswordID")]
        public int PasswordID { get; set; } = -1;

        [JsonIgnore]
        public SecureString SecurePassword
        {
            get
            {
                var secure = new SecureString();
                foreach (char c in this.Password ?? string.Empty)
                {
                    secure.AppendChar(c);
                }

                secure.MakeReadOnly();
                return secure;
            }
        }

        [JsonProperty("UserName")]
        public string Username { get; set; } = string.Empty;

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.Username) ? this.Name : this.Name + " (" + this.Username + ")";
        }
    }

    /// <summary>A Passwordstate password list: its id (-1: none chosen), name, place in the tree and icon (base64 image).</summary>
    public class RDMPasswordList
    {
        [JsonIgnore]
        public string CustomImage { get; set; } = string.Empty;

        [JsonIgnore]
        public Image Image => ConvertImage(this.CustomImage);

        [JsonProperty("PasswordList")]
        public string ListName { get; set; } = string.Empty;

        [JsonProperty("PasswordListID")]
        public int PasswordListID { get; set; } = -1;

        [JsonProperty("TreePath")]
        public string TreePath { get; set; } = string.Empty;

        /// <summary>The image of a base64 encoded list icon; the Passwordstate icon when there is none or it cannot be read.</summary>
        public static Image ConvertImage(string base64Image)
        {
            if (!string.IsNullOrEmpty(base64Image))
            {
                try
                {
                    return Image.FromBytes(Convert.FromBase64String(base64Image));
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is GLib.GException)
                {
                    LogManager.LogSilentError(ex);
                }
            }

            return ImageResources.CredentialPasswordstateSmall;
        }

        /// <summary>The list's path in the Passwordstate tree, starting with a backslash ("\Folder\List").</summary>
        public override string ToString()
        {
            string path = string.IsNullOrEmpty(this.TreePath) ? this.ListName : this.TreePath;
            if (!path.EndsWith("\\" + this.ListName, StringComparison.Ordinal) && !string.Equals(path, this.ListName, StringComparison.Ordinal))
            {
                path = path.TrimEnd('\\') + "\\" + this.ListName;
            }

            return path.StartsWith("\\", StringComparison.Ordinal) ? path : "\\" + path;
        }
    }

    /// <summary>What a Passwordstate API key opens: one password list, or the whole system.</summary>
    public class PasswordstateAPIKeyType
    {
        public PasswordstateAPIKeyType(bool isPasswordListKey)
        {
            this.IsPasswordListKey = isPasswordListKey;
        }

        public bool IsPasswordListKey { get; }
    }
}
