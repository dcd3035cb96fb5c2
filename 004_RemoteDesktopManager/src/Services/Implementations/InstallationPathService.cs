using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Where the outside programs the sessions run are installed: a path the user chose (kept in
    /// InstallationPaths.xml of the configuration folder), else the program found on the PATH or in the usual folders.
    /// </summary>
    public class InstallationPathService : IInstallationPathService
    {
        private static readonly string[] SearchFolders = { "/usr/local/bin", "/usr/bin", "/bin", "/snap/bin", "/var/lib/flatpak/exports/bin", "/opt" };
        private readonly object sync = new object();
        private List<CustomInstallationPath> customPaths;

        public string ServiceName => nameof(InstallationPathService);

        public string SkypeApplicationName => "skypeforlinux";

        private static string CustomPathsFileName => Path.Combine(FileManager.ConfigurationDirectory, "InstallationPaths.xml");

        /// <summary>True when the program is found; otherwise, with <paramref name="prompt"/>, the user is asked for it.</summary>
        public bool EnsureConfigured(string name, bool prompt = true)
        {
            return !string.IsNullOrEmpty(this.GetPath(name, true, true, prompt));
        }

        /// <summary>The full path of the program, searched by its name on the PATH and in the usual folders; empty when not found.</summary>
        public string GetFullPathForApplication(string applicationName)
        {
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return string.Empty;
            }

            if (Path.IsPathRooted(applicationName))
            {
                return File.Exists(applicationName) ? applicationName : string.Empty;
            }

            var candidates = new[] { applicationName, applicationName.ToLowerInvariant(), applicationName.Replace(' ', '-').ToLowerInvariant(), applicationName.Replace(" ", string.Empty).ToLowerInvariant() }.Distinct();
            string[] folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator).Where(p => p.Length > 0).Concat(SearchFolders).Distinct().ToArray();
            foreach (string candidate in candidates)
            {
                foreach (string folder in folders)
                {
                    string path = Path.Combine(folder, candidate);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The path of the program: the one the user chose, else (with <paramref name="withDefault"/>) the one found
        /// on the system; with <paramref name="select"/> the user is asked to choose it when there is none.
        /// <paramref name="fullPath"/> false gives the folder instead of the file.
        /// </summary>
        public string GetPath(string name, bool fullPath, bool withDefault, bool select)
        {
            string path = this.FindCustomPath(name);
            if (string.IsNullOrEmpty(path) && withDefault)
            {
                path = this.GetFullPathForApplication(name);
            }

            if (string.IsNullOrEmpty(path) && select)
            {
                Kernel.UIService.ShowOpenPanel(string.Empty, false, files =>
                {
                    if (files != null && files.Length > 0 && File.Exists(files[0]))
                    {
                        this.SetCustomPath(name, files[0]);
                        path = files[0];
                    }
                });
            }

            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            return fullPath ? path : Path.GetDirectoryName(path);
        }

        /// <summary>The paths the program of <paramref name="installationPathInfo"/> may be at: the chosen one, then the existing default ones (all of them with <paramref name="withDefault"/>).</summary>
        public string[] GetPaths(InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault)
        {
            if (installationPathInfo == null)
            {
                return new string[0];
            }

            var paths = new List<string>();
            string custom = this.FindCustomPath(installationPathInfo.Name);
            if (!string.IsNullOrEmpty(custom))
            {
                paths.Add(fullPath ? custom : Path.GetDirectoryName(custom));
            }

            foreach (string folder in installationPathInfo.DefaultPaths ?? new string[0])
            {
                string file = string.IsNullOrEmpty(installationPathInfo.FileName) ? folder : Path.Combine(folder, installationPathInfo.FileName);
                if (withDefault || File.Exists(file))
                {
                    paths.Add(fullPath ? file : folder);
                }
            }

            return paths.Distinct().ToArray();
        }

        private string FindCustomPath(string name)
        {
            lock (this.sync)
            {
                return this.LoadCustomPaths().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Path;
            }
        }

        private void SetCustomPath(string name, string path)
        {
            lock (this.sync)
            {
                List<CustomInstallationPath> paths = this.LoadCustomPaths();
                paths.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                paths.Add(new CustomInstallationPath { Name = name, Path = path });
                SerializationManager.SaveObjectToFile(CustomPathsFileName, paths.ToArray());
            }
        }

        private List<CustomInstallationPath> LoadCustomPaths()
        {
            if (this.customPaths == null)
            {
                this.customPaths = File.Exists(CustomPathsFileName)
                    ? (SerializationManager.LoadObjectFromFile<CustomInstallationPath[]>(CustomPathsFileName, true) ?? new CustomInstallationPath[0]).ToList()
                    : new List<CustomInstallationPath>();
            }

            return this.customPaths;
        }
    }
}
