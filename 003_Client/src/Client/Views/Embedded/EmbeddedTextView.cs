using System;
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    // A text document in a tab. Plain text can be edited and saved back into the entry; rich text (RTF) shows as
    // its source, read-only, so that its formatting is never lost.
    public class EmbeddedTextView : BaseEmbeddedView
    {
        private readonly TextView textView = new TextView { Monospace = true, WrapMode = WrapMode.WordChar };
        private readonly Button saveButton = new Button("Save") { Name = "butSave", Sensitive = false };

        public EmbeddedTextView(EmbeddedConnectionResult result, string text) : base(result)
        {
            // Editable only for plain-text documents the user may edit. A null connection or
            // document leaves the view read-only.
            bool editable = this.Connection?.Document?.DocumentType == DocumentConnectionType.Text && SecurityManager.EnableEdit(this.Connection);
            // Set before the Changed handler is attached, so loading the text leaves Save
            // disabled.
            this.textView.Buffer.Text = text ?? string.Empty;
            this.textView.Editable = editable;
            this.textView.Buffer.Changed += (sender, args) => this.saveButton.Sensitive = true;
            this.saveButton.Clicked += (sender, args) => this.Save();

            var box = new Box(Orientation.Vertical, 6);
            if (editable)
            {
                var bar = new Box(Orientation.Horizontal, 6) { BorderWidth = 6 };
                bar.PackEnd(this.saveButton, false, false, 0);
                box.PackStart(bar, false, false, 0);
            }

            var scroll = new ScrolledWindow();
            scroll.Add(this.textView);
            box.PackStart(scroll, true, true, 0);
            this.Add(box);
            this.ShowAll();
        }

        public override bool Connected => true;

        public override bool CanClose
        {
            get
            {
                // A disabled Save means there are no unsaved edits, so the tab closes without
                // asking.
                if (!this.saveButton.Sensitive)
                    return true;

                // Yes saves and then closes, No closes without saving, and Cancel keeps the tab
                // open.
                var answer = Daldevel.RemoteDesktopManager.Kernel.UIService.ShowYesNoCancelMessage(null, string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.DoYouWantToSaveTheChangesToX, this.Connection?.Name), null, null, null);
                if (answer == System.Windows.Forms.DialogResult.Yes)
                    this.Save();

                return answer != System.Windows.Forms.DialogResult.Cancel;
            }
        }

        public override void FocusContent()
        {
            this.textView.GrabFocus();
        }

        // Writes the text to a file named as the document and updates the entry's document from it.
        private void Save()
        {
            string fileName = System.IO.Path.GetFileName(this.Connection.Document.Filename);
            // A fresh folder for each save lets the file keep the document's name. The whole
            // folder is deleted afterwards, even when the update fails.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rdm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // With no document file name, the entry name plus ".txt" is used.
            string path = System.IO.Path.Combine(folder, string.IsNullOrEmpty(fileName) ? System.IO.Path.GetFileName(this.Connection.Name) + ".txt" : fileName);
            try
            {
                File.WriteAllText(path, this.textView.Buffer.Text);
                ConnectionManager.UpdateDocument(this.Connection, path);
                this.saveButton.Sensitive = false;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
