/*
 * Email account entry carrying one address plus three parallel server blocks, POP3, IMAP and SMTP,
 * each with an auth value, host, password, port, SSL flag and user name. ToAsset writes every
 * field as a property under its attribute's key, in declaration order: longs as Integer, bools as
 * Boolean, passwords as ProtectedString and the rest as String. The address becomes the
 * description.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!EmailAccount")]
    public class EmailAccountEntry : HubEntry
    {
        public EmailAccountEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AccountName")]
        public string AccountName { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!EmailAddress")]
        public string EmailAddress { get; set; } = "";

        /// <summary>
        /// Booleans and longs have no initializer, so unset values are sent as false and 0.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMIME")]
        public bool SMIME { get; set; }

        /// <summary>
        /// POP3 block; the auth value is a plain number passed through as an Integer property.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3Auth")]
        public long POP3Auth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3HostName")]
        public string POP3HostName { get; set; } = "";

        /// <summary>
        /// Only the three server passwords are protected; user names and host names are plain
        /// strings.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3Password")]
        public string POP3Password { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3Port")]
        public long POP3Port { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3SSL3")]
        public bool POP3SSL3 { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!POP3Username")]
        public string POP3Username { get; set; } = "";

        /// <summary>
        /// IMAP block, with the same shape and property types as the POP3 block.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPAuth")]
        public long IMAPAuth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPHostName")]
        public string IMAPHostName { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPPassword")]
        public string IMAPPassword { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPPort")]
        public long IMAPPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPSSL3")]
        public bool IMAPSSL3 { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IMAPUsername")]
        public string IMAPUsername { get; set; } = "";

        /// <summary>
        /// SMTP block, with the same shape again plus the two flags at the end.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPAuth")]
        public long SMTPAuth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPHostName")]
        public string SMTPHostName { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPPassword")]
        public string SMTPPassword { get; set; } = "";

        /// <summary>
        /// Stored under !SMTPPort, the same key ToAsset uses for this property; renaming the C#
        /// property leaves the stored key unchanged, while editing the key string changes it.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPPort")]
        public long SMTPPPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPSSL3")]
        public bool SMTPSSL3 { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPUsername")]
        public string SMTPUsername { get; set; } = "";

        /// <summary>
        /// Two SMTP-only flags with no POP3 or IMAP counterpart, sent as Boolean properties.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPReqAuth")]
        public bool SMTPReqAuth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SMTPSameSetting")]
        public bool SMTPSameSetting { get; set; }

        public override string GetEntryTypeName()
        {
            return "Email Account";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            // Twenty-three properties in all, in declaration order; each key must equal the one on
            // the matching attribute.
            var assetProperties = new List<AssetProperty>
            {
                new AssetProperty("!AccountName", AssetPropertyType.String, AccountName),
                new AssetProperty("!EmailAddress", AssetPropertyType.String, EmailAddress),
                new AssetProperty("!SMIME", AssetPropertyType.Boolean, SMIME),
                new AssetProperty("!POP3Auth", AssetPropertyType.Integer, POP3Auth),
                new AssetProperty("!POP3HostName", AssetPropertyType.String, POP3HostName),
                new AssetProperty("!POP3Password", AssetPropertyType.ProtectedString, POP3Password),
                new AssetProperty("!POP3Port", AssetPropertyType.Integer, POP3Port),
                new AssetProperty("!POP3SSL3", AssetPropertyType.Boolean, POP3SSL3),
                new AssetProperty("!POP3Username", AssetPropertyType.String, POP3Username),
                new AssetProperty("!IMAPAuth", AssetPropertyType.Integer, IMAPAuth),
                new AssetProperty("!IMAPHostName", AssetPropertyType.String, IMAPHostName),
                new AssetProperty("!IMAPPassword", AssetPropertyType.ProtectedString, IMAPPassword),
                new AssetProperty("!IMAPPort", AssetPropertyType.Integer, IMAPPort),
                new AssetProperty("!IMAPSSL3", AssetPropertyType.Boolean, IMAPSSL3),
                new AssetProperty("!IMAPUsername", AssetPropertyType.String, IMAPUsername),
                new AssetProperty("!SMTPAuth", AssetPropertyType.Integer, SMTPAuth),
                new AssetProperty("!SMTPHostName", AssetPropertyType.String, SMTPHostName),
                new AssetProperty("!SMTPPassword", AssetPropertyType.ProtectedString, SMTPPassword),
                new AssetProperty("!SMTPPort", AssetPropertyType.Integer, SMTPPPort),
                new AssetProperty("!SMTPSSL3", AssetPropertyType.Boolean, SMTPSSL3),
                new AssetProperty("!SMTPUsername", AssetPropertyType.String, SMTPUsername),
                new AssetProperty("!SMTPReqAuth", AssetPropertyType.Boolean, SMTPReqAuth),
                new AssetProperty("!SMTPSameSetting", AssetPropertyType.Boolean, SMTPSameSetting),
            };

            // Replaces any properties set by base.ToAsset.
            assetEntry.Properties = assetProperties.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // The description is the address alone, with no user name or host.
            return Description = EmailAddress;
        }
    }
}
