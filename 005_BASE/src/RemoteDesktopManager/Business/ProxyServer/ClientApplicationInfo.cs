namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>The platform the program runs on, as it tells servers.</summary>
    public enum ApplicationPlatform
    {
        Unknown = 0,
        Windows = 1,
        Mac = 2,
        Linux = 3,
        Android = 4,
        iOS = 5,
        Web = 6,
    }

    /// <summary>Which program talks to a server.</summary>
    public enum ApplicationSource
    {
        Unknown = 0,
        RemoteDesktopManager = 1,
        RemoteDesktopManagerAgent = 2,
        Server = 3,
        Hub = 4,
        Launcher = 5,
    }

    /// <summary>Who calls a management server: the program, its version and platform.</summary>
    public class ClientApplicationInfo
    {
        public ApplicationPlatform ApplicationPlatform { get; set; }

        public ApplicationSource ApplicationSource { get; set; }

        public string Version { get; set; }
    }
}
