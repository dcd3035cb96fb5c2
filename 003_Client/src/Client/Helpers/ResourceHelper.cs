using System;
using System.Linq;

namespace Client.Helpers
{
    // Names of the resources embedded in the program's assembly.
    public static class ResourceHelper
    {
        // The full manifest name of an embedded resource given by its path ("Resources.Images.icon.icns"): the name
        // itself when embedded so, else the embedded name that ends with it; the name unchanged when none does.
        public static string GetFullResourceName(string name)
        {
            var assembly = typeof(ResourceHelper).Assembly;
            var names = assembly.GetManifestResourceNames();

            if (names.Contains(name))
                return name;

            return names.FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                   ?? names.FirstOrDefault(n => n.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                   ?? name;
        }
    }
}
