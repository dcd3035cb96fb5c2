namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>An outside application a session or VPN type runs, and the places it is usually installed in.</summary>
    public class InstallationPathInfo
    {
        public InstallationPathInfo(string name, params string[] paths)
        {
            this.Name = name ?? string.Empty;
            this.Paths = paths ?? new string[0];
        }

        public string Name { get; }

        /// <summary>Known locations of the executable, in order of preference.</summary>
        public string[] Paths { get; }
    }
}
