/*
 * Keeps one token text per user name in a file of the local application directory, each token
 * encrypted with a fixed pass phrase. Each public method, under one lock, reads the whole file
 * into a dictionary, changes it and writes all of it back, so the file is not held open between
 * calls. File errors are only logged: a read that fails counts as an empty file, and a write that
 * fails loses the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Refresh tokens of the Daldevel account sign-in (Lucid), one per user name, kept between runs in a file of the
    /// local application folder, each token encrypted.
    /// </summary>
    public static class LucidManager
    {
        private const string FileName = "LucidTokens.dat";
        private const string PassPhrase = "Daldevel.RemoteDesktopManager.LucidManager";
        /// <summary>
        /// Serializes the read, change and write rounds of this class, so two updates in one
        /// process do not drop each other's token.
        /// </summary>
        private static readonly object Sync = new object();

        public static void AddRefreshToken(string username, string refreshToken)
        {
            // Empty user names or tokens are ignored instead of being stored.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(refreshToken))
            {
                return;
            }

            lock (Sync)
            {
                Dictionary<string, string> tokens = Load();
                tokens[Key(username)] = Kernel.EncryptionService.EncryptBasic(refreshToken, PassPhrase);
                Save(tokens);
            }
        }

        public static string GetRefreshToken(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }

            lock (Sync)
            {
                // A user with no kept token, or a file that cannot be read, gives null.
                if (!Load().TryGetValue(Key(username), out string encrypted))
                {
                    return null;
                }

                try
                {
                    return Kernel.EncryptionService.DecryptBasic(encrypted, PassPhrase);
                }
                catch (Exception ex)
                {
                    // A token that cannot be decrypted gives null, as if none were kept. Its line
                    // stays in the file.
                    LogManager.LogDebug("Lucid: the kept refresh token cannot be read: " + ex.Message);
                    return null;
                }
            }
        }

        public static void RemoveRefreshToken(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            lock (Sync)
            {
                Dictionary<string, string> tokens = Load();
                // The file is rewritten only when a token was actually removed.
                if (tokens.Remove(Key(username)))
                {
                    Save(tokens);
                }
            }
        }

        private static string Key(string username)
        {
            // Trimmed and lower-cased, so "Admin " and "admin" share one token. Base64 then gives
            // text with no tab or line break, for example "admin" becomes "YWRtaW4=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(username.Trim().ToLowerInvariant()));
        }

        private static string FilePath => Path.Combine(Kernel.FileService.LocalApplicationDirectory, FileName);

        // One "key<TAB>encrypted token" line per user.
        private static Dictionary<string, string> Load()
        {
            var tokens = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                string path = FilePath;
                if (!File.Exists(path))
                {
                    return tokens;
                }

                foreach (string line in File.ReadAllLines(path))
                {
                    // The key ends at the first tab and the rest of the line is the token. Lines
                    // with no tab or an empty key are skipped, and a later line for the same key
                    // replaces an earlier one.
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        tokens[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.LogDebug("Lucid: the refresh token file cannot be read: " + ex.Message);
            }

            return tokens;
        }

        private static void Save(Dictionary<string, string> tokens)
        {
            try
            {
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var lines = new List<string>();
                foreach (KeyValuePair<string, string> token in tokens)
                {
                    lines.Add(token.Key + "\t" + token.Value);
                }

                // Rewrites the whole file from the dictionary, so removed users disappear from it.
                File.WriteAllLines(path, lines);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.LogDebug("Lucid: the refresh token file cannot be written: " + ex.Message);
            }
        }
    }
}
