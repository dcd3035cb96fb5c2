/*
 * FlowBox tile for one report type: it shows the descriptor's name and large image and exposes the
 * descriptor and its category.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Controls
{
    public class ReportTypeItem : FlowBoxChild
    {
        public ReportTypeItem(ReportDescriptor reportDescriptor) : this(BuilderHelper.CreateBuilder("Views.Controls.ReportTypeItem"))
        {
            // A null descriptor leaves the label and image as the UI definition sets them, and
            // ReportCategory stays null.
            if(reportDescriptor != null)
            {
                this.lblName.Text = reportDescriptor.Name;
                this.imgReportType.Pixbuf = reportDescriptor.ImageLarge;
                this.ReportCategory = reportDescriptor.Category;
                this.ReportDescriptor = reportDescriptor;
            }
        }

        private ReportTypeItem(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
        }

        public ReportCategory? ReportCategory { get; set; }

        public ReportDescriptor ReportDescriptor { get; set; }

        /// <summary>
        /// Filled by Autoconnect in the private constructor, which finishes before the public
        /// constructor's body uses these fields.
        /// </summary>
        [Builder.Object]
        private readonly Gtk.Image imgReportType;

        [Builder.Object]
        private readonly Gtk.Label lblName;
    }
}
