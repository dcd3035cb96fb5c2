using System.IO;

namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        /// <summary>Copies what is left of <paramref name="source"/> to <paramref name="destination"/>.</summary>
        public static void Copy(this Stream source, Stream destination)
        {
            // Copies from the current position of source to its end and leaves both positions at
            // the end of what was copied.
            source.CopyTo(destination);
        }
    }
}
