/*
 * Modal dialog that lists the markdown languages from MarkdownHelper and selects the one stored as
 * the default option. Reading SelectedLanguage writes the selected row back to that option and
 * then returns it, so each read also updates the saved default. The Ok and Cancel handlers send
 * the matching response and hide the dialog, and a double click on the list acts as Ok.
 */
namespace Client.Views.TextEditor.Markdown
{
    using Client.Helpers;
    using Client.Windows;
    using Daldevel.RemoteDesktopManager.Business.Helpers;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gdk;
    using Gtk;
    using System;
    using EventArgs = System.EventArgs;

    public class MarkdownLanguageSelectionView : BaseModalDialog
    {
        private const int COLUMN_LANGUAGE = 0;

        [Builder.Object] private readonly Gtk.TreeView tvLanguages;

        public MarkdownLanguageSelectionView() : this(BuilderHelper.CreateBuilder("Views.TextEditor.Markdown.MarkdownLanguageSelectionView"))
        { }

        private MarkdownLanguageSelectionView(Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            foreach (string language in MarkdownHelper.MarkdownSupportedLanguages)
            {
                TreeIter iter = ((ListStore)this.tvLanguages.Model).AppendValues(language);

                if (language == OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage)
                {
                    this.tvLanguages.Selection.SelectIter(iter);
                }
            }
        }

        public string SelectedLanguage
        {
            get
            {
                this.tvLanguages.Selection.GetSelected(out ITreeModel model, out TreeIter iter);
                // Reading this property has a side effect: the selected language becomes the
                // stored default, which the constructor preselects the next time the dialog opens.
                OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage = (string)model.GetValue(iter, COLUMN_LANGUAGE);
                return OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage;
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnClick(object sender, ButtonPressEventArgs args)
        {
            // Only a double click, reported as TwoButtonPress, confirms the choice; a single click
            // just changes the selection.
            if (args.Event.Type != EventType.TwoButtonPress)
            {
                return;
            }

            this.OnOk(null, EventArgs.Empty);
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
