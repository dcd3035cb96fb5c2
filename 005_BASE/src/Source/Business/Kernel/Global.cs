/*
 * XML-serializable settings types: a named custom installation path, and proxy settings with type,
 * address, port, bypass rules and credentials. Each constructor sets the same values its
 * DefaultValue attributes name, so the XML serializer can omit unchanged properties. The proxy
 * password is never written in plain form. Only SafePassword, produced by EncryptionService with
 * the key from ProxyKey, is stored, and Password converts to and from it on each access.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    [XmlSerializerAssembly("Core.XmlSerializers")]
    public class CustomInstallationPath
    {
        public CustomInstallationPath()
        {
            // Empty strings match the DefaultValue("") attributes, so untouched values are left
            // out of the XML.
            Name = string.Empty;
            Path = string.Empty;
        }

        [DefaultValue("")]
        public string Name
        {
            get;set;
        }
        [DefaultValue("")]
        public string Path
        {
            get; set;
        }
    }

    [Serializable]
    [XmlSerializerAssembly("Core.XmlSerializers")]
    public class ProxySettings
    {
        public ProxySettings()
        {
            // These defaults mirror the DefaultValue attributes below: no proxy, port 0, and local
            // addresses bypassed.
            ProxySettingType = ProxySettingType.DirectNoProxy;
            Address = string.Empty;
            Port = 0;
            BypassOnLocal = true;
            BypassList = string.Empty;
            Domain = string.Empty;
            UserName = string.Empty;
            SafePassword = string.Empty;
        }

        [DefaultValue("")]
        public string Address
        {
            get; set;
        }

        [DefaultValue("")]
        public string BypassList
        {
            get; set;
        }

        [DefaultValue(true)]
        public bool BypassOnLocal
        {
            get; set;
        }

        [DefaultValue("")]
        public string Domain
        {
            get; set;
        }

        /// <summary>
        /// XmlIgnore keeps the plain password out of the XML. Each read decrypts SafePassword
        /// again.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                // An empty SafePassword yields an empty password without calling decryption.
                if (string.IsNullOrEmpty(SafePassword))
                {
                    return string.Empty;
                }

                return EncryptionService.DecryptBasic(SafePassword, ProxyKey());
            }
            set
            {
                // Null or empty input clears SafePassword instead of encrypting an empty value.
                if (string.IsNullOrEmpty(value))
                {
                    SafePassword = string.Empty;
                }
                else
                {
                    SafePassword = EncryptionService.EncryptBasic(value, ProxyKey());
                }
            }
        }

        [DefaultValue(0)]
        public int Port
        {
            get; set;
        }

        [DefaultValue(ProxySettingType.DirectNoProxy)]
        public ProxySettingType ProxySettingType
        {
            get; set;
        }

        /// <summary>
        /// This encrypted form is the value that gets serialized. Assigning it directly bypasses
        /// encryption.
        /// </summary>
        [DefaultValue("")]
        public string SafePassword
        {
            get; set;
        }

        [DefaultValue(false)]
        public bool UseSpecificCredential
        {
            get; set;
        }

        [DefaultValue("")]
        public string UserName
        {
            get; set;
        }

        /// <summary>
        /// Encryption and decryption use the same key, so changing it would leave SafePassword
        /// values saved earlier encrypted under a different key.
        /// </summary>
        private static string ProxyKey() { return "{PROXY-KEY-PLACEHOLDER}"; }
    }
}
