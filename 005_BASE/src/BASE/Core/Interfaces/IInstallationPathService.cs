/*
 * Finds where external applications are installed: one path by name, every path for an
 * InstallationPathInfo, and a check that a named application is configured, prompting by default.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IInstallationPathService : IService
    {
        string SkypeApplicationName { get; }
        bool EnsureConfigured(string name, bool prompt = true);
        string GetFullPathForApplication(string applicationName);
        string GetPath(string name, bool fullPath, bool withDefault, bool select);
        string[] GetPaths(Business.InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault);
    }
}
