/*
 * Reads a Password Safe 3 file once per reader instance, on the first access to Records, then
 * answers entry, group and title lookups from the cached dictionary keyed by lowercase hex UUID.
 * Load checks the header and gets the master password from a static per-path cache or a prompt. It
 * stretches the password with repeated SHA-256 and compares it with the stored hash, then decrypts
 * two 32-byte keys with Twofish in ECB and the records with Twofish in CBC. ReadRecords splits the
 * plain text into typed fields, groups them into records at each end field and computes an
 * HMAC-SHA256 over the field data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads a Password Safe database (version 3, .psafe3): asks its master password once per file and session,
    /// checks it against the stretched key, decrypts the records (Twofish) and checks their HMAC. Entries are known
    /// by UUID; their group is Password Safe's dotted path.
    /// </summary>
    public class PasswordSafeReader
    {
        /// <summary>
        /// Field type bytes: the lookups read only UUID, group and title, but every field of a
        /// record is stored.
        /// </summary>
        private const byte FieldEnd = 0xFF;
        private const byte FieldGroup = 0x02;
        private const byte FieldTitle = 0x03;
        private const byte FieldUuid = 0x01;

        /// <summary>
        /// Master passwords that passed the hash check, shared by all readers and keyed by the
        /// exact database path, so a file is prompted for once per process.
        /// </summary>
        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Marks the end of the encrypted records; the 32 bytes after it hold the expected HMAC.
        /// </summary>
        private static readonly byte[] EndOfFile = Encoding.ASCII.GetBytes("PWS3-EOFPWS3-EOF");

        private readonly string database;
        /// <summary>
        /// Null until the first Records access; after that, each UUID maps to its fields, keyed by
        /// type byte.
        /// </summary>
        private Dictionary<string, Dictionary<byte, string>> records;

        public PasswordSafeReader(string database)
        {
            this.database = database ?? string.Empty;
        }

        /// <summary>Each entry as its UUID and its group path and title joined with backslashes ("Group\Sub\Title").</summary>
        public KeyValuePair<string, string>[] GetEntries()
        {
            return this.Records.Select(r =>
            {
                // Dots in the group become backslashes: group "Servers.Web" and title "Host1" give
                // "Servers\Web\Host1", and an entry with no group gives only its title.
                string group = Field(r.Value, FieldGroup).Replace('.', '\\');
                string title = Field(r.Value, FieldTitle);
                return new KeyValuePair<string, string>(r.Key, string.IsNullOrEmpty(group) ? title : group + "\\" + title);
            }).ToArray();
        }

        public string GetGroup(string uuid)
        {
            // An unknown or null UUID gives an empty string; the dictionary ignores case, so
            // upper-case UUIDs also match.
            return this.Records.TryGetValue(uuid ?? string.Empty, out var record) ? Field(record, FieldGroup) : string.Empty;
        }

        public string GetTitle(string uuid)
        {
            return this.Records.TryGetValue(uuid ?? string.Empty, out var record) ? Field(record, FieldTitle) : string.Empty;
        }

        /// <summary>
        /// Loads once; an empty result from a failed or cancelled load is cached too, so the same
        /// reader does not prompt again.
        /// </summary>
        private Dictionary<string, Dictionary<byte, string>> Records => this.records ?? (this.records = this.Load());

        private static string Field(Dictionary<byte, string> record, byte type)
        {
            return record.TryGetValue(type, out string value) ? value : string.Empty;
        }

        private static byte[] TwofishDecrypt(byte[] key, byte[] data, byte[] iv)
        {
            var engine = new TwofishEngine();
            engine.Init(false, new KeyParameter(key));
            var output = new byte[data.Length];
            // A null iv means each 16-byte block is decrypted on its own (ECB); otherwise each
            // block is XORed with the previous ciphertext block, starting with the iv (CBC). The
            // iv is cloned so the caller's array is left unchanged.
            var previous = (byte[])iv?.Clone();
            var block = new byte[16];
            // Assumes the data length is a multiple of 16; Load checks this for the record area
            // before calling.
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                engine.ProcessBlock(data, offset, block, 0);
                for (int i = 0; i < 16; i++)
                {
                    output[offset + i] = previous == null ? block[i] : (byte)(block[i] ^ previous[i]);
                }

                if (previous != null)
                {
                    // Saved after use because the XOR of the next block needs this ciphertext
                    // block.
                    Array.Copy(data, offset, previous, 0, 16);
                }
            }

            return output;
        }

        private Dictionary<string, Dictionary<byte, string>> Load()
        {
            var result = new Dictionary<string, Dictionary<byte, string>>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(this.database))
            {
                UIService.ShowErrorMessage(string.Format("The Password Safe database {0} was not found.", this.database));
                return result;
            }

            byte[] file = File.ReadAllBytes(this.database);
            // Needs at least 152 bytes: the tag, 32-byte salt, iteration count, 32-byte hash, 64
            // encrypted key bytes and 16-byte IV read below.
            if (file.Length < 152 || Encoding.ASCII.GetString(file, 0, 4) != "PWS3")
            {
                UIService.ShowErrorMessage(string.Format("{0} is not a Password Safe 3 database.", this.database));
                return result;
            }

            byte[] salt = file.Skip(4).Take(32).ToArray();
            uint iterations = BitConverter.ToUInt32(file, 36);
            byte[] keyHash = file.Skip(40).Take(32).ToArray();

            // Loops until the password matches or the prompt is cancelled; a cached password that
            // fails is removed, so the next pass prompts.
            while (true)
            {
                string password;
                if (!Passwords.TryGetValue(this.database, out password))
                {
                    password = UIService.ShowLoginPassword("Password Safe - " + Path.GetFileName(this.database));
                    if (string.IsNullOrEmpty(password))
                    {
                        return result;
                    }
                }

                // The SHA-256 of the stretched key must equal the 32 bytes at offset 40; the
                // stretched key itself then decrypts the keys.
                byte[] stretched = Stretch(password, salt, iterations);
                using (var sha = SHA256.Create())
                {
                    if (!sha.ComputeHash(stretched).SequenceEqual(keyHash))
                    {
                        Passwords.Remove(this.database);
                        UIService.ShowErrorMessage("The master password of the Password Safe database is not valid.");
                        continue;
                    }
                }

                Passwords[this.database] = password;
                // The 64 bytes at offset 72 decrypt in ECB into the record key (first 32 bytes)
                // and the HMAC key (last 32 bytes).
                byte[] keys = TwofishDecrypt(stretched, file.Skip(72).Take(64).ToArray(), null);
                byte[] recordKey = keys.Take(32).ToArray();
                byte[] hmacKey = keys.Skip(32).Take(32).ToArray();
                byte[] iv = file.Skip(136).Take(16).ToArray();

                // A missing marker, or one not on a 16-byte boundary after offset 152, ends the
                // load with an error and no records.
                int end = IndexOf(file, EndOfFile, 152);
                if (end < 0 || (end - 152) % 16 != 0)
                {
                    UIService.ShowErrorMessage(string.Format("The Password Safe database {0} is damaged.", this.database));
                    return result;
                }

                byte[] plain = TwofishDecrypt(recordKey, file.Skip(152).Take(end - 152).ToArray(), iv);
                this.ReadRecords(plain, hmacKey, file.Skip(end + 16).Take(32).ToArray(), result);
                return result;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            // Steps of 16 keep any match aligned with the cipher blocks.
            for (int i = start; i + pattern.Length <= data.Length; i += 16)
            {
                if (data.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                {
                    return i;
                }
            }

            return -1;
        }

        private void ReadRecords(byte[] plain, byte[] hmacKey, byte[] expectedHmac, Dictionary<string, Dictionary<byte, string>> result)
        {
            using (var hmac = new HMACSHA256(hmacKey))
            {
                var current = new Dictionary<byte, string>();
                bool inHeader = true;
                int offset = 0;
                while (offset + 16 <= plain.Length)
                {
                    // Each field starts with a 4-byte length and a type byte; a negative length,
                    // or one that runs past the end, stops the reading.
                    int length = BitConverter.ToInt32(plain, offset);
                    byte type = plain[offset + 4];
                    if (length < 0 || offset + 5 + length > plain.Length)
                    {
                        break;
                    }

                    byte[] data = plain.Skip(offset + 5).Take(length).ToArray();
                    // The HMAC covers the data of every field read, including header and end
                    // fields, but not their length and type bytes.
                    hmac.TransformBlock(data, 0, data.Length, null, 0);
                    // Fields fill whole 16-byte blocks: a length of 20 takes (5+20+15)/16*16 = 32
                    // bytes, and a length of 0 takes 16.
                    offset += Math.Max(16, (5 + length + 15) / 16 * 16);

                    if (type == FieldEnd)
                    {
                        // Fields before the first end field form the header and are discarded. A
                        // record without a UUID field is dropped, and a repeated UUID replaces the
                        // earlier record.
                        if (!inHeader && current.ContainsKey(FieldUuid))
                        {
                            result[current[FieldUuid]] = current;
                        }

                        inHeader = false;
                        current = new Dictionary<byte, string>();
                        continue;
                    }

                    if (!inHeader)
                    {
                        // UUID bytes become lowercase hex without dashes, and other fields decode
                        // as UTF-8; a repeated type keeps its last value.
                        current[type] = type == FieldUuid ? BitConverter.ToString(data).Replace("-", string.Empty).ToLowerInvariant() : Encoding.UTF8.GetString(data);
                    }
                }

                hmac.TransformFinalBlock(new byte[0], 0, 0);
                // A mismatch is only logged, and the records already read stay in the result.
                if (!hmac.Hash.SequenceEqual(expectedHmac))
                {
                    LogManager.LogInfo(string.Format("Password Safe: the HMAC of {0} does not match its records.", this.database));
                }
            }
        }

        private static byte[] Stretch(string password, byte[] salt, uint iterations)
        {
            using (var sha = SHA256.Create())
            {
                // SHA-256 of the UTF-8 password followed by the salt, rehashed the given number of
                // times; zero iterations leave the first hash.
                byte[] value = sha.ComputeHash(Encoding.UTF8.GetBytes(password).Concat(salt).ToArray());
                for (uint i = 0; i < iterations; i++)
                {
                    value = sha.ComputeHash(value);
                }

                return value;
            }
        }
    }
}
