/*
 * Shows the application log file read-only in a tab. The constructor builds a refresh bar above a
 * scrolled text view and loads the file once; the button loads it again.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    // The application log in a tab of the main window, with a button to read it again.
    public class EmbeddedLogFileView : Box
    {
        private readonly TextView textView = new TextView { Editable = false, Monospace = true, WrapMode = WrapMode.WordChar };

        public EmbeddedLogFileView() : base(Orientation.Vertical, 6)
        {
            var refresh = new Button("Refresh") { Name = "butRefresh" };
            refresh.Clicked += (sender, args) => this.LoadLog();

            var bar = new Box(Orientation.Horizontal, 6) { BorderWidth = 6 };
            bar.PackEnd(refresh, false, false, 0);
            this.PackStart(bar, false, false, 0);

            var scroll = new ScrolledWindow();
            scroll.Add(this.textView);
            this.PackStart(scroll, true, true, 0);
            this.LoadLog();
        }

        private void LoadLog()
        {
            string fileName = FileManager.LogFileName;
            try
            {
                // A missing file shows an empty view; an IOException shows its message in place of
                // the log.
                this.textView.Buffer.Text = File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty;
            }
            catch (IOException ex)
            {
                this.textView.Buffer.Text = ex.Message;
            }

            // The view scrolls to the end after each load, so the newest lines are in view.
            TextIter end = this.textView.Buffer.EndIter;
            this.textView.ScrollToIter(end, 0, false, 0, 0);
        }
    }
}
