/*
 * Lets the user view, edit, import and export a list of forbidden passwords, one per line, in a
 * text buffer. The constructor fills the buffer from PasswordQualityHelper. Import replaces the
 * buffer with a sorted file's lines, and Export writes the buffer's non-empty lines to a file. OK
 * sorts the buffer's lines and saves them back through PasswordQualityHelper, while Cancel saves
 * nothing. The buffer is the only state shared by these handlers, so whatever it holds when OK is
 * pressed is what gets stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.PasswordGenerator
{
    public class PasswordGeneratorForbiddenWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Image imgTemplate;
        [Builder.Object]
        private readonly TextBuffer txtForbidden;

        public PasswordGeneratorForbiddenWindow() : this(BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PasswordGeneratorForbiddenWindow"))
        { }

        private PasswordGeneratorForbiddenWindow(Builder builder) : base(builder.GetObject(nameof(PasswordGeneratorForbiddenWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgTemplate.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonPasswordGeneratorLarge;

            // The buffer is cleared first because SetForbiddenPasswordList only appends, each item
            // followed by a newline.
            txtForbidden.Text = string.Empty;
            SetForbiddenPasswordList();
        }

        private void OnImport(object sender, EventArgs args)
        {
            // The same extension list drives the file filter below, each entry becoming a pattern
            // such as "*." + ext.
            var extensions = FilterConsts.PASSWORD_FILTER.ToArray();
            FileChooserDialog dialog = new FileChooserDialog(string.Empty, Daldevel.RemoteDesktopManager.Managers.UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) {Filter = new FileFilter()};
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(extensions, ext =>
            {
                dialog.Filter.AddPattern("*." + ext);
            });

            // The chooser is destroyed after the block whatever the response, so it is never
            // reused.
            if (dialog.Run() == (int)ResponseType.Accept)
            {
                try
                {
                    // Lines are split on Environment.NewLine with empty entries dropped, so blank
                    // lines vanish while duplicates stay; the default string sort then orders them
                    // before they replace the buffer.
                    var list = new List<string>(File.ReadAllText(dialog.File.Path).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                    list.Sort();
                    // The buffer is cleared only once the file has been read and split, so a
                    // failed read leaves the current list untouched.
                    txtForbidden.Text = string.Empty;
                    foreach (var value in list)
                    {
                        txtForbidden.Text += value + Environment.NewLine;
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    // Read errors are logged and shown, with the exception message after the
                    // generic load-failure text, and the dialog stays open.
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheData + "\r\n" + e.Message, null, null);
                }
            }
            dialog.Destroy();
        }

        private void OnExport(object sender, EventArgs args)
        {
            var extensions = FilterConsts.PASSWORD_FILTER.ToArray();
            FileChooserDialog dialog = new FileChooserDialog(string.Empty, Daldevel.RemoteDesktopManager.Managers.UIManager.GetCurrentModalWindow(), FileChooserAction.Save, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblSave, ResponseType.Accept) {Filter = new FileFilter()};

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(extensions, ext =>
            {
                dialog.Filter.AddPattern("*." + ext);
            });

            // An empty filename is treated like a cancel, so nothing is written.
            if (dialog.Run() == (int)ResponseType.Accept && !string.IsNullOrEmpty(dialog.Filename))
            {
                var path = dialog.File.Path;
                // The extension test ignores case, so "list" becomes "list.pwd" while "LIST.TXT"
                // and "old.pwd" are kept as chosen.
                if (!path.EndsWith(".txt", true, null) && !path.EndsWith(".pwd", true, null))
                {
                    path += ".pwd";
                }
                try
                {
                    // Empty lines are dropped here too, and File.WriteAllLines overwrites any
                    // existing file at the path.
                    File.WriteAllLines(path, txtForbidden.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(e.Message, null, null);
                }
            }
            dialog.Destroy();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The list is saved before the response is sent, so a caller reacting to Ok finds the
            // stored list already updated.
            SaveForbiddenPasswordList();
            Respond(ResponseType.Ok);
            Hide();
        }

        private void SetForbiddenPasswordList()
        {
            foreach (var item in PasswordQualityHelper.GetForbiddenPasswords())
            {
                txtForbidden.Text += item + Environment.NewLine;
            }
        }

        private void SaveForbiddenPasswordList()
        {
            // Saving mirrors import: the buffer is split on Environment.NewLine, empty lines are
            // dropped, and the rest is sorted before being handed over as an array.
            var list = new List<string>(txtForbidden.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            list.Sort();
            PasswordQualityHelper.SaveForbiddenPasswords(list.ToArray());
        }
    }
}
