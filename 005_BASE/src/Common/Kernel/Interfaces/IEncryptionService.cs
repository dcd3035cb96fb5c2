/*
 * Contract behind the EncryptionService facade. Byte arrays can only be decrypted and streams only
 * encrypted, while strings go both ways.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Managers;
    using System.IO;

    public interface IEncryptionService : IService
    {
        byte[] DecryptBasic(byte[] data, string passPhrase);
        string DecryptBasic(string cipherText, string passPhrase);
        string EncryptBasic(string plainText, string passPhrase);
        Stream EncryptBasic(Stream plainText, string passPhrase);
    }
}
