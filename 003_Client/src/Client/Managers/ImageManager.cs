using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Gdk;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // The images of entries as the client shows them: each entry's own image (the one stored with it) or its type's,
    // kept in a list that tree rows refer to by index (0 is the default image).
    public static class ImageManager
    {
        private static readonly List<Image> images = new List<Image> { ImageResources.GroupFolderSmall };
        private static readonly Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly object sync = new object();

        public static Image ApplicationLarge => ImageResources.ApplicationLarge;

        // The small image of the entry (its own, or its type's).
        public static Core.Graphics.IImage GetSmallImage(Connection connection)
        {
            if (connection == null)
                return images[0];

            if (connection.SmallImage == null)
                LoadConnectionImage(connection);

            return connection.SmallImage ?? images[0];
        }

        public static Image GetSmallImage(int index)
        {
            lock (sync)
                return index >= 0 && index < images.Count ? images[index] : images[0];
        }

        // The index of the entry's small image in the image list (added to it the first time).
        public static int GetImageIndex(Connection connection, bool large)
        {
            if (connection == null)
                return 0;

            if (connection.SmallImage == null || (large && connection.LargeImage == null))
                LoadConnectionImage(connection);

            Image image = (large ? connection.LargeImage : connection.SmallImage) ?? images[0];
            string key = connection.Image != null && connection.Image.Length > 0 ? "custom:" + Convert.ToBase64String(connection.Image).GetHashCode() + ":" + large : (ConnectionTypeManager.GetTypeID(connection.ConnectionType, connection.ConnectionSubType) ?? string.Empty) + ":" + large;
            lock (sync)
            {
                if (!indexes.TryGetValue(key, out int index))
                {
                    index = images.Count;
                    images.Add(image);
                    indexes[key] = index;
                }

                return index;
            }
        }

        public static void LoadConnectionImages(Connection[] connections)
        {
            foreach (Connection connection in connections ?? new Connection[0])
                LoadConnectionImage(connection);
        }

        // The images of entries made on the fly (personal vault, search results): loaded the same way.
        public static void LoadConnectionImagesAddHoc(Connection[] connections)
        {
            LoadConnectionImages(connections);
        }

        // The icon a web site offers (its /favicon.ico), or null when it has none or does not answer in time.
        public static Image GetFavicon(string url, IWebProxy proxy, int timeout)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            if (!url.Contains("://"))
                url = "https://" + url;

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return null;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(uri, "/favicon.ico"));
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                if (proxy != null)
                    request.Proxy = proxy;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    stream?.CopyTo(memory);
                    return memory.Length == 0 ? null : Image.FromBytes(memory.ToArray());
                }
            }
            catch (Exception ex) when (ex is WebException || ex is GLib.GException || ex is ArgumentException || ex is IOException)
            {
                LogManager.LogDebug("Favicon of " + uri.Host + ": " + ex.Message);
                return null;
            }
        }

        private static void LoadConnectionImage(Connection connection)
        {
            if (connection == null)
                return;

            if (connection.Image != null && connection.Image.Length > 0)
            {
                try
                {
                    Image custom = Image.FromBytes(connection.Image);
                    connection.LargeImage = custom;
                    connection.SmallImage = custom.Pixbuf.ScaleSimple(16, 16, InterpType.Bilinear);
                    return;
                }
                catch (GLib.GException)
                {
                    // Not an image GDK can read: the type's image is shown instead.
                }
            }

            IConnectionTypeDescriptor descriptor = ConnectionTypeManager.GetDescriptor(connection);
            connection.SmallImage = descriptor?.DefaultSmallImage ?? images[0];
            connection.LargeImage = descriptor?.DefaultLargeImage ?? ImageResources.ApplicationLarge;
        }

        // Renders SVG text with GDK's image loaders (the SVG one comes with librsvg).
        public class SvgConverterService : ISvgConverterService
        {
            public Image Convert(string svgContent, string imageName, int size)
            {
                if (string.IsNullOrEmpty(svgContent))
                    return null;

                try
                {
                    using (var loader = new PixbufLoader("svg"))
                    {
                        loader.SizePrepared += (sender, args) => loader.SetSize(size, size);
                        loader.Write(Encoding.UTF8.GetBytes(svgContent));
                        loader.Close();
                        return loader.Pixbuf;
                    }
                }
                catch (GLib.GException ex)
                {
                    LogManager.LogDebug("SVG image " + imageName + ": " + ex.Message);
                    return null;
                }
            }
        }
    }
}
