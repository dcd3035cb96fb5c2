using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    // An HTML document in a tab: its source (editable when the user may edit the entry) and its rendering in a
    // WebKitGTK view (stubs/WebKit); the source is saved back into the entry.
    public class EmbeddedHTMLEditorView : BaseEmbeddedView
    {
        private readonly TextView source = new TextView { Monospace = true, WrapMode = WrapMode.WordChar };
        private readonly WebKit.WebView preview = new WebKit.WebView();
        private readonly Button saveButton = new Button("Save") { Name = "butSave", Sensitive = false };

        public EmbeddedHTMLEditorView(EmbeddedConnectionResult result, string html) : base(result)
        {
            bool editable = SecurityManager.EnableEdit(this.Connection);
            // Set before the Changed handler below is attached, so loading the document leaves
            // Save disabled.
            this.source.Buffer.Text = html ?? string.Empty;
            this.source.Editable = editable;
            this.source.Buffer.Changed += (sender, args) => this.saveButton.Sensitive = true;
            this.saveButton.Clicked += (sender, args) => this.Save();

            var sourceScroll = new ScrolledWindow();
            sourceScroll.Add(this.source);

            var notebook = new Notebook();
            notebook.AppendPage(this.preview, new Label("Preview") { Name = "tpPreview" });
            notebook.AppendPage(sourceScroll, new Label("Source") { Name = "tpSource" });
            notebook.SwitchPage += (sender, args) =>
            {
                // Page 0 is the preview; going back to it renders the current source, so edits
                // show up.
                if (args.PageNum == 0)
                    this.preview.LoadHtml(this.source.Buffer.Text, null);
            };

            var box = new Box(Orientation.Vertical, 6);
            if (editable)
            {
                var bar = new Box(Orientation.Horizontal, 6) { BorderWidth = 6 };
                bar.PackEnd(this.saveButton, false, false, 0);
                box.PackStart(bar, false, false, 0);
            }

            box.PackStart(notebook, true, true, 0);
            this.Add(box);
            // First rendering; the preview is the first page, so it is visible at once.
            this.preview.LoadHtml(this.source.Buffer.Text, null);
            this.ShowAll();
        }

        public override bool Connected => true;

        public override void FocusContent()
        {
            this.source.GrabFocus();
        }

        private void Save()
        {
            string fileName = System.IO.Path.GetFileName(this.Connection.Document.Filename);
            // A new folder for each save lets the file carry the document's own name without
            // clashing with other files. The whole folder is removed afterwards, even when the
            // update fails.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rdm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // With no document file name, the entry name plus ".html" is used.
            string path = System.IO.Path.Combine(folder, string.IsNullOrEmpty(fileName) ? System.IO.Path.GetFileName(this.Connection.Name) + ".html" : fileName);
            try
            {
                File.WriteAllText(path, this.source.Buffer.Text);
                ConnectionManager.UpdateDocument(this.Connection, path);
                // Reached only when writing and updating succeed; on failure Save stays enabled.
                this.saveButton.Sensitive = false;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
