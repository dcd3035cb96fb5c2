using System;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A report the program can produce (password analyzer, entry usage, ...).</summary>
    public abstract class ReportDescriptor
    {
        /// <summary>Raised when a report is run; the report viewer listens and shows it.</summary>
        public static event Action<ReportDescriptor, bool> Executed;

        public ReportCategory Category { get; protected set; }

        public Image ImageLarge => string.IsNullOrEmpty(this.SvgName) ? null : Image.FromIImage(ImageResources.GetSvgLargeImage(this.SvgName, ImagePaletteType.Default));

        public Image ImageSmall => string.IsNullOrEmpty(this.SvgName) ? null : Image.FromIImage(ImageResources.GetSvgSmallImage(this.SvgName, ImagePaletteType.Default));

        /// <summary>Whether the user can give the report a style sheet of their own (see the report options).</summary>
        public bool IsCustomizable { get; protected set; }

        public string Name { get; protected set; }

        public Guid ReportID { get; protected set; }

        public ReportType ReportType { get; protected set; }

        public string SvgName { get; protected set; }

        /// <summary>
        /// The style sheet of a report: the program's style sheet <paramref name="manifestName"/>, followed, when
        /// <paramref name="includeCustomCss"/>, by the user's own style sheet for the report.
        /// </summary>
        public static string GetCssText(string manifestName, Guid reportID, bool includeCustomCss)
        {
            string css = ManifestManager.GetManifestResource(manifestName) == null ? string.Empty : ManifestManager.GetText(manifestName);
            if (includeCustomCss)
            {
                css += Environment.NewLine + ReportManager.GetOptionReportCSS(reportID);
            }

            return css;
        }

        /// <summary>Runs the report: records it in the data source's log and has the report viewer show it.</summary>
        public virtual void Execute(bool customize)
        {
            LogManager.LogReportOpened(this);
            Executed?.Invoke(this, customize);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public enum ReportCategory
    {
        GeneralAudit = 0,
        EntryUsage = 1
    }

    public enum ReportType
    {
        PasswordAnalyser = 0,
        CredentialEntryUsage = 1,
        VPNEntryUsage = 2,
        Connection = 3
    }
}
