namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of an entry kind that can log in with a private key (SSH terminal, SFTP/FTP, SCP, PuTTY, WebDAV).
    /// </summary>
    public abstract class BasePrivateKeySettings : BaseEntrySettings
    {
        public PrivateKeyType PrivateKeyType { get; set; } = PrivateKeyType.NoPrivateKey;

        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        /// <summary>
        /// The private key of these settings as a standalone object.
        /// </summary>
        public virtual DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = PrivateKeyType,
                PrivateKeyConnectionID = PrivateKeyConnectionID,
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
            };
        }

        /// <summary>
        /// Copies the given private key into these settings; a null key clears them.
        /// </summary>
        public virtual void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                PrivateKeyType = PrivateKeyType.NoPrivateKey;
                PrivateKeyConnectionID = null;
                PrivateKeyData = null;
                PrivateKeyFileName = null;
                PrivateKeyPassPhrase = null;
                PrivateKeyPromptForPassPhrase = false;
                return;
            }

            PrivateKeyType = dataPrivateKey.PrivateKeyType;
            PrivateKeyConnectionID = dataPrivateKey.PrivateKeyConnectionID;
            PrivateKeyData = dataPrivateKey.PrivateKeyData;
            PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
        }
    }
}
