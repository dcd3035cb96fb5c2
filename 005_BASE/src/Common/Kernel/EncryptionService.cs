/*
 * Passes passphrase-based encryption and decryption of byte arrays, strings and streams to
 * whichever IEncryptionService ServiceContainer holds at the time of each call. No key, cipher or
 * state is kept here.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System.IO;

    // Static access to the registered IEncryptionService (see ServiceContainer).
    public static class EncryptionService
    {
        /// <summary>
        /// This is resolved again on every access. It throws InvalidOperationException while no
        /// IEncryptionService is registered, and a re-registration takes effect on the next call.
        /// </summary>
        public static IEncryptionService Instance => ServiceContainer.Resolve<IEncryptionService>();

        public static byte[] DecryptBasic(byte[] data, string passPhrase) => Instance.DecryptBasic(data, passPhrase);

        public static string DecryptBasic(string cipherText, string passPhrase) => Instance.DecryptBasic(cipherText, passPhrase);

        public static string EncryptBasic(string plainText, string passPhrase) => Instance.EncryptBasic(plainText, passPhrase);

        public static Stream EncryptBasic(Stream plainText, string passPhrase) => Instance.EncryptBasic(plainText, passPhrase);
    }
}
