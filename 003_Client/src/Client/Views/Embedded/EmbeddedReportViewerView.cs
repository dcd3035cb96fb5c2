/*
 * Shows a report's HTML in a tab through a web view, loaded once in the constructor.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Client.Views.Embedded
{
    // A report (an HTML page the report descriptor made) shown in a tab through WebKitGTK (stubs/WebKit).
    public class EmbeddedReportViewerView : BaseEmbeddedView
    {
        private readonly WebKit.WebView webView = new WebKit.WebView();

        public EmbeddedReportViewerView(EmbeddedConnectionResult result, ReportDescriptor reportDescriptor, string html) : base(result)
        {
            this.ReportDescriptor = reportDescriptor;
            this.Add(this.webView);
            // A null base URI loads the HTML without a base for relative links.
            this.webView.LoadHtml(html, null);
            this.ShowAll();
        }

        /// <summary>
        /// There is no remote session, so the tab always counts as connected.
        /// </summary>
        public override bool Connected => true;

        public ReportDescriptor ReportDescriptor { get; }

        public override void FocusContent()
        {
            this.webView.GrabFocus();
        }
    }
}
