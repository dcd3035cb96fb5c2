/*
 * Carries the private key settings of an entry or credential. IsEqual compares two of them by
 * value, and Clone gives an independent copy to change.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    // A private key as entries and credential resolvers hand it over (file, inline data or vault reference).
    public class DataPrivateKey
    {
        public string PrivateKeyConnectionID { get; set; } = string.Empty;

        public string PrivateKeyFileName { get; set; } = string.Empty;

        public string PrivateKeyData { get; set; } = string.Empty;

        public string PrivateKeyPassPhrase { get; set; } = string.Empty;

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public string PrivateKeyOverrideUsername { get; set; } = string.Empty;

        public string PrivateKeyOverridePassword { get; set; } = string.Empty;

        public PrivateKeyType PrivateKeyType { get; set; }

        // Same key settings (null and empty texts are the same).
        public static bool IsEqual(DataPrivateKey a, DataPrivateKey b)
        {
            // This also covers the case where both are null, which counts as equal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Exactly one is null here, since the case of both being null returned above.
            if (a == null || b == null)
            {
                return false;
            }

            // The type and the prompt flag must match exactly. Texts go through Same, so a null
            // file name equals "", but "Key" and "key" differ.
            return a.PrivateKeyType == b.PrivateKeyType
                   && a.PrivateKeyPromptForPassPhrase == b.PrivateKeyPromptForPassPhrase
                   && Same(a.PrivateKeyConnectionID, b.PrivateKeyConnectionID)
                   && Same(a.PrivateKeyFileName, b.PrivateKeyFileName)
                   && Same(a.PrivateKeyData, b.PrivateKeyData)
                   && Same(a.PrivateKeyPassPhrase, b.PrivateKeyPassPhrase)
                   && Same(a.PrivateKeyOverrideUsername, b.PrivateKeyOverrideUsername)
                   && Same(a.PrivateKeyOverridePassword, b.PrivateKeyOverridePassword);
        }

        /// <summary>
        /// MemberwiseClone copies each property value. Strings are immutable, so setting a text on
        /// the clone leaves the original unchanged.
        /// </summary>
        public DataPrivateKey Clone()
        {
            return (DataPrivateKey)this.MemberwiseClone();
        }

        private static bool Same(string x, string y)
        {
            // The two-string overload compares ordinally and case-sensitively, after null becomes
            // empty.
            return string.Equals(x ?? string.Empty, y ?? string.Empty);
        }
    }
}
