/*
 * Turns an array of Connection objects into a stored string and back for XML-based data sources,
 * with optional Brotli compression and master-key encryption. WriteXml serializes, optionally
 * compresses and adds CompressToken in front, then encrypts through Protect and finally
 * SecondPassEncrypt; ReadXml undoes these steps in reverse order. The key comes from MasterKey,
 * from the saved MasterKeyPassword, or from a login prompt inside Unprotect. A key obtained by
 * prompting is kept in MasterKey, so later writes use it. When OldMasterKey is set, it takes
 * precedence over both when reading. A successful read sets Loaded, which also sets IsReady.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Xml.Serialization;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public abstract class BaseXmlConnectionDataSource : BaseConnectionDataSource
    {
        /// <summary>
        /// Marker placed in front of the compressed Base64 text, inside the encrypted payload when
        /// a key exists; reads use its presence to tell compressed content from plain or encrypted
        /// content.
        /// </summary>
        public const string CompressToken = "<?comp";

        private bool loaded;

        /// <summary>
        /// Asks the user for the master key and throws UserCancelConnectionException on cancel.
        /// MasterKey is assigned only after Decrypt returns, so a key whose decryption throws is
        /// not kept, and the next attempt in Unprotect prompts again.
        /// </summary>
        private string PromptAndDecrypt(string content)
        {
            var result = UIService.ShowXmlMasteyKeyLogin();

            if (result.Canceled)
            {
                throw new UserCancelConnectionException();
            }

            string clearText = Decrypt(content, result.MasterKey);
            MasterKey = result.MasterKey.ToSecureString();

            return clearText;
        }

        #region Constructors

        // Called during xml serialization
        protected BaseXmlConnectionDataSource()
        {
            // The XML serializer omits a value equal to its DefaultValue(true), so the constructor
            // must start at true for an omitted element to read back as true.
            PromptForMasterKeyPassword = true;
        }
        #endregion Constructors

        #region Properties

        [DefaultValue(false)]
        public bool CompressContent { get; set; }

        [XmlIgnore]
        public SecureString MasterKey { get; set; }

        /// <summary>
        /// Only SafeMasterKeyPassword is serialized; this property converts to and from it with
        /// EncryptBasic/DecryptBasic and the key from Key(), and maps null or empty to an empty
        /// string in both directions.
        /// </summary>
        [XmlIgnore]
        public virtual string MasterKeyPassword
        {
            get
            {
                return string.IsNullOrEmpty(SafeMasterKeyPassword) ? string.Empty : EncryptionManager.DecryptBasic(SafeMasterKeyPassword, Key());
            }
            set
            {
                SafeMasterKeyPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
            }
        }

        [XmlIgnore]
        public SecureString OldMasterKey { get; set; }

        [DefaultValue(true)]
        public bool PromptForMasterKeyPassword { get; set; }

        public string SafeMasterKeyPassword { get; set; }

        #endregion Properties

        #region BaseDataSource Implementations

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Xml;
        public override bool IsDataSourceSettingsSupported => false;

        public override bool SupportDatabaseDiagnostic => true;

        /// <summary>
        /// Copies this instance's XML settings onto the given data source, so the argument is the
        /// target; a target that is not an XML data source gets only what base.Assign does.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var dataSource2 = dataSource as BaseXmlConnectionDataSource;

            if (dataSource2 == null)
                return;

            dataSource2.PromptForMasterKeyPassword = PromptForMasterKeyPassword;
            // Goes through the MasterKeyPassword property on both sides, so the target encrypts
            // the clear password again into its own SafeMasterKeyPassword.
            dataSource2.MasterKeyPassword = MasterKeyPassword;
            dataSource2.CompressContent = CompressContent;
        }

        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            // Clearing the saved password and turning the prompt back on means the next Unprotect
            // call made without MasterKey set will ask the user.
            PromptForMasterKeyPassword = true;
            SafeMasterKeyPassword = string.Empty;
        }

        #endregion BaseDataSource Implementations

        /// <summary>
        /// Null or empty input is returned as is, so WriteXml sees no change and writes no
        /// CompressToken.
        /// </summary>
        protected virtual string Compress(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return CompressionUtils.CompressStringBase64(value, CompressionUtilsMode.Brotli);
        }

        protected virtual string Decompress(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            
            return CompressionUtils.DecompressBase64AsString(value, CompressionUtilsMode.Brotli);
        }

        protected virtual bool IsCompressed(string content)
        {
            if (string.IsNullOrEmpty(content))
                return false;

            return content.StartsWith(CompressToken);
        }

        /// <summary>
        /// Undoes WriteXml: the second pass first, then decryption, then decompression. Example: a
        /// compressed, encrypted payload is decrypted by Unprotect into "&lt;?comp" followed by
        /// Base64, and the second IsCompressed check strips those six marker characters and
        /// decompresses the rest.
        /// </summary>
        protected Connection[] ReadXml(string content)
        {
            if (string.IsNullOrEmpty(content))
                return new Connection[]
                {
                };

            content = SecondPassDecrypt(content);

            // Content written with compression but no key already starts with the marker, so it
            // skips decryption.
            if (!IsCompressed(content))
            {
                content = Unprotect(content);
            }

            if (IsCompressed(content))
            {
                content = Decompress(content.Remove(0, CompressToken.Length));
            }

            var connections = (Connection[])SerializationManager.LoadObjectFromString(content, typeof(Connection[]));
            // Reached only if deserialization returns; an exception here or in Unprotect leaves
            // Loaded unchanged.
            Loaded = true;

            return connections;
        }

        /// <summary>
        /// Identity hooks that subclasses can use to wrap the whole stored string;
        /// SecondPassDecrypt must invert SecondPassEncrypt, because ReadXml applies it before
        /// anything else.
        /// </summary>
        protected virtual string SecondPassDecrypt(string value)
        {
            return value;
        }

        protected virtual string SecondPassEncrypt(string value)
        {
            return value;
        }

        protected string WriteXml(Connection[] connections)
        {
            string content = SerializationManager.SaveObjectToString(connections);

            // The marker is added before Protect, so when a key exists it ends up inside the
            // ciphertext and only becomes visible again after Unprotect.
            if (CompressContent)
            {
                string compressed = Compress(content);

                if (content != compressed)
                {
                    content = BaseXmlConnectionDataSource.CompressToken + compressed;
                }
            }

            string result = Protect(content);
            return SecondPassEncrypt(result);
        }

        /// <summary>
        /// Text that does not decode as Base64 is returned unchanged. Data with a ProtectedString
        /// header is decrypted with the password and the same 10000u argument that Encrypt uses. If
        /// that gives null or empty, or the header does not match, DecryptWithSalt is tried with
        /// the empty Guid's string as salt.
        /// </summary>
        private static string Decrypt(string ciphertext, string key)
        {
            var cipherdata = Cryptography.Utils.DecodeFromBase64(ciphertext);
            if (cipherdata == null)
                return ciphertext;

            string value = null;

            if (Cryptography.Utils.ValidateHeader(cipherdata, DataType.ProtectedString))
            {
                value = Managed.DecryptWithPasswordAsUtf8String(ciphertext, key, 10000u);
            }
            
            if (string.IsNullOrEmpty(value))
            {
                value = EncryptionManager.DecryptWithSalt(ciphertext, key, Guid.Empty.ToString()); // old way & fallback
            }

            return value;
        }

        private static string Encrypt(string plaintext, string key)
        {
            return Managed.EncryptWithPasswordAsBase64String(plaintext, key, 10000u, CipherVersion.Version2);
        }

        private static string Key()
        {
            return "<master-key-password-key>";
        }

        /// <summary>
        /// MasterKey takes precedence over the saved MasterKeyPassword. With neither set, the text
        /// is stored unencrypted, and Unprotect later passes it through as XML or as compressed
        /// content.
        /// </summary>
        private string Protect(string plainText)
        {
            if (!StringUtils.IsNullOrEmpty(MasterKey))
                return Encrypt(plainText, StringUtils.FromSecureString(MasterKey));
            
            if (!string.IsNullOrEmpty(MasterKeyPassword))
                return Encrypt(plainText, MasterKeyPassword);
            
            return plainText;
        }
        
        private string Unprotect(string content)
        {
            // Content that is XML, or that contains a space after its first character, is treated
            // as not encrypted, since Base64 ciphertext holds no spaces.
            if (string.IsNullOrEmpty(content) || SerializationManager.IsXml(content) || content.IndexOf(" ", StringComparison.Ordinal) > 0)
                return content;

            if (IsCompressed(content))
                return content;

            // Up to four attempts (i = 0 to 3). Each pass repeats the key choice, so only a key
            // typed at the prompt changes between attempts, while a failing OldMasterKey or
            // MasterKey is tried again as is.
            for (int i = 0; i <= 3; i++)
            {
                try
                {
                    String clearText;
                    if (!StringUtils.IsNullOrEmpty(OldMasterKey))
                    {
                        clearText = Decrypt(content, StringUtils.FromSecureString(OldMasterKey));
                    }
                    else
                    {
                        if (StringUtils.IsNullOrEmpty(MasterKey) && !string.IsNullOrEmpty(MasterKeyPassword))
                        {
                            // Copying the saved password into MasterKey lets later Protect calls
                            // reuse it.
                            MasterKey = MasterKeyPassword.ToSecureString();
                        }

                        if (StringUtils.IsNullOrEmpty(MasterKey))
                        {
                            clearText = PromptAndDecrypt(content);
                        }
                        else
                        {
                            clearText = Decrypt(content, StringUtils.FromSecureString(MasterKey));
                        }
                    }
                    return clearText;
                }
                catch (Exception e)
                {
                    // A cancel from the prompt ends the loop at once instead of counting as a
                    // failed attempt.
                    if (ErrorManager.IsException<UserCancelConnectionException>(e))
                    {
                        throw;
                    }
                    LogManager.LogDebug(e);
                    // A wrong saved password is not retried, because the next pass would reuse the
                    // same MasterKey; the user is told and the load is aborted as a cancel.
                    if (!string.IsNullOrEmpty(MasterKeyPassword))
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheSavedDataSourceMasterKeyIsIinvalidPleaseVerify);
                        throw new UserCancelConnectionException();
                    }

                    UIManager.ShowErrorMessage(MsgResources.TheEnteredMasterkeyIsInvalid + "\r\n\r\n" + e.Message);
                }
            }

            // Reached after four failed attempts.
            throw new UserCancelConnectionException();
        }

        /// <summary>
        /// Setting Loaded also sets IsReady to the same value; the setter is private, so within
        /// this class only ReadXml turns it on.
        /// </summary>
        protected bool Loaded
        {
            get => loaded;
            private set
            {
                loaded = value;
                IsReady = value;
            }
        }
    }
}
