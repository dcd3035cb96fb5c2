/*
 * One entry in a list panel. The generator encodes Title, Value and Details, but writes Image,
 * ApproveImage and DenyImage as raw markup. Url wraps the entry in a link, and ApproveUrl and
 * DenyUrl back the buttons. Every argument except title is optional.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardListValue
	{
		public HtmlDashboardListValue(string title, string value = null, string details = null, string url = null, string image = null,
            Color color = null, string approveImage = null, string denyImage = null, string approveUrl = null, string denyUrl = null)
		{
			Title = title;
			Value = value;
			Details = details;
			// With no color given, a fixed RGB default is used.
			Color = color ?? Color.FromArgb(31, 133, 235);
			Image = image;
			Url = url;
            ApproveImage = approveImage;
            DenyImage = denyImage;
            ApproveUrl = approveUrl;
            DenyUrl = denyUrl;
		}

        public string ApproveImage { get; set; }

        public string ApproveUrl { get; set; }

        public Color Color { get; set; }

        public string DenyImage { get; set; }

        public string DenyUrl { get; set; }

        public string Details { get; set; }

		public string Image { get; set; }

		public string Title { get; set; }

		public string Url { get; set; }

		public string Value { get; set; }
	}
}
