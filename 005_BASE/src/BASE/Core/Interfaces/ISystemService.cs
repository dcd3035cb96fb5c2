/*
 * Reports runtime facts: assembly company and version, .NET runtime, OS info and support,
 * architecture bitness, the current Process, and a development-machine flag.
 */
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISystemService : IService
    {
        string AssemblyCompany { get; }
        string AssemblyVersion { get; }
        string DotNetRunTime { get; }
        bool IsDevelopmentComputer { get; }
        bool IsSupportedOS { get; }
        string OSInfo { get; }
        Process Process { get; }
        string RunningArchitectureBit { get; }
    }
}
