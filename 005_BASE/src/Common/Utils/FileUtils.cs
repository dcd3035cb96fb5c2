/*
 * Thin wrappers over System.IO, most of which accept null or empty paths or missing targets where
 * a plain call would fail or need a check first.
 */
using System.IO;
using System.Linq;

namespace Daldevel.Utils
{
    public static class FileUtils
    {
        // Path.Combine that accepts null or empty parts.
        public static string Combine(params string[] paths)
        {
            // Null and empty parts are dropped before Path.Combine, so Combine(null, "a", "", "b")
            // equals Path.Combine("a", "b") and all-empty input gives an empty string. A rooted
            // later part still discards the parts before it.
            string[] parts = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            return parts.Length == 0 ? string.Empty : Path.Combine(parts);
        }

        public static string GetFullPath(string path)
        {
            // Null or empty is handed back unchanged, since Path.GetFullPath rejects it.
            return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void EnsureDirectoryExists(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            // A missing directory is ignored; with recursive false, a directory that still has
            // content makes Directory.Delete throw.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        // True when the file exists and is not empty.
        public static bool FileIsValid(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && File.Exists(fileName) && new FileInfo(fileName).Length > 0;
        }

        // Size in bytes, 0 when the file does not exist.
        public static long GetFileSize(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
        }

        public static byte[] ReadAllBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public static string ReadAllText(string fileName)
        {
            return File.ReadAllText(fileName);
        }
    }
}
