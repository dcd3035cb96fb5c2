/*
 * Edits key=value settings in a two-column tree store, with the name in column 0 and the value in
 * column 1. Setting AdvancedSettings parses the text and adds one row per name in
 * AvailableSettings; reading it turns the rows back into lines.
 */
using Client.Helpers;
using Client.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using Gtk;

namespace Client.Windows
{
    public class DatabaseAdvancedSettingsWindow : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private TreeStore dataSourceStore;

        #endregion

        #region Constructor

        public DatabaseAdvancedSettingsWindow(string[] availableSettings) : 
            this(availableSettings, BuilderHelper.CreateBuilder("Windows." + nameof(DatabaseAdvancedSettingsWindow)))
        {
        }

        private DatabaseAdvancedSettingsWindow(string[] availableSettings, Builder builder) :
            base(builder.GetObject(nameof(DatabaseAdvancedSettingsWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            AvailableSettings = availableSettings;
        }

        #endregion

        #region Properties
        public string[] AvailableSettings { get; }

        public string AdvancedSettings
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                if (!dataSourceStore.GetIterFirst(out TreeIter iter))
                {
                    return string.Empty;
                }

                do
                {
                    // Only top-level rows are visited, and a row whose value is empty or
                    // whitespace is left out, so clearing a value drops that setting. E.g. rows
                    // Port="" and Mode="a" give "Mode=a" plus a line break.
                    string val = (string)dataSourceStore.GetValue(iter, 1);

                    if (!string.IsNullOrWhiteSpace(val))
                        builder.AppendLine((string)dataSourceStore.GetValue(iter, 0) + "=" + val);

                } while (dataSourceStore.IterNext(ref iter));

                return builder.ToString();
            }

            set
            {
                // Rows are appended, not replaced, and AvailableSettings must already be set, as
                // the constructor does.
                BuildTreeView(value);
            }
        }

        #endregion

        #region Events

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnValueEdited(object sender, EditedArgs args)
        {
            dataSourceStore.GetIterFromString(out TreeIter iter, args.Path);
            dataSourceStore.SetValue(iter, 1, args.NewText);
        }

        private void BuildTreeView(string value)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            // Each non-empty line must contain '=' and each name must appear once, or item[1] or
            // Dictionary.Add throws. The limit of 2 keeps later '=' signs in the value, so
            // "Mode=a=b" stores Mode as "a=b".
            foreach (string setting in value.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] item = setting.Split(new char[] { '=' }, 2, StringSplitOptions.None);
                settings.Add(item[0], item[1]);
            }

            foreach (string availableSetting in AvailableSettings)
            {
                // Names in the text that are not in AvailableSettings are dropped; available names
                // missing from the text get an empty value.
                string val = settings.ContainsKey(availableSetting) ? settings[availableSetting] : string.Empty;
                dataSourceStore.AppendValues(availableSetting, val);
            }
        }

        #endregion
    }
}
