using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A local program the user can run on the host of an entry ($HOST$ is replaced by its host).</summary>
    public class ApplicationTool
    {
        public ApplicationTool(string name, string command, string arguments)
        {
            Name = name;
            Command = command;
            Arguments = arguments;
        }

        public string Arguments { get; }

        public string Command { get; }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The application tools offered on entries; the default ones are the usual network checks of Linux.</summary>
    public static class ApplicationToolManager
    {
        private static readonly List<ApplicationTool> tools = new List<ApplicationTool>();

        public static ApplicationTool[] Tools
        {
            get
            {
                lock (tools)
                {
                    return tools.ToArray();
                }
            }
        }

        /// <summary>Adds the default tools that are not there yet.</summary>
        public static void AddDefaultApplicationTools()
        {
            var defaults = new[]
            {
                new ApplicationTool("Ping", "ping", "-c 4 $HOST$"),
                new ApplicationTool("Trace route", "traceroute", "$HOST$"),
                new ApplicationTool("Name lookup", "nslookup", "$HOST$"),
                new ApplicationTool("Port scan", "nc", "-zv $HOST$ 1-1024")
            };

            lock (tools)
            {
                foreach (ApplicationTool tool in defaults.Where(d => tools.All(t => t.Name != d.Name)))
                {
                    tools.Add(tool);
                }
            }
        }
    }
}
