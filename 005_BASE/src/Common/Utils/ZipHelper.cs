/*
 * Reads one named entry out of a zip archive by parsing the format by hand. It finds the
 * end-of-central-directory record near the end of the file, then walks the central directory until
 * a name matches. From there it jumps to that entry's local header to read the data and, for
 * deflated entries, inflate it. GetFileInZipFile decodes the bytes that GetBytesInZipFile returns
 * as text. Both give null for a missing file or entry, or for a record whose signature does not
 * match.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reads files out of a zip archive (stored or deflated entries) with the streams of System.dll, from the
    /// archive's central directory.
    /// </summary>
    public static class ZipHelper
    {
        private const uint EndOfCentralDirectorySignature = 0x06054b50;
        private const uint CentralDirectoryEntrySignature = 0x02014b50;
        private const uint LocalFileHeaderSignature = 0x04034b50;

        /// <summary>The text (UTF-8) of the entry of the archive; null when the archive or the entry is missing.</summary>
        public static string GetFileInZipFile(string zipFileName, string entryName)
        {
            byte[] data = GetBytesInZipFile(zipFileName, entryName);
            if (data == null)
            {
                return null;
            }

            // The reader detects a byte order mark, so a UTF-8 or UTF-16 mark at the start picks
            // the encoding and is left out of the text; with no mark, UTF-8 is used.
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The content of the entry (path inside the archive, '/' or '\' separated, case ignored); null when missing.</summary>
        public static byte[] GetBytesInZipFile(string zipFileName, string entryName)
        {
            if (string.IsNullOrEmpty(zipFileName) || string.IsNullOrEmpty(entryName) || !File.Exists(zipFileName))
            {
                return null;
            }

            // Central directory names use '/', so "\docs\a.txt" becomes "docs/a.txt" before the
            // comparison.
            string wanted = entryName.Replace('\\', '/').TrimStart('/');
            using (var stream = File.OpenRead(zipFileName))
            using (var reader = new BinaryReader(stream))
            {
                long end = FindEndOfCentralDirectory(stream, reader);
                if (end < 0)
                {
                    return null;
                }

                // The total entry count sits 10 bytes after the signature, past the signature and
                // three two-byte fields. The directory size after it is skipped, and the offset
                // read next is where the central directory starts.
                stream.Position = end + 10;
                int entryCount = reader.ReadUInt16();
                reader.ReadUInt32(); // size of the central directory
                stream.Position = reader.ReadUInt32();

                for (int i = 0; i < entryCount; i++)
                {
                    if (reader.ReadUInt32() != CentralDirectoryEntrySignature)
                    {
                        return null;
                    }

                    // The fields are read or skipped in file order, so each skip depends on the
                    // one before. Skipping the extra field and comment at the end leaves the
                    // stream on the next entry's signature.
                    stream.Position += 6; // versions, flags
                    int method = reader.ReadUInt16();
                    stream.Position += 8; // time, date, crc
                    long compressedSize = reader.ReadUInt32();
                    reader.ReadUInt32(); // uncompressed size
                    int nameLength = reader.ReadUInt16();
                    int extraLength = reader.ReadUInt16();
                    int commentLength = reader.ReadUInt16();
                    stream.Position += 8; // disk, attributes
                    long localHeader = reader.ReadUInt32();
                    string name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                    stream.Position += extraLength + commentLength;

                    // Names are compared ignoring case, and the first entry that matches is read;
                    // later duplicates are never reached.
                    if (string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        return ReadEntry(stream, reader, localHeader, method, compressedSize);
                    }
                }
            }

            return null;
        }

        private static long FindEndOfCentralDirectory(Stream stream, BinaryReader reader)
        {
            // The record is 22 bytes, followed by a comment of up to 65535 bytes.
            long last = stream.Length - 22;
            // The scan runs backwards, from the last place a whole record fits down to 65535 bytes
            // before it, so the record nearest the end is found first. A file shorter than 22
            // bytes makes last negative, and the loop never runs.
            long first = Math.Max(0, last - 65535);
            for (long position = last; position >= first; position--)
            {
                stream.Position = position;
                if (reader.ReadUInt32() == EndOfCentralDirectorySignature)
                {
                    return position;
                }
            }

            return -1;
        }

        private static byte[] ReadEntry(Stream stream, BinaryReader reader, long localHeader, int method, long compressedSize)
        {
            stream.Position = localHeader;
            if (reader.ReadUInt32() != LocalFileHeaderSignature)
            {
                return null;
            }

            // The data start comes from the local header's own name and extra lengths, 26 bytes
            // in, because they need not equal the central directory's. For example, a 5-byte name
            // with no extra field puts the data at localHeader + 35.
            stream.Position = localHeader + 26;
            int nameLength = reader.ReadUInt16();
            int extraLength = reader.ReadUInt16();
            stream.Position = localHeader + 30 + nameLength + extraLength;
            byte[] compressed = reader.ReadBytes((int)compressedSize);

            switch (method)
            {
                case 0:
                    return compressed;
                // Method 8 is raw deflate, which DeflateStream reads directly; method 0 bytes are
                // stored as they are.
                case 8:
                    using (var inflater = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
                    using (var output = new MemoryStream())
                    {
                        inflater.CopyTo(output);
                        return output.ToArray();
                    }

                default:
                    throw new NotSupportedException("Zip compression method " + method + " is not supported.");
            }
        }
    }
}
