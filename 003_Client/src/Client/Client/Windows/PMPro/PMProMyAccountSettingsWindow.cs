/*
 * Lists the user's saved PMPro tokens in a tree view and lets the user add, edit and remove them
 * before saving. Rows are loaded once from the user settings, sorted by user name, and the list
 * store then holds the working copy, with each token object kept in a model-only column. Add and
 * Edit go through the account editor dialog and Remove asks for confirmation. Only OK rebuilds the
 * token array from the rows and saves the user settings; Cancel leaves the settings untouched. In
 * select mode a double-click acts as OK.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using DataSourceService = Daldevel.RemoteDesktopManager.Kernel.DataSourceService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Gtk;
using Button = Gtk.Button;
using Widget = Gtk.Widget;

namespace Client.Windows.PMPro
{
    public class PMProMyAccountSettingsWindow : BaseModalDialog
    {
        #region Private Constants

        /// <summary>
        /// Indices 0 to 2 address both the view columns and the model columns; index 3 exists only
        /// in the model and holds the row's PMProToken.
        /// </summary>
        private const int COLUMN_MODEL_IMAGE = 0;
        private const int COLUMN_MODEL_USERNAME = 1;
        private const int COLUMN_MODEL_WORKSTATION = 2;
        private const int COLUMN_MODEL_VALUE = 3;

        #endregion Private Constants

        #region Private Fields

        [Builder.Object]
        private readonly Button butAdd;
        [Builder.Object]
        private readonly Button butEdit;
        [Builder.Object]
        private readonly Button butOk;
        [Builder.Object]
        private readonly Button butRemove;
        [Builder.Object]
        private readonly TreeView tvAccounts;

        private readonly bool isSelect;

        #endregion Private Fields

        #region Public Constructors

        public PMProMyAccountSettingsWindow(bool isSelect) : this(isSelect, BuilderHelper.CreateBuilder("Windows.PMPro.PMProMyAccountSettingsWindow")) { }

        private PMProMyAccountSettingsWindow(bool isSelect, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.isSelect = isSelect;

            tvAccounts.Columns[COLUMN_MODEL_IMAGE].Title = string.Empty;
            tvAccounts.Columns[COLUMN_MODEL_USERNAME].Title = UIResources.gbUserName;
            tvAccounts.Columns[COLUMN_MODEL_WORKSTATION].Title = UIResources.gbWorkstation;

            LoadPMProTokens(DataSourceService.UserSettings.PMProTokenArray);
        }

        #endregion Public Constructors

        #region Private Properties

        /// <summary>
        /// Returns null when no row is selected; OnRemove checks for a selection before reading its
        /// UserName.
        /// </summary>
        private PMProToken PMProToken
        {
            get
            {
                return tvAccounts.Selection.GetSelected(out ITreeModel model, out TreeIter iter)
                    ? model.GetValue(iter, COLUMN_MODEL_VALUE) as PMProToken
                    : null;
            }
        }

        private PMProToken[] PMProTokenArray
        {
            get
            {
                List<PMProToken> tokenList = new List<PMProToken>();

                // Returning false from the callback tells Foreach to keep going, so every row is
                // collected in the store's current order, including rows added or edited since
                // loading.
                tvAccounts.Model.Foreach((model, path, iter) =>
                {
                    tokenList.Add(model.GetValue(iter, COLUMN_MODEL_VALUE) as PMProToken);

                    return false;
                });

                return tokenList.ToArray();
            }
        }

        #endregion Private Properties

        #region Private Methods

        private void LoadPMProTokens(PMProToken[] pmproTokens)
        {
            // Sorts the array passed in, in place, by ordinal comparison, so upper-case letters
            // come before lower-case ones: "Zed" sorts before "adam". Rows added later are
            // appended at the end without re-sorting.
            Array.Sort(pmproTokens, (x1, y1) => string.CompareOrdinal(x1.UserName, y1.UserName));
            foreach (PMProToken pmproToken in pmproTokens)
            {
                (tvAccounts.Model as ListStore)?.AppendValues(
                    ImageResources.CredentialPMProSmall.ToPixbuf(),
                    pmproToken.UserName,
                    pmproToken.Workstation,
                    pmproToken);
            }
        }

        private PMProToken EditPMProToken(PMProToken pmproToken, bool isNew)
        {
            // The current rows are passed so the editor can offer their user names in its
            // drop-down; both callers ignore a null result.
            return Daldevel.RemoteDesktopManager.Kernel.UIService.ShowPMProAccountEditor(PMProTokenArray, pmproToken, isNew, false);
        }

        #region Callback

        private void OnButtonPress(object sender, ButtonPressEventArgs args)
        {
            // Double-click only acts when the window was opened for selection.
            if (isSelect && args.Event.Type == Gdk.EventType.TwoButtonPress)
            {
                butOk.Click();
            }
        }

        private void OnAdd(object sender, EventArgs args)
        {
            PMProToken pmproToken = EditPMProToken(new PMProToken(), true);

            if (pmproToken == null)
                return;

            (tvAccounts.Model as ListStore)?.AppendValues(
                ImageResources.CredentialPMProSmall.ToPixbuf(),
                pmproToken.UserName,
                pmproToken.Workstation,
                pmproToken);
        }

        private void OnEdit(object sender, EventArgs args)
        {
            PMProToken pmproToken = EditPMProToken(PMProToken, false);

            if (pmproToken == null)
                return;

            // The selection is read again after the editor closes, and no row is changed if
            // nothing is selected by then.
            if (!tvAccounts.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                return;

            model.SetValue(iter, COLUMN_MODEL_USERNAME, pmproToken.UserName);
            model.SetValue(iter, COLUMN_MODEL_WORKSTATION, pmproToken.Workstation);
            model.SetValue(iter, COLUMN_MODEL_VALUE, pmproToken);
        }

        private void OnRemove(object sender, EventArgs args)
        {
            if (!tvAccounts.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                return;

            // The row is removed only from the list store; the settings change only when OK is
            // pressed.
            if (Daldevel.RemoteDesktopManager.Kernel.UIService.ShowConfirmationMessage(string.Format(MsgResources.DeleteThisXTokenEntry, PMProToken.UserName)))
            {
                (model as ListStore)?.Remove(ref iter);
            }
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Edit and Remove need a selected row, so both follow whether one exists.
            butEdit.Sensitive = butRemove.Sensitive = tvAccounts.Selection.GetSelected(out ITreeModel model, out TreeIter iter);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond((Gtk.ResponseType) Gtk.ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            DataSourceService.UserSettings.PMProTokenArray = PMProTokenArray;
            DataSourceService.SaveUserSettings();

            Respond((Gtk.ResponseType) Gtk.ResponseType.Ok);
            Hide();
        }

        #endregion Callback

        #endregion Private Methods
    }
}
