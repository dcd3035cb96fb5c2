namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Where an outside program a type needs (a VPN client, a remote desktop client) is usually installed: its name,
    /// the file to run and the folders it is looked for in.
    /// </summary>
    public class InstallationPathInfo
    {
        public InstallationPathInfo(string name, string fileName, params string[] defaultPaths)
        {
            this.Name = name;
            this.FileName = fileName;
            this.DefaultPaths = defaultPaths ?? new string[0];
        }

        public string[] DefaultPaths { get; }

        public string FileName { get; }

        public string Name { get; }
    }
}
