/*
 * Helpers for connection handbooks, which are markdown pages stored per connection through the
 * data source's Handbook object. The code creates new pages stamped with the current users and
 * formats markdown links with image: and page: targets. It then turns image references in page
 * text into base64 data URIs read from a per-connection temp folder. SaveHandbookPagesToConnection
 * syncs an edited page list with the stored one by deleting, creating or updating pages. The
 * extension methods renumber and sort pages and templates by SortPriority.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class HandbookManager
    {
        public const string COMMAND_OPEN_SESSION = "open-session";

        /// <summary>
        /// False when no data source is loaded; otherwise the data source's Handbook object
        /// decides.
        /// </summary>
        public static bool IsSupported
        {
            get
            {
                if (Kernel.DataSourceService.DataSource == null)
                {
                    return false;
                }

                var dataSource = Kernel.DataSourceService.DataSource;

                return (dataSource.Handbook.IsSupported);
            }
        }

        public static ConnectionHandbookPage GetConnectionDefaultPage(Connection connection, HandbookTemplateType templateType)
        {
            var handbookPage = new ConnectionHandbookPage();
            handbookPage.ConnectionID = connection.ID.ToString();
            handbookPage.Name = string.Empty;

            // Only the Default template type loads the embedded markdown resource; every other
            // type starts with empty data.
            if (templateType == HandbookTemplateType.Default)
            {
                handbookPage.Data = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Markdown.default_handbook_markdown.md");
            }
            else
            {
                handbookPage.Data = string.Empty;
            }

            // Creation and modification fields both get the current UTC time, the logged user name
            // and the Windows user name.
            handbookPage.CreationDate = DateTime.UtcNow;
            handbookPage.CreationUsername = SecurityManager.CurrentLoggedUserName;
            handbookPage.CreationLoggedUsername = SecurityManager.CurrentWindowsUserName;
            handbookPage.ModifiedDate = DateTime.UtcNow;
            handbookPage.ModifiedUsername = SecurityManager.CurrentLoggedUserName;
            handbookPage.ModifiedLoggedUsername = SecurityManager.CurrentWindowsUserName;

            return handbookPage;
        }

        public static string GetHandbookImageLink(AttachmentItem image)
        {
            if (image == null)
            {
                return string.Empty;
            }

            // Yields markdown such as ![photo.png](image:<id>); the image: prefix plus a
            // 36-character GUID is the 42-character token that ProcessImage looks for.
            return $"![{image.Filename}](image:{image.ID})";
        }

        public static string GetHandbookPageLink(ConnectionHandbookPage handbookPage)
        {
            if (handbookPage == null)
            {
                return string.Empty;
            }

            // Uses the page's ToString as the link text and page: plus its ID as the target.
            return $"[{handbookPage.ToString()}](page:{handbookPage.ID})";
        }

        /// <summary>
        /// Each image: reference is replaced by a data URI when a matching attachment is found in
        /// images and its file can be read from Handbook/&lt;connection ID&gt; under the temp
        /// directory. References with no match or an unreadable file stay as they are, and read
        /// errors are logged.
        /// </summary>
        public static string ProcessImage(string text, AttachmentItem[] images, Connection connection)
        {
            if (text == null)
            {
                return string.Empty;
            }

            string imagesFolder = System.IO.Path.Combine(Kernel.FileService.TempDirectory, "Handbook", connection.ID.ToString());


            // Length of the "image:" prefix (6) plus a GUID in its 36-character hyphenated form
            // (36) gives 42.
            int guidLength = 42;

            int imagePosition = 0;
            do
            {
                // The search resumes one character past the previous match, and the loop ends when
                // no further "image:" is found.
                imagePosition = text.IndexOf("image:", imagePosition);

                Guid imageGuid = Guid.Empty;
                if (imagePosition != -1)
                {
                    AttachmentItem image = null;
                    string imageText = null;


                    // The GUID form is used when the 36 characters after the prefix parse and at
                    // least one character follows the 42-character token; otherwise the code falls
                    // back to a filename that ends at the next double quote.
                    if (imagePosition + guidLength < text.Length && Guid.TryParse(text.Substring(imagePosition + 6, 36), out imageGuid))//Backward compex with image id
                    {
                        imageText = text.Substring(imagePosition, guidLength);

                        image = images.FirstOrDefault(x => x.ID == imageGuid);
                    }
                    else
                    {
                        // With text image:photo.png" the name is photo.png, compared
                        // case-sensitively with each attachment's Filename; with no quote after
                        // the prefix, nothing is matched.
                        int end_quote = text.IndexOf("\"", imagePosition);

                        if (end_quote != -1 && end_quote >= imagePosition)
                        {
                            imageText = text.Substring(imagePosition, end_quote - imagePosition);
                            image = images.FirstOrDefault(x => x.Filename == imageText.Substring(6));
                        }
                    }

                    if(image != null)
                    {
                        string fileName = Path.Combine(imagesFolder, image.Filename);
                        // The MIME type comes from the file extension, e.g. image/png for a .png
                        // file.
                        string mimeType = MimeMapping.GetMimeMapping(fileName);

                        try
                        {
                            string encoded = Convert.ToBase64String(File.ReadAllBytes(fileName));

                            if (image != null)
                            {
                                // Replace swaps every occurrence of the same token, so an image
                                // referenced twice is read once and both references get the same
                                // data URI.
                                text = text.Replace(imageText, "data:"+ mimeType +";base64," + encoded);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex, false, true);
                        }
                    }

                    imagePosition++;
                }
            }
            while (imagePosition != -1);

            return text;
        }


        /// <summary>
        /// Numbers the items 0, 1, 2 and so on in enumeration order and changes them in place; the
        /// sequence is enumerated for Count and again for each ElementAt, so it must yield the same
        /// items each time, as an array or list does.
        /// </summary>
        public static void RebuildSortPriority(this IEnumerable<ConnectionHandbookPage> pages)
        {
            if(pages == null)
            {
                return;
            }

            int size = pages.Count();

            for (int i = 0; i < size; i++)
            {
                var page = pages.ElementAt(i);
                page.SortPriority = i;                
            }
        }

        /// <summary>
        /// Same renumbering as for pages, applied to templates.
        /// </summary>
        public static void RebuildSortPriority(this IEnumerable<HandbookTemplate> templates)
        {
            if (templates == null)
            {
                return;
            }

            int size = templates.Count();

            for (int i = 0; i < size; i++)
            {
                var page = templates.ElementAt(i);
                page.SortPriority = i;
            }
        }

        public static void SaveHandbookPagesToConnection(ConnectionHandbookPage[] handbookPages, Connection connection)
        {
            if (handbookPages == null || connection == null)
            {
                return;
            }

            if(Kernel.DataSourceService.DataSource.Handbook == null)
            {
                return;
            }

            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);

            // The stored pages are the baseline; a missing list counts as none, so every given
            // page is then created.
            var originalPages = Kernel.DataSourceService.DataSource.Handbook.GetHandbookPages(connection);
            if (originalPages == null)
            {
                originalPages = new ConnectionHandbookPage[0];
            }

            // Stored pages whose ID is absent from the new list are deleted first, before any
            // create or update.
            var pagesToDelete = new List<ConnectionHandbookPage>();
            foreach (var originalPage in originalPages)
            { 
                if(handbookPages.All(x => x.ID != originalPage.ID))
                {
                    pagesToDelete.Add(originalPage);
                }
            }

            foreach(var pageToDelete in pagesToDelete)
            {
                Kernel.DataSourceService.DataSource.Handbook.DeleteHandbookPage(pageToDelete);
            }

            foreach (var handbookPage in handbookPages)
            {
                // New IDs are created; known IDs are updated only when Data, Name, SortPriority or
                // Default differ, so a change to other fields alone does not cause a write.
                ConnectionHandbookPage originalHandbookPage = originalPages.FirstOrDefault(x => x.ID == handbookPage.ID);
                if (originalHandbookPage == null )
                {
                    Kernel.DataSourceService.DataSource.Handbook.CreateHandbookPage(handbookPage);
                }
                else if (originalHandbookPage.Data != handbookPage.Data || originalHandbookPage.Name != handbookPage.Name || originalHandbookPage.SortPriority != handbookPage.SortPriority || originalHandbookPage.Default != handbookPage.Default)
                {
                    Kernel.DataSourceService.DataSource.Handbook.UpdateHandbookPage(handbookPage);
                }
            }            
        }

        /// <summary>
        /// Returns a sorted copy and leaves the input in its order; List.Sort is unstable, so pages
        /// with equal SortPriority may come out in any order, and a null input gives an empty
        /// array.
        /// </summary>
        public static IEnumerable<ConnectionHandbookPage> SortPages(this IEnumerable<ConnectionHandbookPage> pages)
        {
            if (pages == null)
            {
                return new ConnectionHandbookPage[0];
            }

            var list = new List<ConnectionHandbookPage>();
            list.AddRange(pages);

            list.Sort((x, y) => x.SortPriority.CompareTo(y.SortPriority));

            return list;
        }

        /// <summary>
        /// Same sorted copy for templates, with the same unstable order for equal priorities.
        /// </summary>
        public static IEnumerable<HandbookTemplate> SortTemplates(this IEnumerable<HandbookTemplate> templates)
        {
            if (templates == null)
            {
                return new HandbookTemplate[0];
            }

            var list = new List<HandbookTemplate>();
            list.AddRange(templates);

            list.Sort((x, y) => x.SortPriority.CompareTo(y.SortPriority));

            return list;
        }
    }
}
