/*
 * Shows a modal dialog that renders the password pattern help page from an embedded HTML resource
 * in a web view. The constructor creates the view, loads the page and packs it into the builder's
 * box. Closing responds with Close and destroys the dialog.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Controls;
using Client.Helpers;
using Gtk;

using Window = Gtk.Window;

namespace Client.Windows.PasswordGenerator
{
    public class PatternHelpWindow : BaseModalDialog
    {
        [Builder.ObjectAttribute] private readonly Box box;

        private readonly WebView webHelp;

        public PatternHelpWindow()
            : this(BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PatternHelpWindow"))
        {
        }

        private PatternHelpWindow(Builder builder)
            : base(builder.GetObject(nameof(PatternHelpWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The native web view is created first; its handle and its inner view handle are then
            // wrapped in the widget.
            IntPtr v = WebView.NewWebView();
            this.webHelp = new WebView(v, WebView.webview_get_view(v));            
            
            string s = ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Html.HelpPasswordPattern.htm");
            this.webHelp.LoadHtml(s);
            box.PackStart(this.webHelp, true, true, 0);

            ShowAll();
        }

        private void OnClose(object sender, EventArgs args)
        {
            Respond(ResponseType.Close);
            Destroy();
        }
    }
}
