// Stands in for OnePasswordManagement, the client library of 1Password's desktop vaults (OPVault folders kept by the
// 1Password application), which NuGet does not serve. Only what the program calls: opening a vault folder checks that
// the folder is a 1Password vault (its default/profile.js); reading the items of a desktop vault is not available in
// this build (the integrated mode is not supported on Linux: the program uses 1Password web accounts).
using System.IO;

namespace OnePasswordManagement
{
    public class Keychain
    {
        /// <summary>Opens the vault folder; throws DirectoryNotFoundException or FileNotFoundException when it is not one.</summary>
        public Keychain(string path, string password)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }

            string profile = System.IO.Path.Combine(path, "default", "profile.js");
            if (!File.Exists(profile))
            {
                throw new FileNotFoundException("Not a 1Password vault folder.", profile);
            }

            this.Path = path;
        }

        /// <summary>The vault folder.</summary>
        public string Path { get; }
    }

    /// <summary>An item of a desktop vault, named by its id and title.</summary>
    public class KeychainItem
    {
        public KeychainItem(string uuid, string title)
        {
            this.Uuid = uuid;
            this.Title = title;
        }

        public string Title { get; }

        public string Uuid { get; }
    }
}
