/*
 * Draws a round picture holding a user's initials with Cairo and returns it as a Gdk Pixbuf,
 * caching each result by identity, initials and size. GetUserImage picks an identity string for
 * the colour and initials from the name or e-mail, then checks a shared cache under a lock. On a
 * miss, it draws outside the lock and stores the result. The colour comes from the first byte of
 * an MD5 hash of the trimmed, lower-cased identity. Draw paints on a premultiplied ARGB32 surface,
 * and ToPixbuf converts those bytes into the straight RGBA layout a Pixbuf uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Cairo;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Pictures of users in user and role lists: a disc holding the user's initials, its colour taken from the user's
    /// (Gravatar) e-mail or name so that a user keeps the same colour everywhere. No picture is fetched from the network.
    /// </summary>
    public static class AvatarManager
    {
        /// <summary>
        /// Pixel width and height of the square pictures returned by the two shorthand methods.
        /// </summary>
        private const int SmallSize = 16;
        private const int LargeSize = 32;

        /// <summary>
        /// Shared by all callers and guarded by locking on itself; nothing here removes entries, so
        /// it holds one picture per distinct key.
        /// </summary>
        private static readonly Dictionary<string, Pixbuf> Cache = new Dictionary<string, Pixbuf>();

        // Muted colours that keep white initials readable.
        private static readonly (double R, double G, double B)[] Palette =
        {
            (0.16, 0.50, 0.73), (0.15, 0.68, 0.38), (0.56, 0.27, 0.68), (0.90, 0.49, 0.13), (0.75, 0.22, 0.17),
            (0.09, 0.63, 0.52), (0.17, 0.24, 0.31), (0.83, 0.33, 0.00), (0.20, 0.40, 0.60), (0.50, 0.55, 0.55),
        };

        public static Pixbuf GetUserSmallImage(string name, string email, string gravatarEmail)
        {
            return GetUserImage(name, email, gravatarEmail, SmallSize);
        }

        public static Pixbuf GetUserLargeImage(string name, string email, string gravatarEmail)
        {
            return GetUserImage(name, email, gravatarEmail, LargeSize);
        }

        public static Pixbuf GetUserImage(string name, string email, string gravatarEmail, int size)
        {
            // The identity takes the first of gravatar e-mail, e-mail and name that is not blank.
            // Initials prefer the e-mail over the gravatar e-mail when the name is blank.
            string identity = FirstNonEmpty(gravatarEmail, email, name) ?? string.Empty;
            string initials = GetInitials(name, FirstNonEmpty(email, gravatarEmail));
            string key = identity.Trim().ToLowerInvariant() + "|" + initials + "|" + size;

            lock (Cache)
            {
                if (Cache.TryGetValue(key, out Pixbuf cached))
                {
                    return cached;
                }
            }

            // Drawn outside the lock, so two threads missing the same key can both draw; the later
            // store replaces the earlier one.
            Pixbuf image = Draw(initials, Palette[ColorIndex(identity)], size);
            lock (Cache)
            {
                Cache[key] = image;
            }

            return image;
        }

        private static string FirstNonEmpty(params string[] values)
        {
            // Yields null when every value is null, empty or whitespace.
            return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
        }

        // "John Smith" -> "JS", "jsmith" -> "J", "john.smith@x.com" -> "JS".
        private static string GetInitials(string name, string email)
        {
            string source = name;
            if (string.IsNullOrWhiteSpace(source) && !string.IsNullOrWhiteSpace(email))
            {
                int at = email.IndexOf('@');
                // Requiring at > 0 means an e-mail that starts with '@' is used whole.
                source = at > 0 ? email.Substring(0, at) : email;
            }

            if (string.IsNullOrWhiteSpace(source))
            {
                return "?";
            }

            // Words whose first character is not a letter or digit are dropped; "john.smith" gives
            // "john" and "smith".
            string[] words = source.Split(new[] { ' ', '.', '_', '-', '\\', '@' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => char.IsLetterOrDigit(w[0]))
                .ToArray();
            if (words.Length == 0)
            {
                // Reached when no word qualifies, e.g. "--", which yields "-".
                return source.Trim().Substring(0, 1).ToUpperInvariant();
            }

            // Only the first and last words count: "Mary Ann Lee" gives "ML".
            string initials = words[0].Substring(0, 1);
            if (words.Length > 1)
            {
                initials += words[words.Length - 1].Substring(0, 1);
            }

            return initials.ToUpperInvariant();
        }

        private static int ColorIndex(string identity)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(identity.Trim().ToLowerInvariant()));
                // A first byte of 37 gives index 7; because 256 is not a multiple of 10, indices
                // 0–5 come up slightly more often.
                return hash[0] % Palette.Length;
            }
        }

        private static Pixbuf Draw(string initials, (double R, double G, double B) color, int size)
        {
            using (var surface = new ImageSurface(Format.Argb32, size, size))
            {
                using (var context = new Context(surface))
                {
                    context.Antialias = Antialias.Gray;
                    // The radius is half the size, so the disc touches all four edges and the
                    // corners stay transparent.
                    context.Arc(size / 2.0, size / 2.0, size / 2.0, 0, 2 * Math.PI);
                    context.SetSourceRGB(color.R, color.G, color.B);
                    context.Fill();

                    context.SelectFontFace("Sans", FontSlant.Normal, FontWeight.Bold);
                    // At 32 pixels, two letters get 13.44 and one letter gets 17.6.
                    context.SetFontSize(size * (initials.Length > 1 ? 0.42 : 0.55));
                    TextExtents extents = context.TextExtents(initials);
                    // Subtracting the bearings centres the drawn glyphs themselves rather than the
                    // text origin.
                    context.MoveTo((size - extents.Width) / 2 - extents.XBearing, (size - extents.Height) / 2 - extents.YBearing);
                    context.SetSourceRGB(1, 1, 1);
                    context.ShowText(initials);
                }

                // Pending drawing is flushed so that Data reflects it.
                surface.Flush();
                return ToPixbuf(surface.Data, surface.Stride, size);
            }
        }

        // Cairo's ARGB32 is premultiplied and native-endian (B, G, R, A bytes here); a Pixbuf wants straight R, G, B, A.
        private static Pixbuf ToPixbuf(byte[] argb, int stride, int size)
        {
            var pixbuf = new Pixbuf(Colorspace.Rgb, true, 8, size, size);
            int rowstride = pixbuf.Rowstride;
            var rgba = new byte[rowstride * size];
            bool littleEndian = BitConverter.IsLittleEndian;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The source offset uses Cairo's stride and the destination uses the Pixbuf
                    // rowstride; the two can differ.
                    int s = y * stride + x * 4;
                    byte a = littleEndian ? argb[s + 3] : argb[s];
                    byte r = littleEndian ? argb[s + 2] : argb[s + 1];
                    byte g = littleEndian ? argb[s + 1] : argb[s + 2];
                    byte b = littleEndian ? argb[s] : argb[s + 3];

                    int d = y * rowstride + x * 4;
                    if (a != 0)
                    {
                        // Undoes premultiplication: r 64 at alpha 128 gives 127. Pixels with alpha
                        // 0 keep the zeros of the new array.
                        rgba[d] = (byte)Math.Min(255, r * 255 / a);
                        rgba[d + 1] = (byte)Math.Min(255, g * 255 / a);
                        rgba[d + 2] = (byte)Math.Min(255, b * 255 / a);
                    }

                    rgba[d + 3] = a;
                }
            }

            // Every row except the last is copied with its padding, and the last row stops at its
            // final pixel.
            Marshal.Copy(rgba, 0, pixbuf.Pixels, rowstride * (size - 1) + size * 4);
            return pixbuf;
        }
    }
}
