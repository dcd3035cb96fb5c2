using Daldevel.RemoteDesktopManager.Kernel;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>What the program lends to add-ons: the encryption of the secrets they keep in their settings.</summary>
    public static class AddOnServices
    {
        public static string Decrypt(string cipherText, string key)
        {
            return string.IsNullOrEmpty(cipherText) ? string.Empty : EncryptionService.DecryptBasic(cipherText, key);
        }

        public static string Encrypt(string plainText, string key)
        {
            return string.IsNullOrEmpty(plainText) ? string.Empty : EncryptionService.EncryptBasic(plainText, key);
        }
    }
}
