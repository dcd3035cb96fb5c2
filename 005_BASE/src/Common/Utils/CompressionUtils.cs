/*
 * Compresses byte arrays with GZip, Deflate or Brotli and wraps them for text. A string becomes
 * UTF-8 bytes, goes through Compress and then to base 64, and DecompressBase64AsString reverses
 * each step. Decompression must be given the same mode that compressed the data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Daldevel.Utils
{
    public enum CompressionUtilsMode
    {
        GZip,
        Deflate,
        Brotli
    }

    // UTF-8 text compressed and encoded as base 64, and back. Brotli comes from the BrotliSharpLib package.
    public static class CompressionUtils
    {
        public static string CompressStringBase64(string value, CompressionUtilsMode mode)
        {
            // Null text gives null in both directions, so a missing value stays missing.
            if (value == null)
            {
                return null;
            }

            return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(value), mode));
        }

        public static string DecompressBase64AsString(string value, CompressionUtilsMode mode)
        {
            if (value == null)
            {
                return null;
            }

            return Encoding.UTF8.GetString(Decompress(Convert.FromBase64String(value), mode));
        }

        public static byte[] Compress(byte[] data, CompressionUtilsMode mode)
        {
            if (mode == CompressionUtilsMode.Brotli)
            {
                return BrotliSharpLib.Brotli.CompressBuffer(data, 0, data.Length);
            }

            using (var output = new MemoryStream())
            {
                // leaveOpen is true so that disposing the compressor, which writes its final
                // block, leaves output usable for ToArray. Reading output before this inner using
                // ends would give truncated data.
                using (Stream compressor = mode == CompressionUtilsMode.GZip
                    ? (Stream)new GZipStream(output, CompressionLevel.Optimal, true)
                    : new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    compressor.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data, CompressionUtilsMode mode)
        {
            if (mode == CompressionUtilsMode.Brotli)
            {
                return BrotliSharpLib.Brotli.DecompressBuffer(data, 0, data.Length);
            }

            using (var input = new MemoryStream(data))
            using (Stream decompressor = mode == CompressionUtilsMode.GZip
                ? (Stream)new GZipStream(input, CompressionMode.Decompress)
                : new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // CopyTo reads until the compressed stream ends, so the decompressed size need not
                // be known in advance.
                decompressor.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
