using Gtk;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Services;
using Core.Graphics;

namespace Client.Windows.Select
{
    /// <summary>
    /// Modal dialog listing the localized values of enum T, minus clientIgnoreList, followed by a
    /// custom row that takes a free path and arguments.
    /// </summary>
    public class SelectExternaleclientWindow<T> : BaseModalDialog where T : Enum
    {
        #region Model
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_CLIENT = 1;
        #endregion

        #region UI (Gtk.Builder.ObjectAttribute)
        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly Entry txtArguments;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly Entry txtCustom;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly TreeView treeView;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly TreeStore storeClients;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly Button butOk;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly Button butRefresh;
#pragma warning restore 649
#pragma warning restore 169

        [Gtk.Builder.ObjectAttribute]
#pragma warning disable 169
#pragma warning disable 649
        private readonly Image imgTitle;
#pragma warning restore 649
#pragma warning restore 169
        #endregion

        private readonly Connection connection;
        private T client;
        private bool iscustom;
        private readonly T[] clientIgnoreList;


        public SelectExternaleclientWindow(T client, Connection connection, IImage image = null, params T[] clientIgnoreList) : this(client, connection, BuilderHelper.CreateBuilder("Windows.Select.SelectExternaleclientWindow"), image, clientIgnoreList) { }
        private SelectExternaleclientWindow(T client, Connection connection, Builder builder, IImage image = null, T[] clientIgnoreList = null) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.client = client;
            this.clientIgnoreList = clientIgnoreList;

            if (image != null)
                this.imgTitle.Pixbuf = image.ToPixbuf();

            InitializeTree();
        }

        /// <summary>
        /// Keeps the constructor's value until a non-custom row is selected.
        /// </summary>
        public T Client
        {
            get { return this.client; }
        }
        public bool IsCustom
        {
            get { return this.iscustom; }
        }
        public string CustomClient
        {
            get
            {
                return txtCustom.Text;
            }
        }
        public string CustomArguments
        {
            get
            {
                return txtArguments.Text;
            }
        }

        private void InitializeTree()
        {
            this.storeClients.Clear();

            EnumHelper.EachLocalizedValue<T>((enumObject, value) =>
            {
                var iter = this.storeClients.AppendValues(value, enumObject);

                // Preselects the row of the current client.
                if (object.Equals(enumObject, this.client))
                    this.treeView.Selection.SelectIter(iter);
            }, clientIgnoreList);

            // The custom row has a null client. OnSelectionChanged relies on that null to unlock
            // the custom fields.
            this.storeClients.AppendValues(UIResources.lblCustom, null);
        }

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

        private void OnButRefresh(object sender, EventArgs args)
        {
            InitializeTree();
            treeView.ExpandAll();
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive)
                butOk.Click();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        { 
            ITreeModel model;
            TreeIter  iter;

            if (!this.treeView.Selection.GetSelected(out model, out iter))
                return;

            // The custom row is recognised by its label text, not by its null client.
            iscustom = model.GetValue(iter, MODEL_COLUMN_NAME).Equals(UIResources.lblCustom);

            var enumObject = model.GetValue(iter, MODEL_COLUMN_CLIENT);

            // Selecting the custom row leaves the previous client in place.
            if(!iscustom)
                client = (T)model.GetValue(iter, MODEL_COLUMN_CLIENT);

            // Custom path and arguments are editable only on the row with a null client.
            this.txtCustom.Sensitive = this.txtArguments.Sensitive = enumObject == null;

            // Parsed as "enum row, or (custom row with both fields filled)". An enum row always
            // enables Ok. The custom row needs a path and arguments already entered when it is
            // selected.
            this.butOk.Sensitive = !this.txtCustom.Sensitive || enumObject == null && !string.IsNullOrEmpty(txtCustom.Text) && !string.IsNullOrEmpty(txtArguments.Text);

            // Leaving the custom row discards anything typed there.
            if (!this.txtCustom.Sensitive)
                this.txtCustom.Text = this.txtArguments.Text = string.Empty;

        }

        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            // Only a double click accepts. Single clicks just change the selection.
            if(args.Event.Type != Gdk.EventType.TwoButtonPress)
                return;

            if (this.butOk.Sensitive)
                butOk.Click();
        }
        #endregion
    }
}
