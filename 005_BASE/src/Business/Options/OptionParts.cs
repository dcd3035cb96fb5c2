using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>The password generator options: the patterns used last.</summary>
    public class OptionPasswordGenerator
    {
        public string[] MRUPatternArray { get; set; } = new string[0];

        /// <summary>Puts the pattern first in the most-recently-used list, which keeps at most the number of items the options allow.</summary>
        public void AddMRUPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return;
            }

            int max = Math.Max(1, OptionManager.Options.MRUPasswordPatternMaxItem);
            MRUPatternArray = new[] { pattern }
                .Concat((MRUPatternArray ?? new string[0]).Where(p => p != pattern))
                .Take(max)
                .ToArray();
        }
    }

    /// <summary>Per report options: the style sheet applied to it.</summary>
    public class OptionReport
    {
        public Guid ReportID { get; set; }

        public string CssFilename { get; set; } = string.Empty;
    }

    /// <summary>A custom variable of the application: $NAME$ expands to its value.</summary>
    public class OptionVariable
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>The value as saved (encrypted).</summary>
        public string SafeValue { get; set; } = string.Empty;

        [XmlIgnore]
        public string Value
        {
            get => string.IsNullOrEmpty(SafeValue) ? string.Empty : EncryptionManager.DecryptBasic(SafeValue, Key);
            set => SafeValue = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key);
        }

        private string Key => "OptionVariable:" + Name;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A Daldevel account sign-in refresh token, encrypted with the master key when there is one.</summary>
    public class LucidRefreshToken
    {
        private const string BasicKey = "LucidRefreshToken";

        public string UserName { get; set; } = string.Empty;

        public string SafeToken { get; set; } = string.Empty;

        /// <summary>The token is encrypted with the application master key.</summary>
        public bool IsMasterkeyEncrypted { get; set; }

        public static LucidRefreshToken Create(string userName, string token, byte[] masterkey)
        {
            var result = new LucidRefreshToken { UserName = userName ?? string.Empty };
            result.SetToken(token, masterkey);
            return result;
        }

        /// <summary>The token, or null when it cannot be decrypted with the given key.</summary>
        public string GetToken(byte[] masterkey)
        {
            if (string.IsNullOrEmpty(SafeToken))
            {
                return null;
            }

            try
            {
                if (IsMasterkeyEncrypted)
                {
                    return masterkey == null ? null : Managed.DecryptWithKeyAsUtf8String(SafeToken, masterkey);
                }

                return EncryptionManager.DecryptBasic(SafeToken, BasicKey + UserName);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, false);
                return null;
            }
        }

        public void SetToken(string token, byte[] masterkey)
        {
            IsMasterkeyEncrypted = masterkey != null;
            SafeToken = masterkey != null
                ? Managed.EncryptWithKeyAsBase64String(token, masterkey)
                : EncryptionManager.EncryptBasic(token, BasicKey + UserName);
        }
    }

    /// <summary>A short most-recently-used list of texts (comments typed in prompts).</summary>
    public class MruTextList
    {
        public const int MaxItems = 10;

        public List<string> Items { get; set; } = new List<string>();

        [XmlIgnore]
        public string First => Items.FirstOrDefault() ?? string.Empty;

        public void Add(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Items.Remove(text);
            Items.Insert(0, text);
            while (Items.Count > MaxItems)
            {
                Items.RemoveAt(Items.Count - 1);
            }
        }
    }

    /// <summary>The tree nodes left expanded in one data source.</summary>
    public class OpenedNodeList
    {
        public string DataSourceID { get; set; } = string.Empty;

        public List<string> Nodes { get; set; } = new List<string>();
    }

    /// <summary>A LastPass account name and the device trust token sent with its two-factor sign-in.</summary>
    public class LastPassTrustDeviceToken
    {
        public string UserName { get; set; } = string.Empty;

        public string Token { get; set; } = string.Empty;
    }
}
